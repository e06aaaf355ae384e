/*
 * Reads the laser length-coefficient record (StructLensLenght) from the device in pages. Send
 * builds one 60-byte request for each 50-byte page. Handle appends the 50 payload bytes of each
 * matching reply to ReceivedData until the whole record has arrived, then converts it. The reply
 * header 0x12 0x02 0x01 0x01 differs from the autofocus reply (0x12 0x02 0x00 0x00) and from the
 * coefficient-send reply (0x12 0x02 0x01 0x00).
 */
using Singlechips.Entities;
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 读取激光的系数(长度系数)
    /// </summary>
    class ReadLaserCoefficient : BaseCmd<StructLensLenght>
    {
        /// <summary>
        /// 传输缓冲区
        /// </summary>
        List<byte> ReceivedData { get; set; } = new List<byte>();

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override int RepeatCount => 1;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x02 && buf[2] == 0x01 && buf[3] == 0x01;
        }

        internal override StructLensLenght Handle(List<byte> buf)
        {
            var result = new StructLensLenght();
            var len = System.Runtime.InteropServices.Marshal.SizeOf(result);
            // Payload sits at bytes 5 to 54 of a reply, and a reply shorter than 55 bytes adds
            // fewer. ReceivedData keeps these bytes for the life of the instance, so pages build
            // up across calls.
            ReceivedData.AddRange(buf.Skip(5).Take(50));
            // Until enough bytes have arrived, the default struct with null arrays is returned.
            if (ReceivedData.Count >= len)
            {
                return ReceivedData.ToArray().ToStruct<StructLensLenght>();
            }
            return result;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var len = System.Runtime.InteropServices.Marshal.SizeOf(new StructLensLenght());
            // Ceiling division: with Pack = 1 the struct marshals to 1+30+1+5×4+30×4+30×4 = 292
            // bytes, and 292/50 = 5 remainder 42 gives 6 pages, numbered 0 to 5 in byte 4.
            int count = len % 50 == 0 ? len / 50 : (len / 50) + 1;
            for (int page = 0; page < count; page++)
            {
                var buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x02;
                buf[2] = 0x01;
                buf[3] = 0x01;
                buf[4] = (byte)page;
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }
    }
}
