/*
 * Lists attached Basler devices as camera infos, each typed CamB and keyed by its serial number.
 */
using Cameras.Basler.Entitys;
using Cameras.Basler.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Basler
{
    public class BaslerEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            return BaslerSdk.EnumerateDevices().Select(d => (ICameraInfo)new BaslerCameraInfo
            {
                // Device class BaslerGigE maps to GigE; any other class is reported as USB3.
                SensorType = EnumSensorType.CamB,
                SensorSN = d.SerialNumber,
                ConnectionMethod = d.DeviceClass == "BaslerGigE" ? EnumConnectionMethod.GigE : EnumConnectionMethod.USB3,
            }).ToList();
        }
    }
}
