/*
 * Switches a lamp on or off with one 38-byte frame whose byte 1 selects the action: 0x02 for on
 * and 0x03 for off. It starts with 0x01 and uses a shorter frame than the 60-byte commands.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    class SendLamp : BaseCmd<bool>
    {

        internal override int ReceiveLength => 38;

        internal override int SendLength => 38;

        internal override int Timeout => 500;

        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        private readonly bool isOpen;

        public SendLamp(bool isOpen)
        {
            this.isOpen = isOpen;
        }

        internal override bool Check(List<byte> buf)
        {
            // The length is checked before any indexing, then either action code is accepted. A
            // reply to the opposite request therefore also passes.
            return buf.Count >= ReceiveLength && buf[0] == 0x01 && buf[2] == 0x01 && (buf[1] == 0x02 || buf[1] == 0x03);
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x01;
            data[1] = (byte)(this.isOpen ? 0x02 : 0x03);
            data[2] = 0x01;
            // In a 38-byte frame the marker sits at byte 36 and the checksum at byte 37.
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }

    }
}
