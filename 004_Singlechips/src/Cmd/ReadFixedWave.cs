/*
 * Reads a StructFixedWave piece by piece. Send issues one 12 07 01 request per 50-byte piece,
 * numbered in byte 4 with byte 3 zero. Handle appends bytes 7 to 56 of each reply to ReceivedData,
 * then marshals the struct from the first Marshal.SizeOf bytes once that many are present.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    class ReadFixedWave : BaseCmd<StructFixedWave>
    {
        private List<byte> ReceivedData { get; set; }= new List<byte>();
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 10000; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 &&
                    buf[1] == 0x07 &&
                    buf[2] == 0x01;
        }
        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            var structLength = Marshal.SizeOf(new StructFixedWave());
            // The piece count rounds up. A 101-byte struct needs 3 requests, and the last reply
            // carries 49 surplus bytes that ToStruct ignores.
            int count = structLength % 50 == 0 ? structLength / 50 : structLength / 50 + 1;
            for (int n = 0; n < count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x07;
                buf[2] = 0x01;
                buf[3] = 0x00;
                buf[4] = (byte)n;
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;


        }

        internal override StructFixedWave Handle(List<byte> buf)
        {
            var result = new StructFixedWave();
            var len = Marshal.SizeOf(result);
            ReceivedData.AddRange(buf.Skip(7).Take(50));
            if (ReceivedData.Count >= len)
            {
                return ReceivedData.ToArray().ToStruct<StructFixedWave>();
            }
            // A default struct comes back for every piece but the one that completes the data.
            return result;
        }
    }
}
