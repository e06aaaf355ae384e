/*
 * Sends the shutdown request, header 0x12 0x06 0x06, in one 60-byte frame. It reports success from
 * byte 3 of the reply, allowing a 1000 timeout.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    class SendShutdown : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 is left unmatched so it can carry the result.
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x06;
        }

        internal override bool Handle(List<byte> buf)
        {
            // True only when byte 3 is 0x00.
            return buf[3] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x06;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
