/*
 * Sends a range setting to the laser. The caller's byte goes unchanged into byte 3 of a 0x12 0x01
 * 0x02 frame, and the reply's status byte 6 decides the result.
 */
using Singlechips.Entities;
using System.Collections.Generic;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 发送激光量程
    /// </summary>
    class SendLaserRange : BaseCmd<bool>
    {
        private byte _range;
        public SendLaserRange(byte range)
        {
            _range = range;
        }

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 1000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            // Only bytes 0 to 2 are compared (18 is 0x12), so the reply passes whatever value it
            // carries in byte 3, including one different from the range sent.
            return buf[0] == 18 && buf[1] == 1 && buf[2] == 2;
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
            buf[2] = 0x02;
            buf[3] = _range;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
