using Cameras.CameraLink.Expands;
using Cameras.ToupcamCameraLink.Entitys;
using Cameras.ToupcamCameraLink.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.ToupcamCameraLink
{
    /// <summary>
    /// Lists the cameras on the control SDK, each paired with the first grabber resource that
    /// offers a base mono CameraLink port; without one no camera is listed.
    /// </summary>
    public class ToupcamCameraLinkEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            var resource = ZenlanoCameraLinkExtern.GetServers().SelectMany(s => s.Resources).FirstOrDefault(r => r.ResourceName.Contains("CameraLink Base Mono"));
            return ToupcamCameraLinkSdk.EnumerateDevices().Where(d => resource != null).Select(d => (ICameraInfo)new ToupcamCameraLinkInfo
            {
                SensorType = EnumSensorType.CamTCL,
                SensorSN = d.SerialNumber,
                Resource = resource,
                ConnectionMethod = EnumConnectionMethod.CameraLink,
            }).ToList();
        }
    }
}
