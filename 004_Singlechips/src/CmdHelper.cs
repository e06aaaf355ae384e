/*
 * Static helpers the command classes rely on: frame checksums and splitting byte arrays into
 * fixed-size pieces. They also handle fixed-width string and float encoding, and conversion
 * between DateTime and seconds since the Unix epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Singlechips
{
    /// <summary>
    /// 向下位机发送指令的辅助类
    /// </summary>
    public static class CmdHelper
    {
        /// <summary>
        /// 将一个Byte数组分割成指定长度的多个Byte数组
        /// </summary>
        /// <param name="size"></param>
        /// <param name="bytes"></param>
        /// <param name="packages"></param>
        public static void SubPackage(int size, byte[] bytes, out List<byte[]> packages)
        {
            // A size of zero throws on the division below.
            packages = new List<byte[]>();
            int length = bytes.Length;
            int counts = length / size;
            // Example: 120 bytes with size 50 gives counts 2 and left 20, so pieces of 50, 50 and
            // 20; 100 bytes gives exactly two pieces of 50.
            if (counts > 0)
            {
                byte[] temp;
                int left = length % size;
                counts = left > 0 ? counts + 1 : counts;
                for (int n = 0; n < counts; n++)
                {
                    if (counts - 1 == n && left != 0)
                    {
                        temp = new byte[left];
                    }
                    else
                    {
                        temp = new byte[size];
                    }

                    Array.Copy(bytes, n * size, temp, 0, (counts - 1 == n && left != 0) ? left : size);
                    packages.Add(temp);
                }
            }
            else
            {
                // An input shorter than size, including an empty one, is added as the same array
                // rather than a copy.
                packages.Add(bytes);
            }
        }

        /// <summary>
        /// 求和，临时首字节到倒数第二个字节求和，并获得末字节为数据包内容
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static byte Sum(byte[] buf)
        {
            // The byte total wraps modulo 256 and leaves out the last byte, where the checksum
            // itself is stored; an array of length 0 or 1 gives 0.
            byte total = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                if (i == buf.Length - 1)
                    break;
                total += buf[i];
            }

            return total;
        }

        /// <summary>
        /// 将从BCB读取的byte数组字符串转换成C#的string类型
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string Bytes2String(this byte[] buf)
        {
            if (buf == null) return string.Empty;
            // Decoding stops at the first zero byte, so {0x41, 0x42, 0x00, 0x43} yields "AB". With
            // no zero byte the whole array is decoded, and a leading zero returns string.Empty.
            int length = buf.ToList().FindIndex(i => i == 0x00);
            if (length == -1)
                length = buf.Length;
            if (length > 0)
            {
                byte[] data = new byte[length];
                Array.Copy(buf, data, length);
                return Encoding.UTF8.GetString(data);
            }
            return string.Empty;
        }

        /// <summary>
        /// 将字符串转换为byte数组
        /// </summary>
        /// <param name="content"></param>
        /// <param name="len"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static byte[] String2Bytes(this string content, int len, string encoding = "utf-8")
        {
            // The result is exactly len bytes: shorter encodings are padded with zeros, longer
            // ones are cut.
            byte[] result = new byte[len];

            // SubstringByte measures with Encoding.Default while the bytes come from the requested
            // encoding, and it appends "..." when it truncates. With a single-byte encoding,
            // "abcdefgh" and len 5 become "abcde..." and then the first five bytes "abcde".
            var str = SubstringByte(content, len);
            var mb = Encoding.GetEncoding(encoding).GetBytes(str);
            mb.Take(len).ToArray().CopyTo(result, 0);
            return result;
        }

        public static byte[] FloatArrayToByteArray(float[] floatArray,int desiredLength)
        {
            int bytesLength = 4 * floatArray.Length;

            byte[] byteArray = new byte[desiredLength];

            // Floats are copied in the machine's byte order. Three floats into 16 bytes fill the
            // first 12 and leave 4 zeros, while floats beyond desiredLength are cut off.
            Buffer.BlockCopy(floatArray, 0, byteArray, 0, Math.Min(bytesLength,desiredLength));

            return byteArray;
        }

        public static float[] StringArrayToFloatArray(string[] stringArray) {
            float[] floatArray= new float[stringArray.Length];
            for(int i = 0; i < stringArray.Length; i++)
            {
                // A string that fails to parse leaves 0 in its slot; parsing follows the current
                // culture, so the decimal separator depends on machine settings.
                float.TryParse(stringArray[i],out floatArray[i]);
            }

            return floatArray;
        }

        /// <summary>
        /// 根据字节长度截取字符串
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string SubstringByte(string text, int length)
        {
            string result = text;
            if (Encoding.Default.GetBytes(text).Length > length)
            {
                // This binary search finds the longest prefix whose encoded size does not exceed
                // length, starting from the empty prefix. Low and high are clamped to the
                // character count so Substring stays in range.
                int low = 0, high = length;
                low = low > text.Length ? text.Length : low;
                high = high > text.Length ? text.Length : high;
                while (low < high - 1)
                {
                    int mid = (low + high) / 2;
                    if (Encoding.Default.GetBytes(text.Substring(0, mid)).Length > length)
                    {
                        high = mid;
                    }
                    else
                    {
                        low = mid;
                    }
                }

                // The high prefix is chosen only when it fills length exactly. With three bytes
                // per character, 9-byte text and length 5, high ends at 2 (6 bytes), so low 1 is
                // used and the result is one character plus "...".
                if (Encoding.Default.GetBytes(text.Substring(0, high)).Length == length)
                {
                    result = text.Substring(0, high) + "...";
                }
                else
                {
                    result = text.Substring(0, low) + "...";
                }
            }

            return result;
        }

        /// <summary>
        /// 将c# DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> 时间 </param>
        /// <returns> int </returns>
        public static int ConvertDateTimeInt(System.DateTime time)
        {
            // The epoch is passed through the current zone's ToLocalTime before subtracting, and
            // the (int) cast drops fractional seconds.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            int t =(int)(time - startTime).TotalSeconds;
            return t;
        }

        public static System.DateTime ConvertIntDateTime(double d)
        {
            System.DateTime time = System.DateTime.MinValue;
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Inverse of ConvertDateTimeInt: seconds are added to the same local-time epoch,
            // keeping any fraction, and the MinValue start is always replaced.
            time = startTime.AddSeconds(d);
            return time;
        }
    }
}
