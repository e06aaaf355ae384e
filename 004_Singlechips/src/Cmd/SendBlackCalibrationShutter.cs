/*
 * Opens or closes the shutter for dark calibration. Send places 1 or 0 in byte 2 of a 12 09 frame.
 * Any 60-byte reply with header 12 09 and byte 2 of 0 or 1 is taken as confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Cmd;
using Singlechips.Entities;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 暗室校正
    /// 1、开启/关闭快门 1字节 0:关闭快门 1:开启快门
    /// </summary>
    class SendBlackCalibrationShutter : BaseCmd<Boolean>
    {
        /// <summary>
        /// 暗室校正状态
        /// </summary>
        private readonly bool isOpen;
        /// <summary>
        /// 构造函数
        /// </summary>
        public SendBlackCalibrationShutter(bool isOpen)
        {
            // Fixed at construction, so one instance always sends the same shutter state.
            this.isOpen = isOpen;
        }
        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000; } }

        /// <summary>
        /// 检查接收到的数据
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal override bool Check(List<byte> buf)
        {
            // Either state value is accepted, so a reply reporting the opposite state from the one
            // requested still matches.
            return buf.Count >= 60 &&
                    buf[0] == 0x12 &&
                    buf[1] == 0x09 &&
                    (buf[2] == 0x00 || buf[2] == 0x01);
        }
        internal override Boolean Handle(List<byte> buf)
        {
            // The result is always true; a true return from CheckAndHandle only says that a
            // matching reply was found.
            return true;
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
            buf[1] = 0x09;
            buf[2] = isOpen ? ((byte)0x01) : ((byte)0x0);
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
