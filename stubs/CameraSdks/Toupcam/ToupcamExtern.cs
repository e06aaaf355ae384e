// Stand-in for the Toupcam SDK binding (ToupcamExtern): the members that ToupcamCameraExtern,
// ToupcamEnumerate and ToupcamCamera call, simulating one monochrome USB3 camera with its own
// serial number and EEPROM over the shared simulated sensor. It is not the vendor's binding.
using CameraSdks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cameras.Toupcam
{
    public class ToupcamExtern
    {
        public enum eOPTION
        {
            OPTION_RGB,
            OPTION_BITDEPTH,
            OPTION_BLACKLEVEL,
            OPTION_PIXEL_FORMAT,
            OPTION_TRIGGER,
            OPTION_BANDWIDTH,
            OPTION_BINNING,
            OPTION_FLUSH,
            OPTION_PRECISE_FRAMERATE,
            OPTION_MAX_PRECISE_FRAMERATE,
            OPTION_MIN_PRECISE_FRAMERATE,
            OPTION_UPSIDE_DOWN,
            OPTION_CG,
            OPTION_OVERCLOCK,
            OPTION_OVERCLOCK_MAX,
        }

        public enum ePIXELFORMAT
        {
            PIXELFORMAT_RAW8,
            PIXELFORMAT_RAW10,
            PIXELFORMAT_RAW12,
            PIXELFORMAT_RAW14,
            PIXELFORMAT_RAW16,
            PIXELFORMAT_HDR12HL,
        }

        public enum eIoControType
        {
            IOCONTROLTYPE_SET_TRIGGERSOURCE,
            IOCONTROLTYPE_GET_INPUTACTIVATION,
            IOCONTROLTYPE_SET_INPUTACTIVATION,
            IOCONTROLTYPE_GET_DEBOUNCERTIME,
            IOCONTROLTYPE_SET_DEBOUNCERTIME,
            IOCONTROLTYPE_GET_TRIGGERDELAY,
            IOCONTROLTYPE_SET_TRIGGERDELAY,
        }

        public struct ModelV2
        {
            public string name;
            public ulong flag;
        }

        public struct DeviceV2
        {
            public string id;
            public ModelV2 model;
        }

        private const int SensorWidth = 256, SensorHeight = 96, Sizes = 9;
        private const string DeviceId = "tp-usb-0001";

        // The camera keeps its settings and EEPROM between opens.
        private static readonly Dictionary<eOPTION, int> options = new Dictionary<eOPTION, int>
        {
            { eOPTION.OPTION_PIXEL_FORMAT, (int)ePIXELFORMAT.PIXELFORMAT_RAW12 }, { eOPTION.OPTION_BANDWIDTH, 100 }, { eOPTION.OPTION_BINNING, 1 },
            { eOPTION.OPTION_PRECISE_FRAMERATE, 300 }, { eOPTION.OPTION_MAX_PRECISE_FRAMERATE, 1500 }, { eOPTION.OPTION_MIN_PRECISE_FRAMERATE, 10 },
            { eOPTION.OPTION_OVERCLOCK_MAX, 2 }, { eOPTION.OPTION_BITDEPTH, 1 },
        };
        private static readonly Dictionary<eIoControType, int> ioControls = new Dictionary<eIoControType, int>();
        private static readonly byte[] eeprom = Enumerable.Repeat((byte)0xff, 4096).ToArray();
        private static uint eSize, expoTime = 1000;
        private static ushort expoAGain = 100, speed = 2;
        private static int autoExpo, realTime = 1;
        private static bool hFlip, vFlip, skip;
        private static uint[] roiX = { 0 }, roiY = { 0 }, roiW = { SensorWidth }, roiH = { SensorHeight };
        private static ToupcamExtern opened;

        private readonly object sync = new object();
        private Thread thread;
        private volatile bool streaming;
        private bool paused;
        private byte[] image;
        private int imageWidth, imageHeight;

        public static DeviceV2[] EnumV2()
        {
            return new[] { new DeviceV2 { id = DeviceId, model = new ModelV2 { name = "SIM1280KMA", flag = 64ul | 0x4000000000ul } } };
        }

        /// <summary>
        /// Null when the id is unknown or the camera is already open.
        /// </summary>
        public static ToupcamExtern Open(string id)
        {
            if (id != DeviceId || opened != null)
            {
                return null;
            }
            return opened = new ToupcamExtern();
        }

        public string SerialNumber => "TP2025A0117";

        public string FpgaVersion => "1.3";

        public uint MaxSpeed => 3;

        public void Close()
        {
            Stop();
            if (opened == this)
            {
                opened = null;
            }
        }

        public static string PixelFormatName(ePIXELFORMAT pixelFormat) => pixelFormat.ToString().Substring("PIXELFORMAT_".Length);

        public bool put_Option(eOPTION option, int value)
        {
            switch (option)
            {
                case eOPTION.OPTION_FLUSH:
                    lock (sync)
                    {
                        image = null;
                    }
                    return true;
                case eOPTION.OPTION_PIXEL_FORMAT when !Enum.IsDefined(typeof(ePIXELFORMAT), value):
                case eOPTION.OPTION_BANDWIDTH when value < 1 || value > 100:
                case eOPTION.OPTION_BINNING when !new[] { 1, 2, 4, 8 }.Contains(value & 0xf):
                case eOPTION.OPTION_PRECISE_FRAMERATE when value < options[eOPTION.OPTION_MIN_PRECISE_FRAMERATE] || value > options[eOPTION.OPTION_MAX_PRECISE_FRAMERATE]:
                case eOPTION.OPTION_TRIGGER when value < 0 || value > 3:
                case eOPTION.OPTION_OVERCLOCK when value < 0 || value > options[eOPTION.OPTION_OVERCLOCK_MAX]:
                case eOPTION.OPTION_MAX_PRECISE_FRAMERATE:
                case eOPTION.OPTION_MIN_PRECISE_FRAMERATE:
                case eOPTION.OPTION_OVERCLOCK_MAX:
                    return false;
            }
            options[option] = value;
            return true;
        }

        public bool get_Option(eOPTION option, out int value)
        {
            return options.TryGetValue(option, out value) || option != eOPTION.OPTION_FLUSH;
        }

        public bool get_eSize(out uint index)
        {
            index = eSize;
            return true;
        }

        /// <summary>
        /// Only the index range is checked here, and the index changes neither get_Size nor
        /// get_FinalSize nor the frames made, whereas in the SDK a resolution index selects the
        /// frame size.
        /// </summary>
        public bool put_eSize(uint index)
        {
            if (index >= Sizes)
            {
                return false;
            }
            eSize = index;
            return true;
        }

        /// <summary>
        /// The value is only stored and read nowhere in this stub, so frames are made and handed
        /// over the same way whatever it is, whereas in the SDK the real-time setting changes how
        /// frames are queued and dropped.
        /// </summary>
        public bool put_RealTime(int value)
        {
            realTime = value;
            return true;
        }

        public bool put_Mode(bool value)
        {
            skip = value;
            return true;
        }

        public bool get_Mode(out bool value)
        {
            value = skip;
            return true;
        }

        /// <summary>
        /// Index -1 gives the count of supported formats, other indexes the format.
        /// </summary>
        public bool get_PixelFormatSupport(sbyte index, out int value)
        {
            var count = Enum.GetValues(typeof(ePIXELFORMAT)).Length;
            value = index < 0 ? count : index;
            return index < count;
        }

        public bool IoControl(uint index, eIoControType type, int value)
        {
            ioControls[type] = value;
            return index == 0;
        }

        /// <summary>
        /// A get reads what the matching set wrote.
        /// </summary>
        public bool IoControl(uint index, eIoControType type, int value, out int result)
        {
            ioControls.TryGetValue(type + 1, out result);
            return index == 0;
        }

        public bool get_AutoExpoEnable(out int value)
        {
            value = autoExpo;
            return true;
        }

        /// <summary>
        /// The value is only stored: exposure time and gain stay as last set, whereas the SDK's
        /// automatic exposure adjusts them while streaming.
        /// </summary>
        public bool put_AutoExpoEnable(int value)
        {
            if (value < 0 || value > 2)
            {
                return false;
            }
            autoExpo = value;
            return true;
        }

        /// <summary>
        /// The whole sensor, unbinned.
        /// </summary>
        public bool get_Size(out int width, out int height)
        {
            width = SensorWidth;
            height = SensorHeight;
            return true;
        }

        /// <summary>
        /// The frame: the ROI at the current binning.
        /// </summary>
        public bool get_FinalSize(out int width, out int height)
        {
            width = (int)roiW[0] / Binning;
            height = Rows().Count / Binning;
            return true;
        }

        public bool get_RawFormat(out uint fourCC, out uint bitdepth)
        {
            fourCC = 0x59455247;
            bitdepth = (uint)Bits;
            return true;
        }

        public bool get_Speed(out ushort value)
        {
            value = speed;
            return true;
        }

        public bool put_Speed(ushort value)
        {
            if (value > MaxSpeed)
            {
                return false;
            }
            speed = value;
            return true;
        }

        public bool get_ExpoTime(out uint value)
        {
            value = expoTime;
            return true;
        }

        public bool put_ExpoTime(uint value)
        {
            get_ExpTimeRange(out var min, out var max, out _);
            if (value < min || value > max)
            {
                return false;
            }
            expoTime = value;
            return true;
        }

        public bool get_ExpTimeRange(out uint min, out uint max, out uint def)
        {
            min = 10;
            max = 1000000;
            def = 1000;
            return true;
        }

        /// <summary>
        /// Gain in percent: 100 is unit gain.
        /// </summary>
        public bool get_ExpoAGainRange(out ushort min, out ushort max, out ushort def)
        {
            min = 100;
            max = 1600;
            def = 100;
            return true;
        }

        public bool get_ExpoAGain(out ushort value)
        {
            value = expoAGain;
            return true;
        }

        public bool put_ExpoAGain(ushort value)
        {
            if (value < 100 || value > 1600)
            {
                return false;
            }
            expoAGain = value;
            return true;
        }

        /// <summary>
        /// Up to four regions in sensor pixels; the first gives the columns, all of them the rows.
        /// </summary>
        public bool put_RoiN(uint[] x, uint[] y, uint[] w, uint[] h)
        {
            var count = x.Length;
            if (count == 0 || count > 4 || y.Length != count || w.Length != count || h.Length != count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (w[i] == 0 || h[i] == 0 || x[i] + w[i] > SensorWidth || y[i] + h[i] > SensorHeight)
                {
                    return false;
                }
            }
            lock (sync)
            {
                roiX = x.ToArray();
                roiY = y.ToArray();
                roiW = w.ToArray();
                roiH = h.ToArray();
            }
            return true;
        }

        public bool put_HFlip(bool value)
        {
            hFlip = value;
            return true;
        }

        public bool put_VFlip(bool value)
        {
            vFlip = value;
            return true;
        }

        public bool get_HFlip(out bool value)
        {
            value = hFlip;
            return true;
        }

        public bool get_VFlip(out bool value)
        {
            value = vFlip;
            return true;
        }

        public int write_EEPROM(uint address, byte[] data)
        {
            var count = (int)Math.Min(data.Length, Math.Max(0, eeprom.Length - address));
            Array.Copy(data, 0, eeprom, address, count);
            return count;
        }

        public int read_EEPROM(uint address, byte[] data)
        {
            var count = (int)Math.Min(data.Length, Math.Max(0, eeprom.Length - address));
            Array.Copy(eeprom, address, data, 0, count);
            return count;
        }

        public bool Pause(bool value)
        {
            paused = value;
            return streaming;
        }

        /// <summary>
        /// Streams frames at the frame rate; the callback is called when a frame is ready to pull.
        /// Only the free-running trigger mode (0) makes frames, and none while paused.
        /// </summary>
        public bool StartPullModeWithCallback(Action callback)
        {
            Stop();
            streaming = true;
            thread = new Thread(() =>
            {
                var clock = new FrameClock();
                while (streaming)
                {
                    clock.Wait(FrameRate);
                    // In trigger modes 1 to 3 this stub makes no frames at all, whereas the SDK
                    // makes a frame for each software or external trigger in those modes.
                    if (!streaming || paused || options.GetValueOrDefault(eOPTION.OPTION_TRIGGER) != 0)
                    {
                        continue;
                    }
                    lock (sync)
                    {
                        var all = Rows();
                        var rows = SimulatedSensor.Positions(0, all.Count / Binning, Binning, vFlip).Select(i => all[i]).ToList();
                        var columns = SimulatedSensor.Positions((int)roiX[0], (int)roiW[0] / Binning, Binning, hFlip);
                        var frame = SimulatedSensor.Frame(columns, rows, Binning, Binning, (options[eOPTION.OPTION_BINNING] & 0x80) != 0, expoTime, expoAGain / 100.0, Bits);
                        image = Bits > 8 ? frame : frame.Where((b, i) => i % 2 == 0).ToArray();
                        imageWidth = columns.Count;
                        imageHeight = rows.Count;
                    }
                    callback();
                }
            }) { IsBackground = true };
            thread.Start();
            return true;
        }

        /// <summary>
        /// The frame made last, once; false when there is none.
        /// </summary>
        public bool PullImage(out byte[] data, out int width, out int height)
        {
            lock (sync)
            {
                data = image;
                width = imageWidth;
                height = imageHeight;
                image = null;
                return data != null;
            }
        }

        public bool Stop()
        {
            streaming = false;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            thread = null;
            return true;
        }

        private static int Binning => options[eOPTION.OPTION_BINNING] & 0xf;

        private static int Bits
        {
            get
            {
                switch ((ePIXELFORMAT)options[eOPTION.OPTION_PIXEL_FORMAT])
                {
                    case ePIXELFORMAT.PIXELFORMAT_RAW8:
                        return 8;
                    case ePIXELFORMAT.PIXELFORMAT_RAW10:
                        return 10;
                    case ePIXELFORMAT.PIXELFORMAT_RAW12:
                        return 12;
                    case ePIXELFORMAT.PIXELFORMAT_RAW14:
                        return 14;
                    default:
                        return 16;
                }
            }
        }

        /// <summary>
        /// The frame rate that the settings allow: the precise rate, bounded by the bandwidth
        /// share of the maximum and by the exposure.
        /// </summary>
        private static double FrameRate => Math.Min(options[eOPTION.OPTION_PRECISE_FRAMERATE] / 10.0,
            Math.Min(options[eOPTION.OPTION_MAX_PRECISE_FRAMERATE] / 10.0 * options[eOPTION.OPTION_BANDWIDTH] / 100, 1000000.0 / expoTime));

        /// <summary>
        /// The sensor rows of all regions, in order.
        /// </summary>
        private static List<int> Rows()
        {
            return roiY.SelectMany((y, i) => Enumerable.Range((int)y, (int)roiH[i])).Distinct().OrderBy(r => r).ToList();
        }
    }
}
