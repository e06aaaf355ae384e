/*
 * Writes a StructDeviceInfo to the device. Send marshals it with ToBytes, splits the bytes into
 * 50-byte pieces with CmdHelper.SubPackage and wraps each piece in a 60-byte aa 09 frame. Any
 * reply beginning aa 09 is reported as success.
 */
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 设置配置信息指令
    /// </summary>
    class SendDeviceInfo : BaseCmd<bool>
    {

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 5000; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0xaa && buf[1] == 0x09;
        }
        internal override bool Handle(List<byte> buf)
        {
            return true;
        }
        private StructDeviceInfo deviceInfo;
        public SendDeviceInfo(StructDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }
        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf1 = deviceInfo.ToBytes();

            List<byte[]> temp;
            // A 120-byte struct gives pieces of 50, 50 and 20 bytes, hence three frames.
            CmdHelper.SubPackage(50, buf1, out temp);
            for (int n = 0; n < temp.Count; n++)
            {
                byte[] buf = new byte[SendLength];
                buf[0] = 0xaa;
                buf[1] = 0x09;
                buf[2] = (byte)(n == temp.Count ? 0xff : n);
                if (n < temp.Count)
                {
                    // The piece starts at byte 5, so a full piece fills bytes 5 to 54; a shorter
                    // final piece leaves the rest of that range zero.
                    temp[n].CopyTo(buf, 5);
                }
                buf[SendLength - 2] = 0xff;
                buf[SendLength - 1] = CmdHelper.Sum(buf);
                result.Add(buf);
            }
            return result;
        }
    }
}
