/*
 * Triggers laser autofocus with a 0x12 0x02 frame whose bytes 2 and 3 stay 0, and decodes the
 * reply into an AutofocusResult. Its timeout is 5000 ms, against 1000 ms for most other laser
 * commands.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 发送激光自动调焦
    /// </summary>
    class SendLaserAutofocus : BaseCmd<AutofocusResult>
    {
        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 5000;

        internal override bool Async => false;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 18 && buf[1] == 2 && buf[2] == 0 && buf[3] == 0;
        }

        internal override AutofocusResult Handle(List<byte> buf)
        {
            // All three fields are decoded whatever the status. Byte 6 equal to 0 sets Result,
            // bytes 7 to 10 give the float distance and bytes 11 to 12 the Int16 lens position,
            // both in machine byte order.
            return new AutofocusResult
            {
                Result = buf[6] == 0,
                LaserRangingDistance = BitConverter.ToSingle(buf.ToArray(), 7),
                LensPosition = BitConverter.ToInt16(buf.ToArray(), 11)
            };
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            var buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x02;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
