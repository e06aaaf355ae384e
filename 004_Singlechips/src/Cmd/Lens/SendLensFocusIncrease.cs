/*
 * Moves the focus forward by a signed 16-bit step. A 0x12 0x00 0x04 0x02 0x02 frame carries the
 * step at bytes 5 and 6, and reply byte 6 equal to 0 means success.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 对焦增大
    /// </summary>
    class SendLensFocusIncrease : BaseCmd<bool>
    {
        private short _value;
        public SendLensFocusIncrease(short value)
        {
            // The step keeps its sign, unlike SendLensFocusReduction, which negates it.
            _value = value;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x02 && buf[4] == 0x02;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0; ;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[2] = 0x04;
            buf[3] = 0x02;
            buf[4] = 0x02;
            // BitConverter writes in machine byte order, which is little-endian on common
            // platforms. A step of 300 (0x012C) goes out as 0x2C then 0x01.
            BitConverter.GetBytes(_value).CopyTo(buf,5);
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
