/*
 * Sends an 11-byte heartbeat carrying a running index and an activate flag, and reports from the
 * reply whether the device is switchable. Its frames start with 0x13 rather than the 0x12 that
 * most commands here use. It is one of two commands in these files with Async set to true.
 */
using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Singlechips.Cmd
{
    public class SendHeartbeat : BaseCmd<EnumHeartbeatStatus>
    {
        /// <summary>
        /// Written into each frame as four bytes, and kept on the instance between Send calls.
        /// </summary>
        private uint index;

        private bool activate;

        public SendHeartbeat(bool activate, uint index)
        {
            this.index = index;
            this.activate = activate;
        }

        internal override bool Async => true;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 11;

        internal override int SendLength => 11;

        internal override int Timeout => 500;

        internal override int RepeatCount => 1;

        internal override bool Check(List<byte> buf)
        {
            // Only the first two bytes are checked and the index is not compared, so any heartbeat
            // reply matches.
            return buf[0] == 0x13 && buf[1] == 0x00;
        }

        internal override EnumHeartbeatStatus Handle(List<byte> buf)
        {
            // Byte 6 of the reply decides the status: 0 means NotSwitchable, and any other value
            // means Switchable.
            return buf[6] == 0 ? EnumHeartbeatStatus.NotSwitchable : EnumHeartbeatStatus.Switchable;
        }

        internal override List<byte[]> Send()
        {
            // Once the index equals int.MaxValue (2,147,483,647), it is reset to 0 before being
            // written.
            if (this.index == int.MaxValue)
            {
                this.index = 0;
            }
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x13;
            data[1] = 0x00;
            // A uint gives four bytes at offsets 2 to 5, in machine byte order.
            BitConverter.GetBytes(this.index).CopyTo(data, 2);
            data[6] = 0;
            data[7] = (byte)(this.activate ? 1 : 0);
            // In an 11-byte frame the marker sits at byte 9 and the checksum at byte 10.
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }


    }
}
