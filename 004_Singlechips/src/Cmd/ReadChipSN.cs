/*
 * Asks the device for its serial number with a bb f1 frame and renders twelve reply bytes as a hex
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 芯片序列号命令，获得当前连接硬件设备的序列号
    /// 例子：254842400303336960500000(返回信息为12字节 254842400303336960500000(16进制),返回信息为12字节序列号字符串（ASCII码）)
    /// </summary>
    class ReadChipSN : BaseCmd<string>
    {

        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 200; } }

        internal override bool Check(List<byte> buf)
        {
            // The length test protects the index reads if Check is ever called on a list shorter
            // than a frame.
            return buf.Count >= 60 && buf[0] == 0xbb && buf[1] == 0xf1;
        }

        internal override string Handle(List<byte> buf)
        {
            // Takes bytes 4 to 15 and formats them as dash-separated hex. It then drops the dashes
            // to get 24 characters and strips leading zeros, so a reply starting 00 3F gives a
            // string starting 3F.
            return BitConverter.ToString(buf.ToArray(), 4, 12).Replace("-", "").TrimStart('0');
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> result = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0xbb;
            buf[1] = 0xf1;
            buf[2] = 0x00;
            buf[SendLength - 2] = 0xff;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            result.Add(buf);
            return result;
        }
    }
}
