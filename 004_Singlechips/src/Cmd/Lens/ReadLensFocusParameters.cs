/*
 * Sends one request for the lens focus parameters and returns two raw bytes of the reply, where
 * the aperture read returns three.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    class ReadLensFocusParameters : BaseCmd<byte[]>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // The header differs from the aperture read only in byte 2, which is 0x01 here and
            // 0x02 there.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x01 && buf[3] == 0x00;
        }

        internal override byte[] Handle(List<byte> buf)
        {
            // Bytes 7 and 8 are returned unchanged, with no status check.
            return new byte[] { buf[7], buf[8] };
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[2] = 0x01;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
