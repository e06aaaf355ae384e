namespace Cameras.ThermoGroup.Entitys
{
    /// <summary>
    /// A ThermoGroup camera as ThermoGroupEnumerate finds it; the serial number opens it.
    /// </summary>
    public class ThermoGroupCameraInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
