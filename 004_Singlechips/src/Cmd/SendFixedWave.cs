/*
 * Writes a StructFixedWave in 50-byte pieces with the 12 07 00 header, then reports success on any
 * reply that starts 12 07 00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Structs;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 采集参数（激光控制参数）
    /// </summary>
    class SendFixedWave : BaseCmd<Boolean>
    {
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 10000; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }

        /// <summary>
        /// 采集参数
        /// </summary>
        private StructFixedWave fixedWave;

        public SendFixedWave(StructFixedWave fixedWave)
        {
            this.fixedWave = fixedWave;
        }
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x07 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }
        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf1 = fixedWave.ToBytes();

            List<byte[]> temp;
            CmdHelper.SubPackage(50, buf1, out temp);
            // The loop runs one step past the last piece, adding a closing frame with 0xff in byte
            // 4 and no payload. A 120-byte struct therefore produces frames numbered 0, 1, 2 and
            // then 0xff.
            for (int n = 0; n <= temp.Count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0x12;
                buf[1] = 0x07;
                buf[2] = 0x00;
                buf[3] = 0x00;
                buf[4] = (byte)(n == temp.Count ? 0xff : n);
                if (n < temp.Count)
                {
                    // Payload starts at byte 7, so a full piece occupies bytes 7 to 56, leaving
                    // byte 57 zero before the 0xff marker and checksum.
                    temp[n].CopyTo(buf, 7);
                }
             
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }
    }
}
