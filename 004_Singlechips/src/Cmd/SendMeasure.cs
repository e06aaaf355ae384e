/*
 * Sends a measure request as one 60-byte frame. Only a reply with a matching header and a zero in
 * byte 4 is taken as its answer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送测光命令
    /// </summary>
    class SendMeasure : BaseCmd<bool>
    {
        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        /// <summary>
        /// 32 * 60 * 1000 evaluates to 1,920,000, far above any other Timeout in these files.
        /// </summary>
        internal override int Timeout => 32 * 60 * 1000;

        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int RepeatCount => 1;

        internal override bool Check(List<byte> buf)
        {
            // Unlike most commands here, byte 4 rather than byte 3 must be 0x00, so a reply with a
            // nonzero byte 4 is not matched at all.
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x00 && buf[4] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Reaching Handle means Check already saw byte 4 as 0x00, so it simply returns true.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x00;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
