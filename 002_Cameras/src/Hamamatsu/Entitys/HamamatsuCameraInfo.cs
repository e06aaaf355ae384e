namespace Cameras.Hamamatsu.Entitys
{
    /// <summary>
    /// A Hamamatsu camera as HamamatsuEnumerate finds it; its index opens it.
    /// </summary>
    public class HamamatsuCameraInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }

        public int Index { get; set; }
    }
}
