/*
 * Moves the focus back by a step. The value is negated and sent as a signed 16-bit number at bytes
 * 5 and 6 of a 0x12 0x00 0x04 0x02 0x03 frame, and reply byte 6 equal to 0 means success.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 对焦变小
    /// </summary>
    class SendLensFocusReduction : BaseCmd<bool>
    {
        private short _value;
        public SendLensFocusReduction(short value)
        {
            // Negation in an unchecked context: 100 becomes -100, written as 0x9C 0xFF in
            // little-endian order, while -32768 wraps back to -32768.
            _value = (short)(value * -1);
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x02 && buf[4] == 0x03;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[2] = 0x04;
            buf[3] = 0x02;
            buf[4] = 0x03;
            BitConverter.GetBytes(_value).CopyTo(buf, 5);
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
