/*
 * Asks the Hikrobot SDK for devices on the GigE and USB3 layers in one call by OR-ing the two
 * layer flags. Each device maps to a HikrobotCameraInfo, and any device whose layer is not GigE is
 * recorded as USB3.
 */
using Cameras.Hikrobot.Entitys;
using Cameras.Hikrobot.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Hikrobot
{
    public class HikrobotEnumerate : Enumerate
    {
        /// <summary>
        /// The cameras on GigE and USB3.
        /// </summary>
        public override List<ICameraInfo> GetCameras()
        {
            return HikrobotSdk.EnumDevices((int)HikrobotLayer.GigE | (int)HikrobotLayer.Usb3).Select(d => (ICameraInfo)new HikrobotCameraInfo
            {
                SensorType = EnumSensorType.CamH,
                SensorSN = d.SerialNumber,
                ConnectionMethod = d.Layer == HikrobotLayer.GigE ? EnumConnectionMethod.GigE : EnumConnectionMethod.USB3,
            }).ToList();
        }
    }
}
