// Stand-in for the MindVision camera SDK: device listing and one simulated camera with its own
// serial number on a USB3 port, whose settings are the named features of the shared
// SimulatedCamera. It is not the vendor's SDK.
using CameraSdks;

namespace Cameras.MindVision.Expands
{
    public class MindVisionDevice : SimulatedCamera
    {
        internal MindVisionDevice() : base("MV0423105", "MV-LS320", 320, 64)
        {
        }

        public string PortType => "USB3.0";
    }

    public static class MindVisionSdk
    {
        private static readonly MindVisionDevice device = new MindVisionDevice();

        public static MindVisionDevice[] EnumerateDevices() => new[] { device };

        /// <summary>
        /// The camera with the serial number, opened; null when there is none or it is open.
        /// </summary>
        public static MindVisionDevice Open(string serialNumber) => serialNumber == device.SerialNumber && device.Open() ? device : null;
    }
}
