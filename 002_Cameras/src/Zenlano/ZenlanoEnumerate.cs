/*
 * Lists attached devices: the driver is initialised through a wrapper with no shared info, each
 * enumerated index is opened in turn to read its serial number, and the device is closed again. An
 * index is skipped when its open fails, its serial is empty or the serial is already listed, so
 * each serial appears once with the first index it was found at. The driver is uninitialised at
 * the end, and any exception is logged and rethrown.
 */
using Cameras.Zenlano.Entitys;
using Cameras.Zenlano.Expands;
using System;
using System.Collections.Generic;

namespace Cameras.Zenlano
{
    public class ZenlanoEnumerate : Enumerate
    {
        ZenlanoCameraCmdExtern cameraCmd = new ZenlanoCameraCmdExtern(null);
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> list = new List<ICameraInfo>();
            try
            {
                Console.WriteLine($"开始 GetCameras");
                cameraCmd.Init();
                Console.WriteLine($"Init");
                var entitys = cameraCmd.EnumDevices();
                Console.WriteLine("EnumDevices=" + entitys.Length);
                for (int i = 0; i < entitys.Length; i++)
                {
                    // A failed open skips the index without calling CloseDevice.
                    if (!cameraCmd.OpenDevice(i)) continue;
                    Console.WriteLine($"OpenDevice i={i}  sn={entitys[i].driverName}" + $" b={entitys[i].driverType}");
                    Console.WriteLine($"GetCameraInitStatus");
                    if (cameraCmd.GetCamSN(out string sn) && !string.IsNullOrEmpty(sn))
                    {
                        Console.WriteLine("GetCamSN=" + sn);
                        if (!list.Exists(n => { return n.SensorSN == sn; }))
                        {
                            ZenlanoCameraInfo cameraInfo = new ZenlanoCameraInfo()
                            {
                                DeviceIndex = i,
                                Device = entitys[i],
                                SensorType = EnumSensorType.CamTH,
                                SensorSN = sn,
                                ConnectionMethod = entitys[i].driverType == "USB3" ? EnumConnectionMethod.USB3 :
                                entitys[i].driverType == "USB2" ? EnumConnectionMethod.USB2 : EnumConnectionMethod.USB2_USB3,
                            };
                            list.Add(cameraInfo);
                        }
                    }
                    cameraCmd.CloseDevice();
                    Console.WriteLine($"CloseDevice");
                }
                cameraCmd.UnInit();
                Console.WriteLine($"UnInit");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("错误信息：" + ex.Message);
                throw ex;
            }
            return list;
        }
    }
}
