/*
 * Switches the laser off with one 0x12 0x01 0x03 0x01 frame. A reply with the same header whose
 * byte 6 is 0 counts as success. SendLaserOpen differs only by 0x00 in byte 3.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 关闭激光器
    /// </summary>
    class SendLaserClose : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x01 && buf[2] == 0x03 && buf[3] == 0x01;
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
            buf[1] = 0x01;
            buf[2] = 0x03;
            buf[3] = 0x01;
            // 0xff is placed before CmdHelper.Sum runs, so the marker is in the buffer it receives
            // while the last byte is still 0.
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
