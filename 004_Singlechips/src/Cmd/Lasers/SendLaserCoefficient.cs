using Singlechips.Entities;
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 发送镜头系数(长度系数)
    /// </summary>
    class SendLaserCoefficient : BaseCmd<bool>
    {
        private StructLensLenght _lensLenght;
        public SendLaserCoefficient(StructLensLenght lensLenght)
        {
            _lensLenght = lensLenght;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 2000;

        internal override int RepeatCount => 1;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x02 && buf[2] == 0x01 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0; ;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var bytes = _lensLenght.ToBytes();
            // The struct bytes are split into 50-byte chunks, each sent in its own frame at offset
            // 5, up to byte 54. The loop runs to Count inclusive, so a closing frame with no
            // payload and index 255 follows the data.
            CmdHelper.SubPackage(50, bytes, out var subs);
            for (int x = 0; x <= subs.Count; x++)
            {
                var buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x02;
                buf[2] = 0x01;
                buf[4] = (byte)(x == subs.Count ? 255 : x);
                if (x < subs.Count)
                    subs[x].CopyTo(buf, 5);
                buf[SendLength - 2] = 0xff;
                // The checksum is computed after the payload copy so that the payload is covered.
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }
    }
}
