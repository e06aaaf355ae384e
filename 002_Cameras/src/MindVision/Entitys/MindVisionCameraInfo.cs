namespace Cameras.MindVision.Entitys
{
    /// <summary>
    /// A MindVision camera as MindVisionEnumerate finds it; the serial number opens it.
    /// </summary>
    public class MindVisionCameraInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
