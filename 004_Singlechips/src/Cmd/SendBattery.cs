/*
 * Sends the battery charge/discharge setting. The constructor stores the flag, and Send puts it
 * into byte 3 of a 12 06 08 frame (1 for discharge, 0 otherwise). Handle reports true when the
 * reply's byte 3 is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Entities;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 设置电池状态命令
    /// </summary>
    public class SendBattery : BaseCmd<Boolean>
    {
        /// <summary>
        /// 是否为放电操作
        /// </summary>
        private bool discharge;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="discharge"></param>
        public SendBattery(bool discharge)
        {
            this.discharge = discharge;
        }
        internal override bool Async { get { return false; } }
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 500; } }
        /// <summary>
        /// 验证包头和包尾类函
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal override bool Check(List<byte> buf)
        {
            // Matching uses the header alone, so a reply is accepted whatever byte 3 holds; the
            // true/false outcome is decided only in Handle.
            return buf[0] == 0x12 &&
                    buf[1] == 0x06 &&
                    buf[2] == 0x08;
        }
        internal override Boolean Handle(List<byte> buf)
        {
            return buf[3] == 1;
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
            buf[2] = 0x08;
            // The flag is the only payload byte; bytes 4 to 57 stay zero.
            buf[3] = discharge ? (byte)0x01 : (byte)0x00;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
