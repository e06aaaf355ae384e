/*
 * Sends a lens request whose header is 0x12 followed by zeros, and returns only whether reply byte
 * 6 is 0.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 读取透镜参数
    /// </summary>
    class ReadLensParameters : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Bytes 1 and 3 are not compared, so any reply with 0x12 at byte 0 and 0 at byte 2
            // passes. This includes the laser distance (0x12 0x01 0x00 0x00) and autofocus (0x12
            // 0x02 0x00 0x00) reply headers.
            return buf[0] == 0x12 && buf[2] == 0x00;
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
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
