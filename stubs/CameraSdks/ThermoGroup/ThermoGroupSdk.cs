// Stand-in for the ThermoGroup camera SDK: device listing and one simulated GigE camera with its
// own serial number, whose settings are the named features of the shared SimulatedCamera. It is
// not the vendor's SDK.
using CameraSdks;

namespace Cameras.ThermoGroup.Expands
{
    public class ThermoGroupDevice : SimulatedCamera
    {
        internal ThermoGroupDevice() : base("TG2203A51", "TG-LS160", 160, 80)
        {
        }

        public string Interface => "GigE";
    }

    public static class ThermoGroupSdk
    {
        private static readonly ThermoGroupDevice device = new ThermoGroupDevice();

        public static ThermoGroupDevice[] EnumerateDevices() => new[] { device };

        /// <summary>
        /// The camera with the serial number, opened; null when there is none or it is open.
        /// </summary>
        public static ThermoGroupDevice Open(string serialNumber) => serialNumber == device.SerialNumber && device.Open() ? device : null;
    }
}
