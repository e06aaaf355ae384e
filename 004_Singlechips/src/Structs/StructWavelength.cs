/*
 * Holds one calibration record as a value type with a fixed unmanaged layout. The struct keeps the
 * default sequential layout, and each array is inlined at a set length. This lets the whole record
 * be marshalled to or from unmanaged memory as one block of bytes.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    public struct StructWaveLength
    {
       /// <summary>
       /// 是否有效
       /// </summary>
        public byte Flag;
        /// <summary>
        /// 相机SN
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SensorSN;
        /// <summary>
        /// 光谱仪SN
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] InstrumentSN;
        public byte Binning;
        public uint Bands;
        /// <summary>
        /// 参数A
        /// </summary>
        public float A;
        /// <summary>
        ///参数B
        /// </summary>
        public float B;
        /// <summary>
        /// 参数C
        /// </summary>
        public float C;
        /// <summary>
        /// 参数D
        /// </summary>
        public float D;
        /// <summary>
        /// 参数E
        /// </summary>
        public float E;
        /// <summary>
        /// 决策系数
        /// </summary>
        public float R2;

        /// <summary>
        /// Fields are laid out in declaration order, so moving, adding or resizing any field shifts
        /// the offset of every field after it.
        /// </summary>
        public byte FitCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Wavelengths;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Pixels;

        public byte ReverseX;
        public byte ReverseY;
        public ushort BandStart;
        public ushort BandNumber;
        public float PixelSize;
        public byte FixedWave;
        public byte SensorType;

        /// <summary>
        /// These reserved bytes are part of the marshalled size, so changing their count changes
        /// the record's total length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public byte[] Reserve;//保留

    }
}
