namespace Cameras.Toupcam
{
    /// <summary>
    /// A camera as ToupcamEnumerate finds it.
    /// </summary>
    public class ToupcamCameraInfo : ICameraInfo
    {
        public string Id { get; set; }

        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public ulong CameraFlag { get; set; }

        public string SensorModel { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }

        /// <summary>
        /// A USB3 camera running on a USB2 port.
        /// </summary>
        public bool USB30_OVER_USB20 { get; set; }

        public string FpgaVersion { get; set; }
    }
}
