/*
 * Sends a target position and a speed for the motor, both as 32-bit floats in one 60-byte frame,
 * and reports success from byte 4 of the reply. ReadMotorPosition reads its value from the same
 * offset 6 used here for the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Singlechips.Cmd
{
    class SendMotorPosition : BaseCmd<bool>
    {
        public SendMotorPosition(float position, float speed)
        {
            this.position = position;
            this.speed = speed;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 20000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 is 0x00 here and 0x01 in ReadMotorPosition, which keeps their replies apart.
            return buf[0] == 0x12 && buf[1] == 0x05 && buf[2] == 0x04 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            // The status sits in byte 4, not in byte 3 as in the other 0x12 0x05 commands, and
            // 0x00 means success.
            return buf[4] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x05;
            data[2] = 0x04;
            data[3] = 0x00;
            // Position goes in bytes 6 to 9 and speed in bytes 10 to 13, each in the machine's
            // byte order. Bytes 4 and 5 stay 0.
            BitConverter.GetBytes(this.position).CopyTo(data, 6);
            BitConverter.GetBytes(this.speed).CopyTo(data, 10);
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }

        /// <summary>
        /// Both floats are set only by the constructor and are read by Send.
        /// </summary>
        private float position;

        private float speed;
    }
}
