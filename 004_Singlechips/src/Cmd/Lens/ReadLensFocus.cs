/*
 * Requests the current lens focus value in one 60-byte frame and decodes the reply into a signed
 * 16-bit number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    class ReadLensFocus : BaseCmd<short>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;


        internal override bool Check(List<byte> buf)
        {
            // All four header bytes must match the ones Send writes, including 0x01 in byte 3.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x01;
        }

        internal override short Handle(List<byte> buf)
        {
            // Byte 6 acts as a status flag, and only 0x00 lets bytes 7 and 8 be read.
            if (buf[6] == 0x00)
            {
                // Reads bytes 7 and 8 in the machine's byte order, so on little-endian hardware
                // 0x10 0x00 gives 16.
                return BitConverter.ToInt16(buf.ToArray(), 7);
            }
            else
            {
                // A nonzero status also yields 0, so a caller cannot tell it apart from a real
                // reading of zero.
                return 0;
            }
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[2] = 0x04;
            data[3] = 0x01;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
