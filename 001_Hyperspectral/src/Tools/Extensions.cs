/*
 * Stateless extension helpers that turn float data into bytes or text and end the use of a pointer
 * taken on a memory-mapped view stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace Hyperspectral.Tools
{
    public static class Extensions
    {
        /// <summary>
        /// 浮点数组的字节
        /// </summary>
        public static byte[] ToByteArray(this float[] data)
        {
            var bytes = new byte[data.Length * 4];
            // Copies in the machine's native byte order; 3 floats give 12 bytes.
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// 逗号分隔的浮点数文本，与区域设置无关
        /// </summary>
        public static string JoinInvariant(this IEnumerable<float> values)
        {
            // The invariant culture keeps a dot as the decimal mark, so 1.5 and 2 give 1.5,2 even
            // in locales that write decimals with a comma; empty input gives an empty string.
            return string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// MD5摘要的十六进制文本
        /// </summary>
        public static string ToMd5(this byte[] data)
        {
            return Convert.ToHexString(data);
        }

        /// <summary>
        /// 释放AcquirePointer获得的指针并关闭视图流
        /// </summary>
        public static void ReleaseStream(this MemoryMappedViewStream stream)
        {
            // The pointer is released before Dispose closes the view, and the stream cannot be
            // used afterwards.
            stream.SafeMemoryMappedViewHandle.ReleasePointer();
            stream.Dispose();
        }
    }
}
