/*
 * Builds the list of attached Toupcam cameras from ToupcamExtern's device enumeration. Each device
 * is opened briefly to read its serial number and FPGA version. Those readings, together with the
 * model's flag bits and name, fill one ToupcamCameraInfo per device.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Cameras.Toupcam;

namespace Cameras.Toupcam
{
    public class ToupcamEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            var cameras = new List<ICameraInfo>();
            try
            {
                foreach(var camera in ToupcamExtern.EnumV2())
                {
                    // The handle is needed only for the reads below, and the finally block closes
                    // it even if a read throws.
                    var hcam = ToupcamExtern.Open(camera.id);
                    try
                    {
                        // TrimStart drops every leading T or P, so "TP1234" and "PT1234" both
                        // become "1234".
                        var serial = hcam.SerialNumber.TrimStart('T', 'P');
                        if(!string.IsNullOrEmpty(serial))
                        {
                            // Serials longer than 29 characters keep their first 29, and shorter
                            // ones stay whole.
                            serial = serial.Substring(0, Math.Min(29, serial.Length));
                        }
                        // Bit 64 of the model flag selects Usb30, otherwise UsbBase, while bit 256
                        // separately sets USB30_OVER_USB20.
                        var connection = (camera.model.flag & 64ul) == 64ul
                                ? EnumConnectionMethod.Usb30
                                : EnumConnectionMethod.UsbBase;
                        var usb30FromUsb20 = (camera.model.flag & 256ul) == 256ul;
                        cameras.Add(new ToupcamCameraInfo
                        {
                            SensorSN = serial,
                            Id = camera.id,
                            SensorType = EnumSensorType.CamT,
                            CameraFlag = camera.model.flag,
                            SensorModel = camera.model.name,
                            ConnectionMethod = connection,
                            USB30_OVER_USB20 = usb30FromUsb20,
                            FpgaVersion = hcam.FpgaVersion
                        });
                    }
                    finally
                    {
                        hcam.Close();
                    }
                }

                return cameras;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
