/*
 * Holds one camera's identity and connection details; RuichuangEnumerate.GetCameras fills it for
 * each GigE device of its chosen model that sits on a local Ethernet adapter.
 */
using Cameras.Ruichuang.Entitys;

namespace Cameras.Ruichuang.Entitys
{
    class RuichuangCameraInfo : ICameraInfo
    {
        public string SensorName { get; set; }
        public EnumSensorType SensorType { get; set; }
        public string SensorSN { get; set; }
        public EnumConnectionMethod ConnectionMethod { get; set; }
        public string ModelName { get; set; }

        /// <summary>
        /// Pairs the host adapter's IP, mask and gateway, stored as host-order integers, with the
        /// camera's own network settings.
        /// </summary>
        public GigEInfo GigE { get; set; }
    }
}
