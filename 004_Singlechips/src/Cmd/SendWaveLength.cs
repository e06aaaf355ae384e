/*
 * Serializes a StructWaveLength and sends it in pieces from CmdHelper.SubPackage. Each piece
 * travels in a 60-byte frame with its index in byte 4, followed by a payload-free frame indexed
 * 0xff. ReadWaveLength reads the struct back using header byte 2 set to 0x01 and takes payload
 * from the same offset 7.
 */
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送波段信息
    /// </summary>
    public class SendWaveLength : BaseCmd<bool>
    {
        /// <summary>
        /// Set by the constructor, which appears after Handle in this class.
        /// </summary>
        private StructWaveLength waveLength;

        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 10000;

        internal override bool Check(List<byte> buf)
        {
            // Only bytes 0 to 2 are matched, because the result is read from byte 6.
            return buf[0] == 0x12 && buf[1] == 0x04 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Success depends on byte 6 being 0x00, whereas SendCaliberInfoCmd and SendMSWave
            // ignore the reply body.
            return buf[6] == 0x00;
        }

        public SendWaveLength(StructWaveLength waveLength)
        {
            this.waveLength = waveLength;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = StructHelper.ToBytes(this.waveLength);
            CmdHelper.SubPackage(50, data, out List<byte[]> subPackages);
            // With three pieces this sends frames indexed 0, 1 and 2, then 0xff.
            for (int i = 0; i <= subPackages.Count; i++)
            {
                byte[] d = new byte[SendLength];
                d[0] = 0x12;
                d[1] = 0x04;
                d[2] = 0x00;
                d[3] = 0x00;
                // The test is the reverse of the one in SendMSWave but has the same outcome: the
                // piece index while pieces remain, then 0xff.
                d[4] = (byte)(i < subPackages.Count ? i : 0xff);
                if (i < subPackages.Count)
                {
                    // Each piece is written from byte 7, the offset ReadWaveLength reads from.
                    subPackages[i].CopyTo(d, 7);
                }
                d[SendLength - 2] = 0xff;
                d[SendLength - 1] = CmdHelper.Sum(d);
                result.Add(d);

            }
            return result;
        }

    }
}
