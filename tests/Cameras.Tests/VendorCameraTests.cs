/*
 * Checks six vendor drivers the same way. For each one, the enumerator must report exactly one
 * camera with a given serial number, sensor type and connection method. A camera is then built
 * from that info and a BrireToInf made by Inf, and handed to CameraJob.Run with 1500f, a band zone
 * and true. The Basler test also opens a camera directly with a band range that is off the row
 * step, and compares the grabbed frame's band count with the wavelength count. Each test makes its
 * own enumerator and camera, so the tests share no state.
 */
using Cameras.Basler;
using Cameras.Hamamatsu;
using Cameras.Hikrobot;
using Cameras.MindVision;
using Cameras.ThermoGroup;
using Cameras.ToupcamCameraLink;
using Cameras.ToupcamCameraLink.Entitys;
using System.Linq;
using Xunit;

namespace Cameras.Tests
{
    /// <summary>
    /// The drivers over named-feature SDKs: each enumerate finds its stand-in camera, and the
    /// camera does its job.
    /// </summary>
    public class VendorCameraTests
    {
        /// <summary>
        /// Copies the serial number and sensor type from the enumerated info so the calibration
        /// matches the camera it is given to. Only the band count differs per test; every camera
        /// gets the coefficients {400, 4}.
        /// </summary>
        private static BrireToInf Inf(ICameraInfo info, uint bands)
        {
            return new BrireToInf { SensorSN = info.SensorSN, SensorType = info.SensorType, Bands = bands, Coefficients = new[] { 400f, 4f } };
        }

        [Fact]
        public void BaslerCameraWorks()
        {
            // Single() throws when the enumerator finds no camera or more than one, so this line
            // also asserts the count is one.
            var info = new BaslerEnumerate().GetCameras().Single();
            // A tuple compares all three fields in one assertion, and a mismatch reports the whole
            // tuple.
            Assert.Equal(("24011583", EnumSensorType.CamB, EnumConnectionMethod.USB3), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new BaslerCamera(info, Inf(info, 128)), 1500f, CameraJob.Zone(0, 8, 32), true);

            // A band range off the row step of 4 opens rounded down to it, as the wavelengths are: 10 + 90 is 8 + 88.
            var inf = Inf(info, 128);
            (inf.BandStart, inf.BandNumber) = (10, 90);
            var camera = new BaslerCamera(info, inf);
            camera.OpenCamera();
            // Grab is asked for one frame, and [0] takes it from the returned list.
            var frame = CameraJob.Grab(camera, 1)[0];
            // Both counts must be 88, so the rounding applied to the read-out rows is applied to
            // the wavelength table as well.
            Assert.Equal((88, 88), (frame.Bands, camera.GetWavelength().Wavelengths.Length));
            // Closes the directly opened camera, which CameraJob.Run does not handle here.
            camera.CloseCamera();
        }

        [Fact]
        public void HikrobotCameraWorks()
        {
            var info = new HikrobotEnumerate().GetCameras().Single();
            Assert.Equal(("K74201318", EnumSensorType.CamH, EnumConnectionMethod.GigE), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new HikrobotCamera(info, Inf(info, 96)), 1500f, CameraJob.Zone(0, 12, 40), true);
        }

        [Fact]
        public void HamamatsuCameraWorks()
        {
            // The SDK's "S/N: 000917" is listed as 000917.
            var info = new HamamatsuEnumerate().GetCameras().Single();
            Assert.Equal(("000917", EnumSensorType.CamHam, EnumConnectionMethod.USB3), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new HamamatsuCamera(info, Inf(info, 120)), 1500f, CameraJob.Zone(0, 40, 24), true);
        }

        [Fact]
        public void MindVisionCameraWorks()
        {
            var info = new MindVisionEnumerate().GetCameras().Single();
            Assert.Equal(("MV0423105", EnumSensorType.CamMV, EnumConnectionMethod.USB3), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new MindVisionCamera(info, Inf(info, 64)), 1500f, CameraJob.Zone(0, 4, 16), true);
        }

        [Fact]
        public void ThermoGroupCameraWorks()
        {
            var info = new ThermoGroupEnumerate().GetCameras().Single();
            Assert.Equal(("TG2203A51", EnumSensorType.CamTG, EnumConnectionMethod.GigE), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new ThermoGroupCamera(info, Inf(info, 80)), 1500f, CameraJob.Zone(0, 20, 32), true);
        }

        [Fact]
        public void ToupcamCameraLinkWorks()
        {
            // Read through the grabber's base port.
            var info = (ToupcamCameraLinkInfo)new ToupcamCameraLinkEnumerate().GetCameras().Single();
            // The cast to ToupcamCameraLinkInfo exposes Resource and throws InvalidCastException
            // if the enumerator returns another ICameraInfo type.
            Assert.Equal(("TCL1900422", EnumSensorType.CamTCL, EnumConnectionMethod.CameraLink, "CameraLink Base Mono #1"), (info.SensorSN, info.SensorType, info.ConnectionMethod, info.Resource.ResourceName));
            CameraJob.Run(new ToupcamCameraLinkCamera(info, Inf(info, 128)), 1500f, CameraJob.Zone(0, 32, 48), true);
        }
    }
}
