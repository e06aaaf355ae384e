/*
 * Reads a StructMSWave with the same piece scheme as ReadFixedWave but the 12 08 01 header. Send
 * makes one request per 50 bytes of struct, numbered in byte 4. Replies add bytes 7 to 56 to
 * ReceivedData until the struct can be marshalled.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 采集参数（激光控制参数）
    /// </summary>
    class ReadMSWave : BaseCmd<StructMSWave>
    {
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 10000; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 &&
                    buf[1] == 0x08 &&
                    buf[2] == 0x01;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            var structLength = Marshal.SizeOf(new StructMSWave());
            int count = structLength % 50 == 0 ? structLength / 50 : structLength / 50 + 1;
            for (int n = 0; n < count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x08;
                buf[2] = 0x01;
                // Byte 3 is not set and so stays zero from the array allocation.
                buf[4] = (byte)n;
                buf[SendLength - 2] = 0xff;
                // This inline sum includes the last byte, but that byte is still zero. The cast
                // keeps only the low eight bits in the default unchecked context, so the result
                // equals CmdHelper.Sum(buf).
                buf[SendLength - 1] = (byte)(from x in buf select (int)x).Sum();
                result.Add(buf);
            }
            return result;
        }

        internal override int ReceivePackageCount { get { return 1; } }

        /// <summary>
        /// 已经完整接收的数据
        /// </summary>
        private List<byte> ReceivedData { get; set; }= new List<byte>();

        internal override StructMSWave Handle(List<byte> buf)
        {
            int len = Marshal.SizeOf(new StructMSWave());
            ReceivedData.AddRange(buf.Skip(7).Take(50));
            if (ReceivedData.Count >= len)
                return ReceivedData.ToArray().ToStruct<StructMSWave>();
            return new StructMSWave();
        }
    }
}
