/*
 * Lays out a fixed-wavelength table: a flag byte, a count, 300 ushort wavelengths and 40 reserved
 * ushorts. Default alignment puts one padding byte after Flag.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 窄带滤光片固定波长
    /// </summary>
    public struct StructFixedWave
    {
        /// <summary>
        /// 40
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 最大150
        /// </summary>
        public ushort Num;
        /// <summary>
        /// 固定波长点300
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public ushort[] FixedWavelengths;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public ushort[] Reserve;
    }
}
