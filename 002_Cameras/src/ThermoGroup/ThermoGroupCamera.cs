/*
 * Adapts the ThermoGroup SDK device object to FeatureCamera. The serial from the enumerated info
 * is kept at construction and used by Open to find the device. All other overrides call straight
 * through to the device object, passing out values back unchanged.
 */
using Cameras.ThermoGroup.Expands;

namespace Cameras.ThermoGroup
{
    /// <summary>
    /// Camera driver for the ThermoGroup device over the SDK's named features.
    /// </summary>
    public class ThermoGroupCamera : FeatureCamera
    {
        readonly string serialNumber;
        /// <summary>
        /// Null until Open succeeds. Every override but Close uses it without a null check, so
        /// those overrides require a successful Open first.
        /// </summary>
        ThermoGroupDevice device;

        public ThermoGroupCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            serialNumber = senser.SensorSN;
        }

        /// <summary>
        /// Yields false when the SDK returns no device for the serial, and the field then stays
        /// null.
        /// </summary>
        protected override bool Open() => (device = ThermoGroupSdk.Open(serialNumber)) != null;

        /// <summary>
        /// Safe to call before or after a failed Open, because of the null-conditional call.
        /// </summary>
        protected override void Close() => device?.Close();

        protected override bool Start() => device.Start();

        protected override bool Stop() => device.Stop();

        protected override bool Execute(string command) => device.Execute(command);

        protected override byte[] GetFrame(int timeout, out int width, out int height) => device.Frame(timeout, out width, out height);

        protected override bool GetFloat(string name, out float value, out float min, out float max) => device.GetFloat(name, out value, out min, out max);

        protected override bool SetFloat(string name, float value) => device.SetFloat(name, value);

        protected override bool GetInteger(string name, out int value, out int min, out int max, out int inc) => device.GetInteger(name, out value, out min, out max, out inc);

        protected override bool SetInteger(string name, int value) => device.SetInteger(name, value);

        protected override bool GetEnum(string name, out string value, out string[] entries) => device.GetEnum(name, out value, out entries);

        protected override bool SetEnum(string name, string value) => device.SetEnum(name, value);
    }
}
