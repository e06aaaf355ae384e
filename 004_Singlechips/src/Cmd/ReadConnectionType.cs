/*
 * Queries the board's connection type with a 12 06 02 01 frame and maps byte 4 of the matching
 * reply to EnumConnectionType.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取当前板卡链接状态
    /// </summary>
    class ReadConnectionType : BaseCmd<EnumConnectionType>
    {
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }
        internal override bool Async { get { return false; } }
        internal override bool Check(List<byte> buf)
        {
            // Byte 3 must also be 0x01, so a 12 06 02 frame with any other byte 3 is left in the
            // buffer.
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x02 &&
                    buf[3] == 0x01;
        }
        internal override EnumConnectionType Handle(List<byte> buf)
        {
            // Only an exact zero gives PC_IN; every other value, not just 0x01, maps to PC_OUT.
            if (buf[4] == 0x00)
                return EnumConnectionType.PC_IN; //内部触发
            else
                return EnumConnectionType.PC_OUT; //外接触发
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x06;
            buf[2] = 0x02;
            buf[3] = 0x01;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
