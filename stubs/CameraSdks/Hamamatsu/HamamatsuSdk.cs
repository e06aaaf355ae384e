// Stand-in for the Hamamatsu camera SDK: device listing by bus and one simulated USB3 camera with
// its own serial number, whose settings are the named features of the shared SimulatedCamera. It
// is not the vendor's SDK.
using CameraSdks;

namespace Cameras.Hamamatsu.Expands
{
    public class HamamatsuDevice : SimulatedCamera
    {
        internal HamamatsuDevice() : base("S/N: 000917", "HM-C256", 256, 120)
        {
        }

        public string Bus => "USB3.0";
    }

    public static class HamamatsuSdk
    {
        private static readonly HamamatsuDevice device = new HamamatsuDevice();

        public static int DeviceCount => 1;

        public static HamamatsuDevice Device(int index) => index == 0 ? device : null;

        /// <summary>
        /// The camera at the index, opened; null when there is none or it is open.
        /// </summary>
        public static HamamatsuDevice Open(int index) => index == 0 && device.Open() ? device : null;
    }
}
