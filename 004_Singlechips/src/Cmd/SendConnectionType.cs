/*
 * Tells the device whether the PC connection is the PC_IN or PC_OUT kind, using one 60-byte frame.
 * Any enum value other than PC_IN is encoded as 1. Any reply with the matching four-byte header is
 * counted as success.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送通信类型
    /// </summary>
    class SendConnectionType : BaseCmd<bool>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 2000;

        internal override bool Async => false;
        /// <summary>
        /// Set once in the constructor and read by Send to fill byte 4.
        /// </summary>
        private readonly EnumConnectionType connectionType;

        public SendConnectionType(EnumConnectionType connectionType)
        {
            this.connectionType = connectionType;
        }

        internal override bool Check(List<byte> buf)
        {
            // All four header bytes are matched, with byte 3 being 0x00 as in the request.
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x02 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // No status byte is inspected, so every matching reply returns true.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x02;
            data[3] = 0x00;
            // PC_IN is sent as 0 and PC_OUT as 1, as ReadConnectionType reads them.
            data[4] = (byte)(connectionType == EnumConnectionType.PC_IN ? 0 : 1);
            data[SendLength - 2] = 0xff;
            // The sum is taken after the marker at byte 58 is written, while byte 59 is still 0.
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }




    }
}
