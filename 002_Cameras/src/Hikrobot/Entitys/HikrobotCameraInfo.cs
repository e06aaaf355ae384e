namespace Cameras.Hikrobot.Entitys
{
    /// <summary>
    /// A Hikrobot camera as HikrobotEnumerate finds it; the serial number opens it.
    /// </summary>
    public class HikrobotCameraInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
