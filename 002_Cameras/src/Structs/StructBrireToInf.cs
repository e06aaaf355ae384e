/*
 * Mirrors the stored parameter file for marshalling between managed and unmanaged memory.
 * LayoutKind.Sequential keeps the fields in declaration order, and each ByValArray SizeConst fixes
 * an inline array length. Changing the field order, a field type or a SizeConst therefore changes
 * the layout the marshaller reads and writes.
 */
using System.Runtime.InteropServices;

namespace Cameras.Structs
{
    /// <summary>
    /// The parameter file as stored in a camera's EEPROM; texts are 60 UTF-8 bytes, fixed
    /// wavelengths tenths of a nanometre, the create time seconds since 1970.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct StructBrireToInf
    {
        /// <summary>
        /// With default packing, the marshaller pads after this one-byte field so that the
        /// eight-byte Properties is aligned.
        /// </summary>
        public byte Flag;
        public ulong Properties;
        public int DeviceCode;
        /// <summary>
        /// When the struct is marshalled to unmanaged memory, each ByValArray field must hold
        /// exactly its SizeConst elements; an array of a different length makes the marshaller
        /// throw.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] DisplayModel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] InternalSN;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] InstrumentSN;
        public byte ReverseX;
        public byte ReverseY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] SoftwareVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] HardwareVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] Description;
        public float PixelSize;
        public byte Binning;
        public uint Bands;
        public int BandStart;
        public int BandNumber;
        /// <summary>
        /// Six calibration coefficients.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] Coefficients;
        public byte SensorType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] SensorSN;
        public ushort FixedCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public ushort[] FixedWavelengths;
        public int CreateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] Reserve;
    }
}
