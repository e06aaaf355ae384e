// Stand-in part shared by the camera SDK stand-ins whose SDKs set a camera through named features
// (Ruichuang, Basler, Hikrobot, Hamamatsu, MindVision, ThermoGroup, Toupcam CameraLink): one
// simulated camera, its features and its frames from the simulated sensor. It is not any vendor's
// code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CameraSdks
{
    /// <summary>
    /// Features: ExposureTime (µs), Gain (dB) and AcquisitionFrameRate are floats; ExposureAuto,
    /// PixelFormat, BinningHorizontal, BinningVertical, TriggerMode and TriggerActivation are
    /// enumerations; Width, Height, OffsetY, ReverseX and ReverseY are integers, sizes in binned
    /// pixels. TriggerMode On makes a frame for each TriggerSoftware command.
    /// </summary>
    public class SimulatedCamera
    {
        private static readonly Dictionary<string, string[]> choices = new Dictionary<string, string[]>
        {
            { "ExposureAuto", new[] { "Off", "Once", "Continuous" } },
            { "PixelFormat", new[] { "Mono8", "Mono12", "Mono16" } },
            { "BinningHorizontal", new[] { "1", "2", "4" } },
            { "BinningVertical", new[] { "1", "2", "4" } },
            { "TriggerMode", new[] { "Off", "On" } },
            { "TriggerActivation", new[] { "RisingEdge", "FallingEdge", "LevelHigh", "LevelLow" } },
        };

        private readonly object sync = new object();
        private readonly FrameClock clock = new FrameClock();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float> { { "ExposureTime", 1000f }, { "Gain", 0f }, { "AcquisitionFrameRate", 30f } };
        private readonly Dictionary<string, string> enums = choices.ToDictionary(c => c.Key, c => c.Value[0]);
        private readonly Dictionary<string, int> integers = new Dictionary<string, int> { { "ReverseX", 0 }, { "ReverseY", 0 }, { "OffsetY", 0 } };
        private bool grabbing;
        private int triggers;

        public SimulatedCamera(string serialNumber, string model, int sensorWidth, int sensorHeight)
        {
            SerialNumber = serialNumber;
            Model = model;
            SensorWidth = sensorWidth;
            SensorHeight = sensorHeight;
            enums["PixelFormat"] = "Mono12";
            integers["Width"] = sensorWidth;
            integers["Height"] = sensorHeight;
        }

        public string SerialNumber { get; }

        public string Model { get; }

        public int SensorWidth { get; }

        public int SensorHeight { get; }

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            if (IsOpen)
            {
                return false;
            }
            return IsOpen = true;
        }

        public void Close()
        {
            IsOpen = grabbing = false;
        }

        public bool GetFloat(string name, out float value, out float min, out float max)
        {
            value = floats.GetValueOrDefault(name);
            min = name == "ExposureTime" ? 10 : name == "Gain" ? 0 : 1;
            // Fewer rows read out allow a higher frame rate; a frame is no shorter than its exposure.
            max = name == "ExposureTime" ? 1000000 : name == "Gain" ? 24 : (float)Math.Min(100.0 * SensorHeight / integers["Height"], 1000000.0 / floats["ExposureTime"]);
            return IsOpen && floats.ContainsKey(name);
        }

        public bool SetFloat(string name, float value)
        {
            if (!GetFloat(name, out _, out var min, out var max) || value < min || value > max)
            {
                return false;
            }
            floats[name] = value;
            LimitFrameRate();
            return true;
        }

        public bool GetInteger(string name, out int value, out int min, out int max, out int inc)
        {
            value = integers.GetValueOrDefault(name);
            var height = SensorHeight / Binning("BinningVertical");
            switch (name)
            {
                case "Width":
                    (min, max, inc) = (8, SensorWidth / Binning("BinningHorizontal"), 8);
                    break;
                case "Height":
                    (min, max, inc) = (4, height, 4);
                    break;
                case "OffsetY":
                    (min, max, inc) = (0, height - integers["Height"], 4);
                    break;
                default:
                    (min, max, inc) = (0, 1, 1);
                    break;
            }
            return IsOpen && integers.ContainsKey(name);
        }

        /// <summary>
        /// Values go in steps but for the maximum; sizes and offsets cannot change while grabbing;
        /// Height must leave room for OffsetY.
        /// </summary>
        public bool SetInteger(string name, int value)
        {
            if (!GetInteger(name, out _, out var min, out var max, out var inc) || value < min || value > max || (value % inc != 0 && value != max)
                || (grabbing && name != "ReverseX" && name != "ReverseY")
                || (name == "Height" && value + integers["OffsetY"] > SensorHeight / Binning("BinningVertical")))
            {
                return false;
            }
            integers[name] = value;
            LimitFrameRate();
            return true;
        }

        public bool GetEnum(string name, out string value, out string[] entries)
        {
            value = enums.GetValueOrDefault(name);
            entries = choices.GetValueOrDefault(name);
            return IsOpen && value != null;
        }

        /// <summary>
        /// A binning change sets the image back to the full sensor at that binning.
        /// </summary>
        public bool SetEnum(string name, string value)
        {
            if (!GetEnum(name, out _, out var entries) || !entries.Contains(value) || (grabbing && name.StartsWith("Binning")))
            {
                return false;
            }
            enums[name] = value;
            if (name.StartsWith("Binning"))
            {
                integers["OffsetY"] = 0;
                integers["Width"] = SensorWidth / Binning("BinningHorizontal");
                integers["Height"] = SensorHeight / Binning("BinningVertical");
                LimitFrameRate();
            }
            return true;
        }

        public bool Start()
        {
            if (!IsOpen)
            {
                return false;
            }
            lock (sync)
            {
                triggers = 0;
            }
            clock.Restart();
            return grabbing = true;
        }

        public bool Stop()
        {
            grabbing = false;
            return IsOpen;
        }

        public bool Execute(string command)
        {
            if (!IsOpen || command != "TriggerSoftware" || enums["TriggerMode"] != "On")
            {
                return false;
            }
            lock (sync)
            {
                triggers++;
                Monitor.PulseAll(sync);
            }
            return true;
        }

        /// <summary>
        /// The next frame: when due at the frame rate, or on a software trigger in trigger mode;
        /// null when none comes within the timeout or the camera is not grabbing.
        /// </summary>
        public byte[] Frame(int timeout, out int width, out int height)
        {
            width = integers["Width"];
            height = integers["Height"];
            if (!grabbing)
            {
                return null;
            }
            if (enums["TriggerMode"] == "On")
            {
                lock (sync)
                {
                    if (triggers == 0 && !Monitor.Wait(sync, timeout) || triggers == 0)
                    {
                        return null;
                    }
                    triggers--;
                }
            }
            else
            {
                clock.Wait(floats["AcquisitionFrameRate"]);
            }
            return Render();
        }

        /// <summary>
        /// For a frame grabber that paces itself: whether the camera sends a frame now (free
        /// running, or a software trigger pending, which this takes).
        /// </summary>
        public bool TakeFrame()
        {
            lock (sync)
            {
                if (!grabbing || (enums["TriggerMode"] == "On" && triggers == 0))
                {
                    return false;
                }
                triggers = Math.Max(0, triggers - 1);
                return true;
            }
        }

        public double FrameRate => floats["AcquisitionFrameRate"];

        /// <summary>
        /// The image as the settings make it now: Mono8 has one byte a pixel, the other formats two.
        /// </summary>
        public byte[] Render()
        {
            int bh = Binning("BinningHorizontal"), bv = Binning("BinningVertical");
            var bits = enums["PixelFormat"] == "Mono8" ? 8 : enums["PixelFormat"] == "Mono12" ? 12 : 16;
            var frame = SimulatedSensor.Frame(SimulatedSensor.Positions(0, integers["Width"], bh, integers["ReverseX"] == 1), SimulatedSensor.Positions(integers["OffsetY"] * bv, integers["Height"], bv, integers["ReverseY"] == 1),
                bh, bv, false, floats["ExposureTime"], Math.Pow(10, floats["Gain"] / 20), bits);
            return bits == 8 ? frame.Where((b, i) => i % 2 == 0).ToArray() : frame;
        }

        /// <summary>
        /// The frame rate comes down to what the exposure and the rows read out now allow.
        /// </summary>
        private void LimitFrameRate()
        {
            GetFloat("AcquisitionFrameRate", out var rate, out _, out var max);
            floats["AcquisitionFrameRate"] = Math.Min(rate, max);
        }

        private int Binning(string name)
        {
            return int.Parse(enums[name]);
        }
    }
}
