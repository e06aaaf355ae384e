/*
 * Reads the acquisition parameters with a 12 06 03 01 request and decodes the matching reply into
 * a StructGrabParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Entities;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 采集参数读取（内部触发情况）命令
    /// </summary>
    public class ReadGrabParams : BaseCmd<StructGrabParams>
    {
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }
        internal override bool Async { get { return false; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x03 &&
                    buf[3] == 0x01;
        }

        internal override StructGrabParams Handle(List<byte> buf)
        {
            // The list becomes an array because BitConverter works on arrays. The float at bytes 4
            // to 7 and the int at bytes 8 to 11 are read in the machine's byte order, and byte 12
            // is taken as is.
            byte[] bs = buf.ToArray();
            return new StructGrabParams()
            {
                AcquisitionFrameRate = BitConverter.ToSingle(bs, 4),
                SpatialPixel = BitConverter.ToInt32(bs, 8),
                SpatialBinning = bs[12],
            };
        }

        /// <summary>
        /// The request carries no parameters: only the four header bytes, 0xff and the checksum are
        /// set, and the rest stay zero.
        /// </summary>
        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x06;
            buf[2] = 0x03;
            buf[3] = 0x01;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
