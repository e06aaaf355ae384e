/*
 * Reads a StructWaveLength from the device in 50-byte pieces. Send issues one request per piece,
 * each tagged with its index in byte 4. Every matching reply passes through Handle, which appends
 * its bytes 7 to 56 to a buffer kept on the instance. Once the buffer holds at least the struct's
 * marshaled size, the bytes are converted into the struct.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取波段信息
    /// </summary>
    public class ReadWaveLength : BaseCmd<StructWaveLength>
    {
        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 10000;

        /// <summary>
        /// The buffer lives as long as the command instance, so pieces from all replies accumulate
        /// here in the order Handle sees them.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<byte>();


        internal override bool Check(List<byte> buf)
        {
            // Byte 3 is not checked, so any frame starting 0x12 0x04 0x01 is taken as a piece.
            return buf[0] == 0x12 && buf[1] == 0x04 && buf[2] == 0x01;
        }

        internal override StructWaveLength Handle(List<byte> buf)
        {
            StructWaveLength result = new StructWaveLength();
            int length = Marshal.SizeOf(result);
            // Takes at most 50 payload bytes after the seven-byte header, and a shorter reply
            // contributes fewer.
            ReceivedData.AddRange(buf.Skip(7).Take(50));
            // Until enough bytes have arrived, the method returns a new default-filled struct.
            if (ReceivedData.Count >= length)
            {
                result = StructHelper.ToStruct<StructWaveLength>(ReceivedData.ToArray());
            }
            return result;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            int length = Marshal.SizeOf(new StructWaveLength());
            // The division rounds up. A 120-byte struct gives 120 / 50 = 2 with remainder 20, so 3
            // requests go out with indexes 0, 1 and 2.
            int count = length % 50 == 0 ? length / 50 : length / 50 + 1;
            for (int i = 0; i < count; i++)
            {
                byte[] data = new byte[SendLength];
                data[0] = 0x12;
                data[1] = 0x04;
                data[2] = 0x01;
                data[3] = 0x00;
                data[4] = (byte)i;
                data[SendLength - 2] = 0xff;
                data[SendLength - 1] = CmdHelper.Sum(data);
                result.Add(data);
            }
            return result;
        }
    }

}
