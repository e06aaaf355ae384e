// Stand-in for the Zenlano USB camera SDK binding: the calls that
// 002_Cameras/src/Zenlano/Expands/ZenlanoCameraCmdExtern.cs makes, simulating one camera on USB3
// with the shared simulated sensor. It is not the vendor's SDK.
using CameraSdks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cameras.Zenlano.Expands
{
    public enum ZenlanoCam_BinningMode
    {
        binningSum,
        binningAvg,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ZenlanoCam_Device
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string driverName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string driverType;
    }

    /// <summary>
    /// ROI calls work in sensor pixels; the maximum width and height are reported at the current
    /// binning, and frames are the ROI binned.
    /// </summary>
    public static class ZenlanoCamSdk
    {
        private const int SensorWidth = 320, SensorHeight = 128, RoiSlots = 4, Bits = 12;
        private const uint SerialNumber = 0x5A3C19;

        private static readonly object sync = new object();
        private static readonly FrameClock clock = new FrameClock();
        private static bool driver, open, started, freeRun = true, binningAvg, agc, hFlip, vFlip;
        private static float exposure = 1000f, fps = 30f;
        private static uint gain, polarity = 1, hBin = 1, vBin = 1, left, width = SensorWidth;
        private static readonly bool[] slotEnable = { true, false, false, false };
        private static readonly uint[] slotTop = new uint[RoiSlots], slotHeight = { SensorHeight, SensorHeight, SensorHeight, SensorHeight };
        private static IntPtr frame;
        private static int frameBytes;

        public static bool ZenlanoCam_SetCommandExeCheck(bool check) => true;

        public static bool ZenlanoCam_DriverInit() => driver = true;

        public static bool ZenlanoCam_DriverUninit()
        {
            driver = open = started = false;
            return true;
        }

        public static int ZenlanoCam_EnumDrivers(IntPtr devices)
        {
            if (!driver)
            {
                return 0;
            }
            // Once the driver is initialised, this always writes exactly one USB3 entry, whether
            // or not any camera is attached. A real driver lists only the cameras that are
            // actually connected.
            Marshal.StructureToPtr(new ZenlanoCam_Device { driverName = "ZenlanoCam 0", driverType = "USB3" }, devices, false);
            return 1;
        }

        public static ZenlanoCam_Device[] Ptr2Device(IntPtr devices, uint count)
        {
            var size = Marshal.SizeOf<ZenlanoCam_Device>();
            return Enumerable.Range(0, (int)count).Select(i => Marshal.PtrToStructure<ZenlanoCam_Device>(devices + i * size)).ToArray();
        }

        public static int ZenlanoCam_OpenDriver(int index)
        {
            if (!driver || index != 0)
            {
                throw new InvalidOperationException("no device " + index);
            }
            open = true;
            return 0;
        }

        public static int ZenlanoCam_CloseDriver()
        {
            var was = open;
            open = started = false;
            return was ? 0 : -1;
        }

        public static int ZenlanoCam_DriverStart()
        {
            if (!open)
            {
                return -1;
            }
            started = true;
            clock.Restart();
            return 0;
        }

        public static int ZenlanoCam_DriverStop()
        {
            started = false;
            return 0;
        }

        /// <summary>
        /// Always 3, because the simulated camera is not on any real port. A real camera reports
        /// the USB connection it is actually on.
        /// </summary>
        public static int ZenlanoCam_ReturnUSBType() => 3;

        /// <summary>
        /// The next frame, when it is due at the frame rate; none while stopped or waiting for a
        /// trigger.
        /// </summary>
        public static IntPtr ZenlanoCam_GetFrameData()
        {
            // While free running is off this returns no frame and only sleeps 10 ms. Nothing in
            // this stub can deliver a trigger, so in triggered mode no frame ever arrives, unlike
            // a real triggered camera, which sends a frame for each trigger it receives.
            if (!started || !freeRun)
            {
                System.Threading.Thread.Sleep(10);
                return IntPtr.Zero;
            }
            clock.Wait(fps);
            lock (sync)
            {
                var rows = Rows().Where((r, i) => i % vBin == 0).ToList();
                if (vFlip)
                {
                    rows.Reverse();
                }
                var columns = SimulatedSensor.Positions((int)left, (int)(width / hBin), (int)hBin, hFlip);
                var values = SimulatedSensor.Frame(columns, rows, (int)hBin, (int)vBin, binningAvg, exposure, 1 + gain / 100.0, Bits);
                if (frameBytes < values.Length)
                {
                    Marshal.FreeHGlobal(frame);
                    frameBytes = values.Length;
                    frame = Marshal.AllocHGlobal(frameBytes);
                }
                Marshal.Copy(values, 0, frame, values.Length);
                return frame;
            }
        }

        public static int ZenlanoCam_ReturnMaxWidth() => SensorWidth / (int)hBin;

        public static int ZenlanoCam_ReturnMaxHeight() => SensorHeight / (int)vBin;

        public static bool ZenlanoCam_ReturnFpsInf(ref float value)
        {
            value = fps;
            return open;
        }

        public static bool ZenlanoCam_SendFps(float value)
        {
            float max = 0;
            ZenlanoCam_ReturnMaxFpsInf(ref max);
            if (!open || value < 1 || value > Math.Min(max, 1000000f / exposure))
            {
                return false;
            }
            fps = value;
            return true;
        }

        public static bool ZenlanoCam_ReturnMinFpsInf(ref float value)
        {
            value = 1;
            return open;
        }

        /// <summary>
        /// Fewer rows read out allow a higher frame rate.
        /// </summary>
        public static bool ZenlanoCam_ReturnMaxFpsInf(ref float value)
        {
            uint x = 0, y = 0, w = 0, h = 0;
            ZenlanoCam_ReturnRoiInf(ref x, ref y, ref w, ref h);
            value = 200f * SensorHeight / Math.Max(1, h / vBin);
            return open;
        }

        public static bool ZenlanoCam_ReturnExposureInf(ref float value)
        {
            value = exposure;
            return open;
        }

        public static bool ZenlanoCam_SendExposure(float value)
        {
            if (!open || value < 10 || value > 1000000f / fps)
            {
                return false;
            }
            exposure = value;
            return true;
        }

        public static bool ZenlanoCam_ReturnMinExposureInf(ref float value)
        {
            value = 10;
            return open;
        }

        public static bool ZenlanoCam_ReturnCamSN(ref uint sn)
        {
            sn = SerialNumber;
            return open;
        }

        public static int ZenlanoCam_ReturnBitList() => Bits;

        public static bool ZenlanoCam_ReturnGainInf(ref uint value)
        {
            value = gain;
            return open;
        }

        public static bool ZenlanoCam_SendGain(uint value)
        {
            if (!open || value > 255)
            {
                return false;
            }
            gain = value;
            return true;
        }

        public static bool ZenlanoCam_ReturnMaxGainInf(ref uint value)
        {
            value = 255;
            return open;
        }

        public static bool ZenlanoCam_ReturnMinGainInf(ref uint value)
        {
            value = 0;
            return open;
        }

        /// <summary>
        /// Left, first row, width and the rows of all enabled slots, in sensor pixels.
        /// </summary>
        public static bool ZenlanoCam_ReturnRoiInf(ref uint x, ref uint y, ref uint w, ref uint h)
        {
            lock (sync)
            {
                var rows = Rows();
                x = left;
                y = (uint)rows.DefaultIfEmpty(0).Min();
                w = width;
                h = (uint)rows.Count;
            }
            return open;
        }

        /// <summary>
        /// The sensor rows of all enabled slots, in order.
        /// </summary>
        private static List<int> Rows()
        {
            return Enumerable.Range(0, RoiSlots).Where(i => slotEnable[i]).SelectMany(i => Enumerable.Range((int)slotTop[i], (int)slotHeight[i])).Distinct().OrderBy(r => r).ToList();
        }

        public static bool ZenlanoCam_SendRoi(uint x, uint y, uint w, uint h)
        {
            return ZenlanoCam_SendHRoi(x, w) && ZenlanoCam_SendVRoi(0, true, y, h);
        }

        public static bool ZenlanoCam_SendHRoi(uint x, uint w)
        {
            if (!open || started || w == 0 || x + w > SensorWidth || w % hBin != 0)
            {
                return false;
            }
            left = x;
            width = w;
            return true;
        }

        public static bool ZenlanoCam_SendVRoi(uint index, bool enable, uint top, uint height)
        {
            if (!open || started || index >= RoiSlots || height == 0 || top + height > SensorHeight)
            {
                return false;
            }
            lock (sync)
            {
                slotEnable[index] = enable;
                slotTop[index] = top;
                slotHeight[index] = height;
            }
            return true;
        }

        public static int ZenlanoCam_ReturnRioList() => RoiSlots;

        public static bool ZenlanoCam_ReturnFidRoiInf(uint index, ref bool enable, ref uint top, ref uint height)
        {
            if (index >= RoiSlots)
            {
                return false;
            }
            enable = slotEnable[index];
            top = slotTop[index];
            height = slotHeight[index];
            return open;
        }

        /// <summary>
        /// 3 when more than one ROI slot is enabled, else 1.
        /// </summary>
        public static bool ZenlanoCam_ReturnFidRoiInf(ref uint mode)
        {
            mode = slotEnable.Count(e => e) > 1 ? 3u : 1u;
            return open;
        }

        /// <summary>
        /// True while free running, that is while the trigger is off.
        /// </summary>
        public static bool ZenlanoCam_ReturnTriggerInf(ref bool value)
        {
            value = freeRun;
            return open;
        }

        public static bool ZenlanoCam_SendTrigger(bool value)
        {
            freeRun = value;
            return open;
        }

        public static int ZenlanoCam_ReturnTriggerPolarityList() => 0x1111;

        public static uint ZenlanoCam_ReturnTriggerPolarity() => polarity;

        public static bool ZenlanoCam_SendTriggerPolarity(uint value)
        {
            if (!open || value < 1 || value > 4)
            {
                return false;
            }
            polarity = value;
            return true;
        }

        public static int ZenlanoCam_ReturnBinningList() => 0x11111111;

        public static bool ZenlanoCam_ReturnBinningVSizeInf(ref uint value)
        {
            value = vBin;
            return open;
        }

        public static bool ZenlanoCam_ReturnBinningHSizeInf(ref uint value)
        {
            value = hBin;
            return open;
        }

        public static bool ZenlanoCam_SendBinningHSize(uint value)
        {
            if (!open || started || (value != 1 && value != 2 && value != 4))
            {
                return false;
            }
            hBin = value;
            return true;
        }

        public static bool ZenlanoCam_SendBinningVSize(uint value)
        {
            if (!open || started || (value != 1 && value != 2 && value != 4))
            {
                return false;
            }
            vBin = value;
            return true;
        }

        public static bool ZenlanoCam_SendBinningMode(bool average)
        {
            binningAvg = average;
            return open;
        }

        public static bool ZenlanoCam_ReturnBinningModeInf(ref bool average)
        {
            average = binningAvg;
            return open;
        }

        public static bool ZenlanoCam_ReturnAgcInf(ref bool value)
        {
            value = agc;
            return open;
        }

        public static bool ZenlanoCam_SendAgc(bool value)
        {
            agc = value;
            return open;
        }

        public static bool ZenlanoCam_ReturnHFlipInf(ref bool value)
        {
            value = hFlip;
            return open;
        }

        public static bool ZenlanoCam_SendHFlip(bool value)
        {
            hFlip = value;
            return open;
        }

        public static bool ZenlanoCam_ReturnVFlipInf(ref bool value)
        {
            value = vFlip;
            return open;
        }

        public static bool ZenlanoCam_SendVFlip(bool value)
        {
            vFlip = value;
            return open;
        }

        public static bool ZenlanoCam_ReturnCameraInitStatus(ref bool value)
        {
            value = open;
            return driver;
        }
    }
}
