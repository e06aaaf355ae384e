/*
 * Requests one distance reading from the laser and decodes it as a float. The request header 0x12
 * 0x01 0x00 0x00 is also what Check requires in the reply.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 发送读取距离
    /// </summary>
    class ReadLaserDistance : BaseCmd<float>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x01 && buf[2] == 0x00 && buf[3] == 0x00;
        }

        internal override float Handle(List<byte> buf)
        {
            // Byte 6 is the status. Only 0 lets the four bytes at 7 to 10 be read as a float in
            // machine byte order. Any other status returns 0, the same as a measured zero.
            if (buf[6] == 0)
            {
                return BitConverter.ToSingle(buf.ToArray(), 7);
            }
            return 0;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x01;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
