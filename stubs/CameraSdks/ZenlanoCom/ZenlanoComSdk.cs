// Stand-in for the Zenlano COM camera SDK binding: the calls that
// 002_Cameras/src/ZenlanoCameraLink/Expands/ZenlanoCameraCmdExtern.cs makes. It simulates the
// serial side of one CameraLink camera (its pixels go through the frame grabber stand-in in
// ../CameraLink). It is not the vendor's SDK.
using CameraSdks;
using Cameras.CameraLink.Expands;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cameras.ZenlanoCameraLink.Expands
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ZenlanoCom_Device
    {
        public int driverId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string portName;
    }

    /// <summary>
    /// Exposure in milliseconds; ROI in sensor pixels; the window is the ROI.
    /// </summary>
    public static class ZenlanoComSdk
    {
        internal const int SensorWidth = 640, SensorHeight = 256;
        private const uint SerialNumber = 0x7C21E4;

        private static bool driver, open;
        internal static bool started, internalTrigger = true, hFlip, vFlip;
        internal static float exposure = 1f, fps = 50f;
        internal static uint gain, left, top, width = SensorWidth, height = SensorHeight;

        /// <summary>
        /// The camera's pixels as the grabber receives them: the ROI, flipped, 14 bits.
        /// </summary>
        internal static readonly ILinkedCamera Camera = new LinkedCamera(() => started && internalTrigger, () => fps,
            () => SimulatedSensor.Frame(SimulatedSensor.Positions((int)left, (int)width, 1, hFlip), SimulatedSensor.Positions((int)top, (int)height, 1, vFlip), 1, 1, false, exposure * 1000, 1 + gain / 100.0, 14));

        public static bool ZenlanoCom_DriverInit(uint mode) => driver = true;

        public static bool ZenlanoCom_DriverUninit()
        {
            driver = open = started = false;
            return true;
        }

        public static int ZenlanoCom_EnumCOM(IntPtr devices)
        {
            if (!driver)
            {
                return 0;
            }
            // Always reports one camera on a fixed port name, whatever serial ports exist. A real
            // enumeration finds the ports that are present.
            Marshal.StructureToPtr(new ZenlanoCom_Device { driverId = 1, portName = "COM3" }, devices, false);
            return 1;
        }

        public static ZenlanoCom_Device[] Ptr2Device(IntPtr devices, uint count)
        {
            var size = Marshal.SizeOf<ZenlanoCom_Device>();
            return Enumerable.Range(0, (int)count).Select(i => Marshal.PtrToStructure<ZenlanoCom_Device>(devices + i * size)).ToArray();
        }

        public static void ZenlanoCom_OpenCOM(int driverId)
        {
            if (!driver || driverId != 1)
            {
                throw new InvalidOperationException("no camera on driver " + driverId);
            }
            open = true;
        }

        public static int ZenlanoCom_CloseCOM()
        {
            var was = open;
            open = started = false;
            return was ? 0 : -1;
        }

        public static int ZenlanoCom_COMStart()
        {
            started = open;
            return open ? 0 : -1;
        }

        public static int ZenlanoCom_COMStop()
        {
            started = false;
            return 0;
        }

        public static bool ZenlanoCom_ReturnWinWidthInf(ref uint value)
        {
            value = width;
            return open;
        }

        public static bool ZenlanoCom_ReturnWinHeightInf(ref uint value)
        {
            value = height;
            return open;
        }

        public static bool ZenlanoCom_ReturnFpsInf(ref float value)
        {
            value = fps;
            return open;
        }

        public static bool ZenlanoCom_SendFps(float value)
        {
            float min = 0, max = 0;
            ZenlanoCom_ReturnMinFpsInf(ref min);
            ZenlanoCom_ReturnMaxFpsInf(ref max);
            if (!open || value < min || value > max)
            {
                return false;
            }
            fps = value;
            return true;
        }

        public static bool ZenlanoCom_ReturnMinFpsInf(ref float value)
        {
            value = 1;
            return open;
        }

        /// <summary>
        /// A frame cannot be shorter than its exposure.
        /// </summary>
        public static bool ZenlanoCom_ReturnMaxFpsInf(ref float value)
        {
            value = Math.Min(300f, 1000f / exposure);
            return open;
        }

        public static bool ZenlanoCom_ReturnCamSN(ref uint sn)
        {
            sn = SerialNumber;
            return open;
        }

        public static bool ZenlanoCom_ReturnExposureInf(ref float value)
        {
            value = exposure;
            return open;
        }

        public static bool ZenlanoCom_SendExposure(float value)
        {
            float min = 0, max = 0;
            ZenlanoCom_ReturnMinExposureInf(ref min);
            ZenlanoCom_ReturnMaxExposureInf(ref max);
            if (!open || value < min || value > max)
            {
                return false;
            }
            exposure = value;
            fps = Math.Min(fps, 1000f / value);
            return true;
        }

        public static bool ZenlanoCom_ReturnMaxExposureInf(ref float value)
        {
            value = 100f;
            return open;
        }

        public static bool ZenlanoCom_ReturnMinExposureInf(ref float value)
        {
            value = 0.01f;
            return open;
        }

        public static bool ZenlanoCom_ReturnGainInf(ref uint value)
        {
            value = gain;
            return open;
        }

        public static bool ZenlanoCom_SendGain(uint value)
        {
            if (!open || value > 255)
            {
                return false;
            }
            gain = value;
            return true;
        }

        public static bool ZenlanoCom_ReturnMaxGainInf(ref uint value)
        {
            value = 255;
            return open;
        }

        public static bool ZenlanoCom_ReturnMinGainInf(ref uint value)
        {
            value = 0;
            return open;
        }

        public static bool ZenlanoCom_ReturnRoiInf(ref uint x, ref uint y, ref uint w, ref uint h)
        {
            x = left;
            y = top;
            w = width;
            h = height;
            return open;
        }

        /// <summary>
        /// Width in steps of 8, height at least 4, inside the sensor.
        /// </summary>
        public static bool ZenlanoCom_SendRoi(uint x, uint y, uint w, uint h)
        {
            if (!open || w < 8 || w % 8 != 0 || h < 4 || x + w > SensorWidth || y + h > SensorHeight)
            {
                return false;
            }
            left = x;
            top = y;
            width = w;
            height = h;
            return true;
        }

        /// <summary>
        /// True while the camera triggers itself (free running).
        /// </summary>
        public static bool ZenlanoCom_ReturnTriggerInf(ref bool value)
        {
            value = internalTrigger;
            return open;
        }

        public static bool ZenlanoCom_SendTrigger(bool value)
        {
            internalTrigger = value;
            return open;
        }

        public static bool ZenlanoCom_ReturnHFlipInf(ref bool value)
        {
            value = hFlip;
            return open;
        }

        public static bool ZenlanoCom_SendHFlip(bool value)
        {
            hFlip = value;
            return open;
        }

        public static bool ZenlanoCom_ReturnVFlipInf(ref bool value)
        {
            value = vFlip;
            return open;
        }

        public static bool ZenlanoCom_SendVFlip(bool value)
        {
            vFlip = value;
            return open;
        }
    }
}
