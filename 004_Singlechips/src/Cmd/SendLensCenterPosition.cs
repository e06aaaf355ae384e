/*
 * Sends the lens-centring request as one 60-byte frame and reports success from the reply's status
 * byte. It allows a 20000 timeout for the reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送镜头回中指令
    /// </summary>
    class SendLensCenterPosition : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 20000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Only three header bytes are matched, which leaves byte 3 free to carry the result.
            return buf[0] == 0x12 && buf[1] == 0x05 && buf[2] == 0x05;
        }

        internal override bool Handle(List<byte> buf)
        {
            // 0x00 in byte 3 means success, and any other value returns false.
            return buf[3] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x05;
            data[2] = 0x05;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
