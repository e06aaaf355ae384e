/*
 * Drives the Ruichuang device through DllModule's INS_ functions. Open fills the native handle in
 * the device field, and every later call passes that handle back. Each operation counts as
 * successful only when its call returns INS_OK.
 */
using System;

namespace Cameras.Ruichuang
{
    /// <summary>
    /// Camera driver for the Ruichuang GigE device over the SDK's named features.
    /// </summary>
    public class RuichuangCamera : FeatureCamera
    {
        readonly string serialNumber;
        /// <summary>
        /// Native handle. It keeps its default until INS_OpenDeviceBySerialNumber fills it, and
        /// Close hands it to INS_CloseDevice as it stands.
        /// </summary>
        IntPtr device;

        public RuichuangCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            serialNumber = senser.SensorSN;
        }

        protected override bool Open() => DllModule.INS_OpenDeviceBySerialNumber(serialNumber, out device) == DllModule.INS_OK;

        protected override void Close() => DllModule.INS_CloseDevice(device);

        protected override bool Start() => DllModule.INS_StartGrabbing(device) == DllModule.INS_OK;

        protected override bool Stop() => DllModule.INS_StopGrabbing(device) == DllModule.INS_OK;

        protected override bool Execute(string command) => DllModule.INS_ExecuteCommand(device, command) == DllModule.INS_OK;

        protected override byte[] GetFrame(int timeout, out int width, out int height)
        {
            var frame = new INS_FrameOut();
            // Width and height are copied from the frame struct even when the call fails, but the
            // data is then replaced by null. Callers should therefore test the returned array, not
            // the sizes.
            var ret = DllModule.INS_GetOneFrameTimeout(device, ref frame, timeout);
            width = frame.Width;
            height = frame.Height;
            return ret == DllModule.INS_OK ? frame.Data : null;
        }

        protected override bool GetFloat(string name, out float value, out float min, out float max)
        {
            var result = new INS_FloatValue();
            // The out values are taken from the result struct whether or not the call succeeded.
            // Only the returned flag says whether they are valid.
            var ret = DllModule.INS_GetFloatValue(device, name, ref result);
            (value, min, max) = (result.CurValue, result.Min, result.Max);
            return ret == DllModule.INS_OK;
        }

        protected override bool SetFloat(string name, float value) => DllModule.INS_SetFloatValue(device, name, value) == DllModule.INS_OK;

        protected override bool GetInteger(string name, out int value, out int min, out int max, out int inc)
        {
            var result = new INS_IntValue();
            // As in GetFloat, value, min, max and inc are assigned regardless of the result, and
            // the flag tells whether to trust them.
            var ret = DllModule.INS_GetIntValue(device, name, ref result);
            (value, min, max, inc) = (result.CurValue, result.Min, result.Max, result.Inc);
            return ret == DllModule.INS_OK;
        }

        protected override bool SetInteger(string name, int value) => DllModule.INS_SetIntValue(device, name, value) == DllModule.INS_OK;

        protected override bool GetEnum(string name, out string value, out string[] entries)
        {
            var result = new INS_EnumValue();
            // The current value and the entries are copied even on failure, so check the returned
            // flag before using them.
            var ret = DllModule.INS_GetEnumValue(device, name, ref result);
            (value, entries) = (result.CurValue, result.Entries);
            return ret == DllModule.INS_OK;
        }

        protected override bool SetEnum(string name, string value) => DllModule.INS_SetEnumValue(device, name, value) == DllModule.INS_OK;
    }
}
