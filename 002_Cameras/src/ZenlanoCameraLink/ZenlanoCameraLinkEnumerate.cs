/*
 * Lists attached cameras by pairing each serial device that reports a serial number with a
 * CameraLink frame grabber resource. The serial driver is initialised once. Each device is opened,
 * started, queried, then stopped and closed again, and the driver is released before returning.
 * The camera then opens its own session later in OpenCamera.
 */
using Cameras.CameraLink.Expands;
using Cameras.Entitys;
using Cameras.ZenlanoCameraLink.Entitys;
using Cameras.ZenlanoCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.ZenlanoCameraLink
{
    public class ZenlanoCameraLinkEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            var infos = new List<ICameraInfo>();
            ZenlanoCameraCmdExtern.Init();
            ZenlanoCom_Device[] devs = ZenlanoCameraCmdExtern.EnumCOMS();
            // An empty device list releases the driver and returns at once.
            if (0 == devs.Length)
            {
                ZenlanoCameraCmdExtern.UnInit();
                return infos;
            }


            foreach (ZenlanoCom_Device dev in devs)
            {
                if (ZenlanoCameraCmdExtern.OpenCOM(dev))
                {
                    if (ZenlanoCameraCmdExtern.StartCOM())
                    {
                        string sn;
                        // An empty serial, which GetCamSN yields for a zero value, skips the
                        // device.
                        if (ZenlanoCameraCmdExtern.GetCamSN(out sn) && !string.IsNullOrEmpty(sn))
                        {
                            // Pairing is by resource name only: each device gets the first
                            // "CameraLink Full Mono" resource of the first server that has one, so
                            // several devices can share it.
                            foreach (var item in ZenlanoCameraLinkExtern.GetServers())
                            {
                                var all = item.Resources.Where(x => x.ResourceName.Contains("CameraLink Full Mono")).ToList();
                                if (all.Count>0)
                                {
                                    infos.Add(new ZenlanoCameraLinkInfo()
                                    {
                                        Device = dev,
                                        SensorType = EnumSensorType.CamTHCL,
                                        SensorSN = sn,
                                        Resource = all[0],
                                        ConnectionMethod = EnumConnectionMethod.CameraLink
                                    });

                                    break;
                                }
                            }
                        }

                        // Stop and close run for each device that opened, whether or not it was
                        // added to the list.
                        ZenlanoCameraCmdExtern.StopCOM();
                    }

                    ZenlanoCameraCmdExtern.CloseCOM();
                }                
            }

            ZenlanoCameraCmdExtern.UnInit();

            return infos;
        }
    }
}
