/*
 * Switches the laser on with a 0x12 0x01 0x03 0x00 frame. Byte 3 equal to 0 is all that separates
 * it from SendLaserClose, and Check requires the same 0x00 in the reply.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 打开激光器
    /// </summary>
    class SendLaserOpen : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x01 && buf[2] == 0x03 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // A status byte 6 of 0 means success, and any other value yields false.
            return buf[6] == 0; ;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x01;
            buf[2] = 0x03;
            buf[3] = 0x00;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
