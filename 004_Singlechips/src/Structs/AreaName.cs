using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 区域名称
    /// </summary>
    public struct AreaName
    {
        /// <summary>
        /// 区域名称,40个字节
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40, ArraySubType = UnmanagedType.Struct)]
        public byte[] Value;
    }
}
