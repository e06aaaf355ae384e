namespace Cameras
{
    /// <summary>
    /// Descriptive identity of a camera, combined from its parameter file and the detected device.
    /// </summary>
    public class CameraInfo
    {
        /// <summary>
        /// 设备型号代码
        /// </summary>
        public int DeviceCode { get; set; }

        /// <summary>
        /// 设备显示型号
        /// </summary>
        public string DisplayModel { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public string InstrumentSN { get; set; }

        /// <summary>
        /// 传感器序列号
        /// </summary>
        public string SensorSN { get; set; }

        /// <summary>
        /// 像素大小 um*um
        /// </summary>
        public float PixelSize { get; set; }

        /// <summary>
        /// 是否有黑体校正快门
        /// </summary>
        public bool BlackCalibrationShutter { get; set; }

        /// <summary>
        /// 传感器类型
        /// </summary>
        public EnumSensorType SensorType { get; set; }

        /// <summary>
        /// 相机连接方式
        /// </summary>
        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
