/*
 * Lays out the sensitive-wavelength record: a flag, a sensor count, 16 sensor serials of 32 bytes
 * each (512 bytes), 16 StructWaveLength entries, a wavelength count and 43 reserved bytes.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 敏感波长
    /// </summary>
    public struct StructMSWave
    {
        /// <summary>
        /// 40
        /// </summary>
        public byte Flag;
        /// <summary>
        /// SensorNum is a single byte, while the SensorSN and Wavelength arrays always have 16
        /// slots.
        /// </summary>
        public byte SensorNum;
        /// <summary>
        /// 16
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public SensorSN[] SensorSN;
        /// <summary>
        /// 16
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public StructWaveLength[] Wavelength;
        /// <summary>
        /// 16
        /// </summary>
        public byte WavelengthNum;
        /// <summary>
        /// 43
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 43)]
        public byte[] Reserve;
    }
}
