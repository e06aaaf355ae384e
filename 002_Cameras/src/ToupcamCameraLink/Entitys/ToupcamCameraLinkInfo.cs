using Cameras.Entitys;

namespace Cameras.ToupcamCameraLink.Entitys
{
    /// <summary>
    /// A Toupcam CameraLink camera, with the grabber resource it is read through.
    /// </summary>
    public class ToupcamCameraLinkInfo : ICameraInfo
    {
        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }

        public ResourceEntity Resource { get; set; }
    }
}
