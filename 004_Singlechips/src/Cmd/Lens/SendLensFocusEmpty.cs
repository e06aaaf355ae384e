/*
 * Sends the empty-motor command, a 0x12 0x00 0x04 frame with zeros after it, and reports whether
 * the reply's status byte 6 is 0.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lens
{
    /// <summary>
    /// 排空马达
    /// </summary>
    class SendLensFocusEmpty : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Bytes 3 and 4 equal to 0 mark an empty-motor reply among the focus replies.
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x04 && buf[3] == 0x00 && buf[4] == 0x00;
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
            // Bytes 3 and 4 stay 0 from the array allocation, which matches what Check requires in
            // the reply. The other focus commands set byte 3 to 2 or 3.
            buf[2] = 0x04;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
