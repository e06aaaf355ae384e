/*
 * Groups two sets of IP, mask and gateway values as uint properties, one set prefixed Sys, plus a
 * MAC stored as a ushort array.
 */
namespace Cameras
{
    public class GigEInfo
    {
        public uint SysIp { get; set; }

        public uint SysMask { get; set; }

        public uint SysGateway { get; set; }

        public uint Ip { get; set; }

        public uint Mask { get; set; }

        public uint Gateway { get; set; }

        public ushort[] Mac { get; set; }
    }
}
