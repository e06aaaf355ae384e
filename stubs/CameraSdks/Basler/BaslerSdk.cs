// Stand-in for the Basler camera SDK: device listing and one simulated USB3 camera with its own
// serial number, whose settings are the named features of the shared SimulatedCamera. It is not
// the vendor's SDK.
using CameraSdks;

namespace Cameras.Basler.Expands
{
    public class BaslerDevice : SimulatedCamera
    {
        internal BaslerDevice() : base("24011583", "BL-320UM", 320, 128)
        {
        }

        /// <summary>
        /// The transport the camera is on.
        /// </summary>
        public string DeviceClass => "BaslerUsb";
    }

    public static class BaslerSdk
    {
        private static readonly BaslerDevice device = new BaslerDevice();

        public static BaslerDevice[] EnumerateDevices() => new[] { device };

        /// <summary>
        /// The camera with the serial number, opened; null when there is none or it is open.
        /// </summary>
        public static BaslerDevice Open(string serialNumber) => serialNumber == device.SerialNumber && device.Open() ? device : null;
    }
}
