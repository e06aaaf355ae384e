/*
 * Lists Hamamatsu devices by index, from 0 up to the SDK's device count, and skips any index where
 * the SDK returns no device. Each remaining device becomes a HamamatsuCameraInfo that keeps its
 * index, its cleaned serial and its bus type.
 */
using Cameras.Hamamatsu.Entitys;
using Cameras.Hamamatsu.Expands;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Hamamatsu
{
    public class HamamatsuEnumerate : Enumerate
    {
        /// <summary>
        /// The SDK reports serial numbers as "S/N: number"; the number is the sensor SN.
        /// </summary>
        public override List<ICameraInfo> GetCameras()
        {
            // Example: the serial "S/N: 123" becomes "123" once the prefix is removed and the text
            // trimmed. Any bus text not starting with "USB3" is recorded as USB2.
            return Enumerable.Range(0, HamamatsuSdk.DeviceCount).Select(i => (i, d: HamamatsuSdk.Device(i))).Where(x => x.d != null).Select(x => (ICameraInfo)new HamamatsuCameraInfo
            {
                Index = x.i,
                SensorType = EnumSensorType.CamHam,
                SensorSN = x.d.SerialNumber.Replace("S/N:", "").Trim(),
                ConnectionMethod = x.d.Bus.StartsWith("USB3") ? EnumConnectionMethod.USB3 : EnumConnectionMethod.USB2,
            }).ToList();
        }
    }
}
