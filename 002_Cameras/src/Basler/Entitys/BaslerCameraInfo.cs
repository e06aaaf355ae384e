namespace Cameras.Basler.Entitys
{
    /// <summary>
    /// A Basler camera as BaslerEnumerate finds it; the serial number opens it.
    /// </summary>
    public class BaslerCameraInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
