// Stand-in for the Toupcam CameraLink camera's control SDK: device listing and one simulated
// camera with its own serial number, whose settings are the named features of the shared
// SimulatedCamera; its pixels go out on the CameraLink cable to the frame grabber stand-in
// (../CameraLink), on the grabber's base port. It is not the vendor's SDK.
using CameraSdks;

namespace Cameras.ToupcamCameraLink.Expands
{
    public class ToupcamCameraLinkDevice : SimulatedCamera
    {
        internal ToupcamCameraLinkDevice() : base("TCL1900422", "TCL-LS512", 512, 128)
        {
        }
    }

    public static class ToupcamCameraLinkSdk
    {
        private static readonly ToupcamCameraLinkDevice device = new ToupcamCameraLinkDevice();

        /// <summary>
        /// What the camera sends on its cable.
        /// </summary>
        internal static readonly ILinkedCamera Cable = new LinkedCamera(device.TakeFrame, () => device.FrameRate, device.Render);

        public static ToupcamCameraLinkDevice[] EnumerateDevices() => new[] { device };

        /// <summary>
        /// The camera with the serial number, opened; null when there is none or it is open.
        /// </summary>
        public static ToupcamCameraLinkDevice Open(string serialNumber) => serialNumber == device.SerialNumber && device.Open() ? device : null;
    }
}
