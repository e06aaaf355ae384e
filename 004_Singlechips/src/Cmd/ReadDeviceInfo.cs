/*
 * Reads a StructDeviceInfo in 50-byte pieces under the aa 0a header. Send makes one request per
 * piece with its number in byte 2. Handle gathers bytes 5 to 54 of each reply into ReceivedData
 * until the whole struct can be marshalled. This layout differs from the 12-prefixed reads, which
 * carry the piece number in byte 4 and payload from byte 7.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    class ReadDeviceInfo : BaseCmd<StructDeviceInfo>
    {
        /// <summary>
        /// Accumulates across calls on this instance in arrival order; Check ignores the piece
        /// number.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<byte>();

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }
        internal override bool Check(List<byte> buf)
        {
            return
                buf[0] == 0xaa &&
                    buf[1] == 0x0a;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            var structLength = Marshal.SizeOf(new StructDeviceInfo());
            int count = structLength % 50 == 0 ? structLength / 50 : structLength / 50 + 1;
            for (int n = 0; n < count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0xaa;
                buf[1] = 0x0a;
                buf[2] = (byte)n;
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }

        internal override StructDeviceInfo Handle(List<byte> buf)
        {
            var result = new StructDeviceInfo();
            var len = Marshal.SizeOf(result);
            ReceivedData.AddRange(buf.Skip(5).Take(50));
            if (ReceivedData.Count >= len)
            {
                return ReceivedData.ToArray().ToStruct<StructDeviceInfo>();
            }
            // Before the completing piece arrives, a default struct comes back, which callers
            // cannot tell apart by value from a real one with the same contents.
            return result;
        }
    }
}
