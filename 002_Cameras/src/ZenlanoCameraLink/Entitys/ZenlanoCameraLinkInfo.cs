using Cameras.Entitys;
using Cameras.ZenlanoCameraLink.Expands;

namespace Cameras.ZenlanoCameraLink.Entitys
{
    /// <summary>
    /// A camera found on a serial device, with the grabber resource it is read through.
    /// </summary>
    public class ZenlanoCameraLinkInfo : ICameraInfo
    {
        public ZenlanoCom_Device Device { get; set; }

        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public ResourceEntity Resource { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
