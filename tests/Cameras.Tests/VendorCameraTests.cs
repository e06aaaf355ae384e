using Cameras.Basler;
using Cameras.Hikrobot;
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
        private static BrireToInf Inf(ICameraInfo info, uint bands)
        {
            return new BrireToInf { SensorSN = info.SensorSN, SensorType = info.SensorType, Bands = bands, Coefficients = new[] { 400f, 4f } };
        }

        [Fact]
        public void C7_BaslerCameraJob()
        {
            var info = new BaslerEnumerate().GetCameras().Single();
            Assert.Equal(("24011583", EnumSensorType.CamB, EnumConnectionMethod.USB3), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new BaslerCamera(info, Inf(info, 128)), 1500f, CameraJob.Zone(0, 8, 32), true);
        }

        [Fact]
        public void C8_HikrobotCameraJob()
        {
            var info = new HikrobotEnumerate().GetCameras().Single();
            Assert.Equal(("K74201318", EnumSensorType.CamH, EnumConnectionMethod.GigE), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            CameraJob.Run(new HikrobotCamera(info, Inf(info, 96)), 1500f, CameraJob.Zone(0, 12, 40), true);
        }
    }
}
