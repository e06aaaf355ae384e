/*
 * Checks how CameraEnumerate.GetCameras turns a list of BrireToInf records into camera objects.
 * Each record, built by Inf, names a sensor type and a serial. A camera comes back only where that
 * serial is found among cameras of that type, or among all types when the type is None. The tests
 * check the class and order of the cameras returned, the info each carries, and what happens with
 * unknown serials, duplicate records and a null argument.
 */
using Cameras.Basler;
using Cameras.Enumerates;
using Cameras.Hamamatsu;
using Cameras.Hikrobot;
using Cameras.MindVision;
using Cameras.Ruichuang;
using Cameras.ThermoGroup;
using Cameras.Toupcam;
using Cameras.ToupcamCameraLink;
using Cameras.Zenlano;
using Cameras.ZenlanoCameraLink;
using System;
using System.Linq;
using Xunit;

namespace Cameras.Tests
{
    public class CameraEnumerateTests
    {
        /// <summary>
        /// Only the type, serial and display model are set; every other field keeps its default.
        /// </summary>
        private static BrireToInf Inf(EnumSensorType type, string sn, string model = null)
        {
            return new BrireToInf { SensorType = type, SensorSN = sn, DisplayModel = model };
        }

        [Fact]
        public void EveryKindOfCameraMatchedToItsFile()
        {
            var infs = new[]
            {
                Inf(EnumSensorType.CamTH, "5A3C19"), Inf(EnumSensorType.CamTG, "TG2203A51"), Inf(EnumSensorType.CamB, "24011583"), Inf(EnumSensorType.CamH, "K74201318"),
                Inf(EnumSensorType.CamT, "2025A0117"), Inf(EnumSensorType.CamTCL, "TCL1900422"), Inf(EnumSensorType.CamHam, "000917"), Inf(EnumSensorType.CamMV, "MV0423105"),
                Inf(EnumSensorType.CamTHCL, "7C21E4"), Inf(EnumSensorType.CamR, "RC20A1077"),
            };
            var cameras = CameraEnumerate.GetCameras(infs);
            // Assert.Equal compares element by element, so the ten classes must come back in
            // exactly this order, which differs from the order of infs; the order comes from
            // GetCameras, not from its input.
            Assert.Equal(new[]
            {
                typeof(BaslerCamera), typeof(HikrobotCamera), typeof(ToupcamCamera), typeof(ToupcamCameraLinkCamera), typeof(HamamatsuCamera),
                typeof(MindVisionCamera), typeof(ZenlanoCamera), typeof(ZenlanoCameraLinkCamera), typeof(RuichuangCamera), typeof(ThermoGroupCamera),
            }, cameras.Select(c => c.GetType()));
            // Each result is matched to its record by serial, because the orders differ, and must
            // keep that record's sensor type.
            Assert.All(cameras, c => Assert.Equal(infs.Single(i => i.SensorSN == c.Info.SensorSN).SensorType, c.Info.SensorType));

            // A serial number that no file names gives no camera.
            Assert.Equal(new[] { typeof(BaslerCamera) }, CameraEnumerate.GetCameras(Inf(EnumSensorType.CamB, "24011583"), Inf(EnumSensorType.CamB, "00000000")).Select(c => c.GetType()));
            // This serial exists under CamB but not under CamH, so a serial is looked up only
            // among cameras of the record's own type.
            Assert.Empty(CameraEnumerate.GetCameras(Inf(EnumSensorType.CamH, "24011583")));
        }

        [Fact]
        public void NoneSearchesEveryKindAndTheFirstFileOfASerialIsUsed()
        {
            Assert.Equal(new[] { typeof(RuichuangCamera) }, CameraEnumerate.GetCameras(Inf(EnumSensorType.None, "RC20A1077")).Select(c => c.GetType()));
            // Two records with one serial must give one camera (Single throws otherwise), and its
            // display model shows that the first record was used.
            var camera = CameraEnumerate.GetCameras(Inf(EnumSensorType.CamMV, "MV0423105", "first"), Inf(EnumSensorType.CamMV, "MV0423105", "second")).Single();
            Assert.Equal("first", camera.Info.DisplayModel);
            Assert.Throws<ArgumentNullException>(() => CameraEnumerate.GetCameras(null));
        }
    }
}
