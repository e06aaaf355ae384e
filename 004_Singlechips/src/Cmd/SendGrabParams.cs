/*
 * Packs the capture settings from a StructGrabParams into a single 60-byte frame: frame rate from
 * byte 4, spatial pixel from byte 8 and binning at byte 12. Any reply with the matching four-byte
 * header counts as success. The command sets a 500 timeout and a RepeatCount of 2.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送抓拍参数
    /// </summary>
    public class SendGrabParams : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 500;

        internal override bool Async => false;

        internal override int RepeatCount => 2;

        private StructGrabParams grabParams;

        public SendGrabParams(StructGrabParams grabParams)
        {
            this.grabParams = grabParams;
        }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x03 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // The reply body is not read, because matching in Check is taken as the
            // acknowledgment.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x03;
            data[3] = 0x00;
            // BitConverter writes in the machine's byte order, and the copy length follows the
            // field's type. A 4-byte value therefore fills bytes 4 to 7 and leaves byte 8 free for
            // the next field.
            BitConverter.GetBytes(this.grabParams.AcquisitionFrameRate).CopyTo(data, 4);
            // Written from byte 8, so a 4-byte value occupies bytes 8 to 11 and leaves byte 12 for
            // the binning.
            BitConverter.GetBytes(this.grabParams.SpatialPixel).CopyTo(data, 8);

            // SpatialBinning is stored directly as a single byte, with no conversion.
            data[12] = this.grabParams.SpatialBinning;

            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }




    }
}
