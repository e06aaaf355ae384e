/*
 * Closes the aperture by a step. The caller's byte goes unchanged into offset 4 of a 0x12 0x00
 * 0x03 0x02 frame, and reply byte 6 equal to 0 means success.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 光圈减小
    /// </summary>
    class SendLensApertureReduction : BaseCmd<bool>
    {
        private byte _value;
        public SendLensApertureReduction(byte value)
        {
            // SendLensApertureIncrease negates its step, but here the value is kept as given, so a
            // step of 5 is sent as 5.
            _value = value;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 equal to 2 separates this reply from the max (0) and increase (1) replies
            // that share bytes 0 to 2.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x03 && buf[3] == 0x02;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0; ;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[2] = 0x03;
            buf[3] = 0x02;
            buf[4] = _value;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
