/*
 * Sets the laser accuracy by sending the chosen EnumLaserAccuracy value in byte 3 of a 0x12 0x01
 * 0x01 frame, and reports success from the reply's status byte 6.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 发送激光精度
    /// </summary>
    class SendLaserAccuracy : BaseCmd<bool>
    {
        private Enums.EnumLaserAccuracy _type;
        public SendLaserAccuracy(Enums.EnumLaserAccuracy type)
        {
            _type = type;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Decimal 18 is 0x12. Byte 3 is not compared, so the reply is accepted whatever
            // accuracy it echoes.
            return buf[0] == 18 && buf[1] == 1 && buf[2] == 1;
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
            buf[1] = 0x01;
            buf[2] = 0x01;
            // The enum's underlying value goes out as it is: 零点一毫米 sends 0 and 一毫米 sends 1.
            buf[3] = (byte)_type;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
