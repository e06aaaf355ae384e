/*
 * Serializes a StructCaliberInfo into bytes and splits them into pieces with CmdHelper.SubPackage.
 * Each piece goes out in its own 60-byte frame, followed by one end frame with no payload. The
 * device's single reply counts as success whenever its header matches.
 */
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    internal class SendCaliberInfoCmd : BaseCmd<bool>
    {
        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 10000;

        /// <summary>
        /// Stored by the constructor and serialized each time Send builds frames.
        /// </summary>
        private StructCaliberInfo caliberInfo;

        public SendCaliberInfoCmd(StructCaliberInfo caliberInfo)
        {
            this.caliberInfo = caliberInfo;
        }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x03 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // Reaching Handle already means Check matched, so success is not read from the reply
            // body.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = StructHelper.ToBytes(this.caliberInfo);
            CmdHelper.SubPackage(50, data, out List<byte[]> subPackages);
            // The loop runs one step past the last piece to add the end frame. With three pieces
            // it sends indexes 0, 1 and 2, then 0xff.
            for (int i = 0; i <= subPackages.Count; i++)
            {
                byte[] d = new byte[SendLength];
                d[0] = 0x12;
                d[1] = 0x03;
                d[2] = 0x00;
                d[3] = 0x00;
                d[4] = (byte)(i == subPackages.Count ? 0xff : i);
                if (i < subPackages.Count)
                {
                    // Each piece is copied in from byte 7. A piece of up to 51 bytes ends before
                    // the marker at byte 58, while one longer than 53 bytes does not fit and
                    // CopyTo throws.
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
