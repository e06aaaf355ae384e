/*
 * Maps each ThermoGroup SDK device to a ThermoGroupCameraInfo with its serial. Only an interface
 * text exactly equal to "GigE" gives GigE; any other text is taken as USB3.
 */
using Cameras.ThermoGroup.Entitys;
using Cameras.ThermoGroup.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.ThermoGroup
{
    public class ThermoGroupEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            return ThermoGroupSdk.EnumerateDevices().Select(d => (ICameraInfo)new ThermoGroupCameraInfo
            {
                SensorType = EnumSensorType.CamTG,
                SensorSN = d.SerialNumber,
                ConnectionMethod = d.Interface == "GigE" ? EnumConnectionMethod.GigE : EnumConnectionMethod.USB3,
            }).ToList();
        }
    }
}
