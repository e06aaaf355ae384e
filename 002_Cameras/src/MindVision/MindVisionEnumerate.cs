/*
 * Maps each device the MindVision SDK enumerates to a MindVisionCameraInfo carrying its serial. A
 * port type starting with "USB3" means USB3, and any other text means USB2.
 */
using Cameras.MindVision.Entitys;
using Cameras.MindVision.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.MindVision
{
    public class MindVisionEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            return MindVisionSdk.EnumerateDevices().Select(d => (ICameraInfo)new MindVisionCameraInfo
            {
                SensorType = EnumSensorType.CamMV,
                SensorSN = d.SerialNumber,
                ConnectionMethod = d.PortType.StartsWith("USB3") ? EnumConnectionMethod.USB3 : EnumConnectionMethod.USB2,
            }).ToList();
        }
    }
}
