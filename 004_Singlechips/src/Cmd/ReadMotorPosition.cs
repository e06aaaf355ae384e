/*
 * Reads the motor's current position as a 32-bit float from a single reply. It shares bytes 0 to 2
 * with SendMotorPosition and differs in byte 3, which is 0x01 for this read and 0x00 for the
 * position write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    class ReadMotorPosition : BaseCmd<float>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        /// <summary>
        /// 20000 is the same value SendMotorPosition uses.
        /// </summary>
        internal override int Timeout => 20000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x05 && buf[2] == 0x04 && buf[3] == 0x01;
        }

        internal override float Handle(List<byte> buf)
        {
            // Bytes 6 to 9 hold the float in the machine's byte order, at the same offset where
            // SendMotorPosition writes the target position.
            return BitConverter.ToSingle(buf.ToArray(), 6);
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x05;
            data[2] = 0x04;
            data[3] = 0x01;
            data[SendLength - 2] = 0xff;
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
