/*
 * Requests and decodes the battery status. Send builds one 60-byte frame with header 12 06 04,
 * 0xff in the second-to-last byte and a CmdHelper.Sum checksum last. Handle turns a matching
 * 60-byte reply into a Battery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Entities;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 获得电池的描述信息
    /// </summary>
    class ReadBattery : BaseCmd<Battery>
    {
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }

        internal override bool Async { get { return false; } }

        /// <summary>
        /// 检查接收到的数据
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x04;
        }

        /// <summary>
        /// 获得电池状态
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal override Battery Handle(List<byte> buf)
        {
            // Byte 3 is cast straight to EnumBatteryState, and bytes 4 to 7 form the float level
            // in the machine's byte order. Bytes 25 and 26 count as completed only when they equal
            // 0x55.
            return new Battery()
            {
                State = (Enums.EnumBatteryState)buf[3],
                ElectricityLevel = BitConverter.ToSingle(buf.ToArray(), 4),
                ChargingLearningCompletion = buf[25] == 0x55,
                DischargeLearningCompletion = buf[26] == 0x55,
            };
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <returns></returns>
        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0x12;
            buf[1] = 0x06;
            buf[2] = 0x04;
            buf[SendLength - 2] = 0xff;
            // The checksum covers every byte but the last; for this frame 0x12+0x06+0x04+0xff is
            // 283, which wraps to 27 (0x1B).
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }



    }
}
