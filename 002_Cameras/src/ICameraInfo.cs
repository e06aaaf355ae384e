namespace Cameras
{
    /// <summary>
    /// A detected device as its vendor enumerate reports it.
    /// </summary>
    public interface ICameraInfo
    {
        EnumSensorType SensorType { get; }

        string SensorSN { get; }

        EnumConnectionMethod ConnectionMethod { get; }
    }
}
