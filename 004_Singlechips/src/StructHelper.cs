/*
 * Converts between structs and byte arrays using their marshalled layout, through a temporary
 * unmanaged buffer; the device-info and wave commands use it to frame structs for sending and to
 * rebuild them from replies.
 */
using System;
using System.Runtime.InteropServices;

namespace Singlechips
{
    /// <summary>
    /// 处理结构体实现与道Byte类型转换的辅助类
    /// </summary>
    public static class StructHelper
    {
        /// <summary>
        /// 将结构体转换为byte数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] ToBytes<T>(this T obj) where T:struct
        {
            int size = Marshal.SizeOf(obj);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                // False skips releasing an earlier structure in the buffer, which is newly
                // allocated and holds none.
                Marshal.StructureToPtr(obj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
            return bytes;
        }

        /// <summary>
        /// 将byte数组转换为结构体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static T ToStruct<T>(this byte[] bytes) where T : struct
        {
            Type type = typeof(T);
            int size = Marshal.SizeOf(type);
            // An array that is too short gives default(T) instead of an error; a longer one is
            // read only up to the struct size, so extra trailing bytes are ignored.
            if (size > bytes.Length)
            {
                return default(T);
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, structPtr, size);
            T obj = (T)Marshal.PtrToStructure(structPtr, type);
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }
    }
}
