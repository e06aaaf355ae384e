/*
 * Opens the lens aperture by a step. A 0x12 0x00 0x03 0x01 frame carries the step byte at offset
 * 4, and reply byte 6 equal to 0 gives success.
 */
using Singlechips.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 光圈增大
    /// </summary>
    class SendLensApertureIncrease : BaseCmd<bool>
    {
        private byte _value;
        public SendLensApertureIncrease(byte value)
        {
            // The step is stored negated and wrapped to a byte. In an unchecked context 5 becomes
            // -5 and then 251, while 0 stays 0.
            _value = (byte)(value * -1);
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x03 && buf[3] == 0x01;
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
            buf[3] = 0x01;
            buf[4] = _value;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
