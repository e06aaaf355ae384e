/*
 * Holds one sensor serial as a fixed 32-byte array for marshaling.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    public struct SensorSN
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
        public byte[] Value;
    }
}
