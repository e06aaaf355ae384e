using Cameras.Ruichuang.Entitys;
using Cameras.Tools;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Cameras.Ruichuang
{
    public class RuichuangEnumerate : Enumerate
    {
        /// <summary>
        /// 获取相机
        /// </summary>
        /// <returns></returns>
        public override List<ICameraInfo> GetCameras()
        {
            // A device whose name or host adapter cannot be read is skipped; any other exception
            // discards cameras already found and yields null, not a partial or empty list.
            try
            {
                var list = new List<ICameraInfo>();

                INS_DeviceList devList = new INS_DeviceList();
                DllModule.INS_EnumDevices(ref devList, INS_DeviceType.GigeDevice);

                for (int i = 0; i < devList.DeviceNum; i++)
                {
                    // Each entry is read by offset from pDevInfo, stepping by the marshalled size
                    // of INS_DeviceInfo.
                    INS_DeviceInfo details = (INS_DeviceInfo)Marshal.PtrToStructure(devList.pDevInfo + i * Marshal.SizeOf(typeof(INS_DeviceInfo)), typeof(INS_DeviceInfo));
                    // Only the NS-615A-GE model is reported; other devices are skipped.
                    if (details.ModelName == "NS-615A-GE")
                    {
                        string[] strArray = details.DeviceName.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

                        // The device name is split on square brackets with empty pieces dropped,
                        // and the third piece is taken as the host adapter IP; a name with fewer
                        // than three pieces is skipped.
                        if (strArray.Length < 3) continue;
                        string sysIp = strArray[2];           
                        INS_GigeDeviceInfo gigeInfo = details.DeviceInfo.ToGigeDeviceInfo();

                        var sysips = new IPHandler().GetSysIPInfo(NetworkInterfaceType.Ethernet);
                        // Only Ethernet adapters are searched; if none holds sysIp, the device is
                        // skipped.
                        var sysip = sysips.Find(x => x.IPAddress.Exists(n => n == sysIp));
                        if (sysip == null) continue;

                        list.Add(new RuichuangCameraInfo
                        {
                            ConnectionMethod = EnumConnectionMethod.GigE,
                            SensorSN = details.SerialNumber,
                            SensorType = EnumSensorType.CamR,
                            SensorName = details.DeviceName,

                            ModelName = details.ModelName,

                            GigE = new GigEInfo()
                            {
                                SysIp = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(sysip.IPAddress[0]).GetAddressBytes(), 0)),
                                SysMask = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(sysip.IPv4Mask[0]).GetAddressBytes(), 0)),
                                SysGateway = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(sysip.GatewayAddresses[0]).GetAddressBytes(), 0)),

                                Ip = gigeInfo.NetworkConfig.IP,
                                Mask = gigeInfo.NetworkConfig.SubnetMask,
                                Gateway = gigeInfo.NetworkConfig.Gateway
                            },
                        });
                    }

                }
                return list;
            }
            catch
            {

            }
            return null;
        }
    }
}
