/*
 * Reads a StructCaliberInfo in 50-byte pieces. Send emits one 12 03 01 request per piece, with the
 * piece number in byte 4. Each matching reply hands its bytes 7 to 56 to Handle, which appends
 * them to ReceivedData and marshals the struct once enough bytes have arrived.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    class ReadCaliberInfo : BaseCmd<StructCaliberInfo>
    {
        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 10000; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 &&
                buf[1] == 0x03 &&
                buf[2] == 0x01;
        }
        /// <summary>
        /// Keeps growing across Handle calls on this instance; pieces are joined in arrival order,
        /// since Check does not look at the piece number.
        /// </summary>
        private List<byte> ReceivedData { get; set; }= new List<byte>();
        internal override StructCaliberInfo Handle(List<byte> buf)
        {
            var result = new StructCaliberInfo();
            var len = Marshal.SizeOf(result);
            ReceivedData.AddRange(buf.Skip(7).Take(50));
            if (ReceivedData.Count >= len)
            {
                return ReceivedData.ToArray().ToStruct<StructCaliberInfo>();
            }
            // Until the last piece arrives, a default-initialised struct is returned.
            return result;

        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            var structLength = Marshal.SizeOf(new StructCaliberInfo());
            // Ceiling of the struct size over 50; a 120-byte struct gives 120/50 + 1 = 3 requests.
            int count = structLength % 50 == 0 ? structLength / 50 : structLength / 50 + 1;
            for (int n = 0; n < count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x03;
                buf[2] = 0x01;
                buf[3] = 0x00;
                buf[4] = (byte)n;
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }
    }
}
