/*
 * Runs the network camera path end to end. Enumeration must list one camera with the expected
 * serial, model, type and connection, and with the host address of the first Ethernet adapter that
 * has one. The camera's own address must differ from the host's but lie in the same subnet.
 * CameraJob.Run then drives it with software triggering. A second test shows that when
 * DllModule.AdapterAddress names an address no adapter has, nothing is listed.
 */
using Cameras.Ruichuang;
using Cameras.Ruichuang.Entitys;
using Cameras.Tools;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Xunit;

namespace Cameras.Tests
{
    public class RuichuangCameraTests
    {
        [Fact]
        public void RuichuangCameraWorks()
        {
            // Of the two cameras on the adapter only the NS-615A-GE is listed.
            var info = (RuichuangCameraInfo)new RuichuangEnumerate().GetCameras().Single();
            Assert.Equal(("RC20A1077", "NS-615A-GE", EnumSensorType.CamR, EnumConnectionMethod.GigE), (info.SensorSN, info.ModelName, info.SensorType, info.ConnectionMethod));
            var adapter = new IPHandler().GetSysIPInfo(NetworkInterfaceType.Ethernet).First(a => a.IPAddress.Count > 0);
            // The address bytes are folded in big-endian order, so the first byte ends up in the
            // top eight bits, matching how SysIp holds it.
            var packed = IPAddress.Parse(adapter.IPAddress[0]).GetAddressBytes().Aggregate(0u, (sum, b) => sum << 8 | b);
            Assert.Equal(packed, info.GigE.SysIp);
            Assert.Equal(info.GigE.SysIp & info.GigE.SysMask, info.GigE.Ip & info.GigE.Mask);
            Assert.NotEqual(info.GigE.SysIp, info.GigE.Ip);

            var inf = new BrireToInf { SensorSN = info.SensorSN, SensorType = EnumSensorType.CamR, Bands = 100, Coefficients = new[] { 400f, 5f } };
            var frames = CameraJob.Run(new RuichuangCamera(info, inf), 2000f, CameraJob.Zone(0, 20, 40), true);
            Assert.InRange(CameraJob.Mean(frames[0]), 1, 4095);
        }

        [Fact]
        public void ADeviceWhoseAdapterIsNotFoundIsSkipped()
        {
            DllModule.AdapterAddress = "203.0.113.9";
            try
            {
                Assert.Empty(new RuichuangEnumerate().GetCameras());
            }
            finally
            {
                // The static setting is cleared in finally so it cannot carry into other tests.
                DllModule.AdapterAddress = null;
            }
        }
    }
}
