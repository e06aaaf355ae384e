/*
 * Builds the single 60-byte request for the lens aperture parameters and picks out the matching
 * reply. It returns three raw bytes from that reply without interpreting them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    class ReadLensApertureParameters : BaseCmd<byte[]>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // A reply is accepted only when its first four bytes echo the header that Send writes.
            // Any other frame is left for another command.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x02 && buf[3] == 0x00;
        }

        internal override byte[] Handle(List<byte> buf)
        {
            // Bytes 7 to 9 are copied out as they are, and no status byte is checked first.
            return new byte[] { buf[7], buf[8], buf[9] };
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[2] = 0x02;
            // The 0xff marker goes in the second-to-last byte before the sum is taken, so the
            // checksum in the last byte covers it.
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
