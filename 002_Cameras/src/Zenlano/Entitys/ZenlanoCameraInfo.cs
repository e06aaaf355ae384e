using Cameras.Zenlano.Expands;

namespace Cameras.Zenlano.Entitys
{
    /// <summary>
    /// Identity of one detected camera. DeviceIndex is the index passed to OpenDevice, and
    /// ConnectionMethod comes from the device's driver type.
    /// </summary>
    public class ZenlanoCameraInfo : ICameraInfo
    {
        /// <summary>
        /// 相机序号
        /// </summary>
        public int DeviceIndex { get; set; }
        public Cameras.Zenlano.Expands.ZenlanoCam_Device Device { get; set; }

        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        /// <summary>
        /// 连接方式
        /// </summary>
        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
