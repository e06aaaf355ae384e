/*
 * Resets the lens motor with a 0x12 0x00 0x04 0x03 frame, and reports reply byte 6 equal to 0 as
 * success.
 */
using Singlechips.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 复位马达
    /// </summary>
    class SendLensReset : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Byte 4 is not compared, unlike the focus-move replies. Byte 3 equal to 3 alone
            // separates this reply from those with 0x02 and from the empty-motor reply with 0x00.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x03;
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
            buf[3] = 0x03;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
