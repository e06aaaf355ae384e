// Stand-in for the Hikrobot camera SDK: device listing by transport layer and one simulated GigE
// camera with its own serial number, whose settings are the named features of the shared
// SimulatedCamera. It is not the vendor's SDK.
using CameraSdks;
using System.Linq;

namespace Cameras.Hikrobot.Expands
{
    public enum HikrobotLayer
    {
        GigE = 1,
        Usb3 = 4,
    }

    public class HikrobotDevice : SimulatedCamera
    {
        internal HikrobotDevice() : base("K74201318", "HK-LS256G", 256, 96)
        {
        }

        public HikrobotLayer Layer => HikrobotLayer.GigE;
    }

    public static class HikrobotSdk
    {
        private static readonly HikrobotDevice device = new HikrobotDevice();

        /// <summary>
        /// The cameras on the given transport layers (a mask of HikrobotLayer).
        /// </summary>
        public static HikrobotDevice[] EnumDevices(int layers) => new[] { device }.Where(d => (layers & (int)d.Layer) != 0).ToArray();

        /// <summary>
        /// The camera with the serial number, opened; null when there is none or it is open.
        /// </summary>
        public static HikrobotDevice Open(string serialNumber) => serialNumber == device.SerialNumber && device.Open() ? device : null;
    }
}
