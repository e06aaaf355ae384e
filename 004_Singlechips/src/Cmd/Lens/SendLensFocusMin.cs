/*
 * Drives focus to its minimum with a 0x12 0x00 0x04 0x02 frame, and returns whether reply byte 6
 * is 0.
 */
using Singlechips.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 对焦最小
    /// </summary>
    class SendLensFocusMin : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Subcommand byte 4 equal to 0 marks a min reply.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x02 && buf[4] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Any non-zero status yields false.
            return buf[6] == 0;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[2] = 0x04;
            // Byte 4 is never written and stays 0 from the allocation. That is the value that
            // selects the minimum among the 0x04 0x02 focus moves.
            buf[3] = 0x02;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
