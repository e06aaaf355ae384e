/*
 * Sends one reset request with header 0x12 0x05 0x01 and reads success from byte 3 of the reply.
 * It sets ReceivePackageCount to 2, while every other command in these files uses 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    public class SendReset : BaseCmd<bool>
    {
        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 20000;

        internal override bool Async => false;

        internal override int ReceivePackageCount => 2;

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 is not matched, since it carries the result.
            return buf[0] == 0x12 && buf[1] == 0x05 && buf[2] == 0x01;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Returns true only when byte 3 is 0x00.
            return buf[3] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x05;
            data[2] = 0x01;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
