/*
 * Matches the acquisition-complete frame without sending anything: SendLength is 0 and Send
 * returns an empty list, so a result comes only from bytes already in the shared buffer.
 */
using System;
using System.Collections.Generic;
using Singlechips.Enums;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取数据和转动采集完成的状态命令
    /// </summary>
    internal class ReadMeasureComplete : BaseCmd<EnumGrabCompleteStatus>
    {
        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 0; } }
        internal override int Timeout { get { return 1000; } }

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 is not checked, and only the values 1 and 2 in byte 4 match, so Handle's else
            // branch always means 2.
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x00 &&
                    (buf[4] == 0x01 || buf[4] == 0x02);
        }

        internal override EnumGrabCompleteStatus Handle(List<byte> buf)
        {
            // Writes the status byte to the console on every match.
            Console.WriteLine("=====" + buf[4]);
            if (buf[4] == 0x01)
            {
                return EnumGrabCompleteStatus.DataCompletion;
            }
            else
            {
                return EnumGrabCompleteStatus.DataAndMotorCompletion;
            }
        }

        internal override List<byte[]> Send()
        {
            //没有发送命令，采集完成由采集过程中发送来的其他命令确定
            return new List<byte[]>();
        }
    }
}
