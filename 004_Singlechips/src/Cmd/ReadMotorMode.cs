/*
 * Asks the device for the motor's working mode and turns the mode byte of the reply into an
 * EnumMotorMode. The request header matches SendMotorMode's except in byte 3, which is 0x01 here
 * and 0x00 for the write, so Check can tell the two replies apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取电机工作模式
    /// </summary>
    public class ReadMotorMode : BaseCmd<EnumMotorMode>
    {
        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 60;

        internal override int SendLength => 60;

        internal override int Timeout => 5000;

        internal override int RepeatCount => 1;

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x07 && buf[3] == 0x01;
        }

        internal override EnumMotorMode Handle(List<byte> buf)
        {
            // The byte's decimal text parses to the enum member with that number, even a number
            // with no named member. If parsing fails, mode keeps its default value of 0.
            Enum.TryParse(buf[4].ToString(), out EnumMotorMode mode);
            return mode;
        }

        internal override List<byte[]> Send()
        {
            var result = new List<byte[]>();
            byte[] data = new byte[SendLength];
            data[0] = 0x12;
            data[1] = 0x06;
            data[2] = 0x07;
            data[3] = 0x01;
            data[SendLength - 2] = 0xff;
            // The checksum is computed while the last byte is still 0, after the 0xff marker is in
            // place.
            data[SendLength - 1] = CmdHelper.Sum(data);
            result.Add(data);
            return result;
        }
    }
}
