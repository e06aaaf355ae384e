/*
 * Writes a motor working mode to the device as one byte in a 60-byte frame. ReadMotorMode uses the
 * same header with byte 3 set to 0x01 and reads the mode from the same offset 4, so a mode written
 * here can be read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送电机工作模式
    /// </summary>
    class SendMotorMode : BaseCmd<bool>
    {
        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        /// <summary>
        /// 1000 * 60 gives 60000, against 5000 in ReadMotorMode.
        /// </summary>
        internal override int Timeout => 1000 * 60;

        internal override int RepeatCount => 1;

        /// <summary>
        /// A private auto-property set by the constructor, which Send casts to a byte.
        /// </summary>
        private EnumMotorMode mode { get; set; }

        public SendMotorMode(EnumMotorMode mode)
        {
            this.mode = mode;
        }

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 must be 0x00, which keeps this reply apart from the ReadMotorMode reply with
            // 0x01.
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x07 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x07;
            data[3] = 0x00;
            // Only the low byte of the enum's numeric value is sent, so values above 255 wrap.
            data[4] = (byte)this.mode;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }




    }
}
