using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 激光器长度系数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StructLensLenght
    {
        /// <summary>
        /// 1
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 30
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SN;
        /// <summary>
        /// 1
        /// </summary>
        public byte Num;
        /// <summary>
        /// 4
        /// </summary>
        public float A;
        /// <summary>
        /// 4
        /// </summary>
        public float B;
        /// <summary>
        /// 4
        /// </summary>
        public float C;
        /// <summary>
        /// 4
        /// </summary>
        public float D;
        /// <summary>
        /// 4
        /// </summary>
        public float E;
        /// <summary>
        /// 30
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] STD;
        /// <summary>
        /// 30
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Raw;
    }
}
