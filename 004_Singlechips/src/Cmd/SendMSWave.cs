/*
 * Serializes a StructMSWave and sends it as a run of 60-byte frames. There is one frame per piece
 * from CmdHelper.SubPackage, plus a final frame with index 0xff and no payload. The frame layout
 * matches SendWaveLength and SendCaliberInfoCmd apart from byte 1, which is 0x08 here.
 */
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送大小谱信息
    /// </summary>
    public class SendMSWave : BaseCmd<bool>
    {
        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 10000;

        internal override bool Async => false;

        internal override int RepeatCount => 2;

        internal override int ReceivePackageCount => 1;

        /// <summary>
        /// Held from the constructor and serialized again on each Send.
        /// </summary>
        private StructMSWave msWave;

        public SendMSWave(StructMSWave msWave)
        {
            this.msWave = msWave;
        }

        internal override bool Check(List<byte> buf)
        {
            // Any frame starting 0x12 0x08 0x00 is accepted, because byte 3 is not checked.
            return buf[0] == 0x12 && buf[1] == 0x08 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Nothing in the reply body affects the result.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = StructHelper.ToBytes(this.msWave);
            CmdHelper.SubPackage(50, data, out List<byte[]> subPackages);
            // i runs up to subPackages.Count inclusive, giving one frame more than there are
            // pieces. With no pieces, only the end frame is sent.
            for (int i = 0; i <= subPackages.Count; i++)
            {
                byte[] d = new byte[SendLength];
                d[0] = 0x12;
                d[1] = 0x08;
                d[2] = 0x00;
                // Byte 3 is never set and stays 0 from the new array.
                d[4] = (byte)(i == subPackages.Count ? 0xff : i);
                if (i < subPackages.Count)
                {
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
