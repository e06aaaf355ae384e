/*
 * Drives the aperture to its maximum with a 0x12 0x00 0x03 0x00 frame that carries no value. The
 * aperture commands differ only in byte 3: 0 for max, 1 for increase, 2 for reduction.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 光圈最大
    /// </summary>
    class SendLensApertureMax : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // All four header bytes are compared, so replies to the increase and reduction
            // commands, which share bytes 0 to 2, are not accepted here.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x03 && buf[3] == 0x00;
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
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
