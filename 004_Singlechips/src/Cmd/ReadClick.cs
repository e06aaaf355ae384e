/*
 * Polls the button state with a 12 06 01 frame. A reply with the same header decodes to true only
 * when byte 3 is 0x01; any other value gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取当前按键状态
    /// </summary>
    class ReadClick : BaseCmd<Boolean>
    {
        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }
        internal override bool Check(List<byte> buf)
        {
            // Only the three header bytes are tested, so any 60-byte window starting 12 06 01 is
            // taken as the answer.
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x01;
        }

        internal override Boolean Handle(List<byte> buf)
        {
            return buf[3] == 0x01;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x06;
            buf[2] = 0x01;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
