/*
 * Static wrappers over the serial-link camera SDK in ZenlanoComSdk, turning its calls into bool
 * results and out parameters. A session runs Init, then OpenCOM and StartCOM, then any getters and
 * setters, then StopCOM, CloseCOM and UnInit. Every method after OpenCOM passes no device or
 * handle, so each one acts on whichever link the driver currently has open. EnumCOMS needs Init
 * beforehand, and the enumerator and the camera class each open and release their own session in
 * this order.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Cameras.ZenlanoCameraLink.Expands
{
    public class ZenlanoCameraCmdExtern
    {
        public static bool Init()
        {
            // Returns the SDK's own success flag. The camera class treats false as a failed init,
            // while the enumerator ignores it.
            return ZenlanoComSdk.ZenlanoCom_DriverInit(0x40001u); //调用初始化函数 COMPORT
        }

        public static bool UnInit()
        {
            return ZenlanoComSdk.ZenlanoCom_DriverUninit();
        }

        public static ZenlanoCom_Device[] EnumCOMS()
        {
            // A fixed 128 KiB unmanaged buffer receives the device records. The SDK call returns
            // how many it wrote, and that count, cast to uint, tells Ptr2Device how many records
            // to read.
            IntPtr ptr = Marshal.AllocHGlobal(128*1024); //分配内存，它存放相机的相关信息
            try
            {
                return ZenlanoComSdk.Ptr2Device(ptr, (uint)ZenlanoComSdk.ZenlanoCom_EnumCOM(ptr));
            }
            finally
            {
                // Runs even if enumeration or conversion throws. The returned array is already
                // built before this releases the buffer.
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static bool OpenCOM(ZenlanoCom_Device device)
        {
            bool flag = false;
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                flag = false;
                // Cancels the token three seconds from now. That cancellation is what completes
                // timeoutTask below.
                cts.CancelAfter(TimeSpan.FromSeconds(3));
                var openTask = System.Threading.Tasks.Task.Run(() => 
                {
                    try
                    {
                        // Success means only that the call returned without an exception; its
                        // return value is not read.
                        ZenlanoComSdk.ZenlanoCom_OpenCOM(device.driverId);
                        flag = true;
                    }
                    catch
                    {
                        flag = false;
                    }
                });

                // A delay of -1 never elapses by itself, so this task finishes only when cts is
                // cancelled at the three-second mark.
                var timeoutTask = System.Threading.Tasks.Task.Delay(-1, cts.Token);
                // Blocks the calling thread until either the open finishes or the timeout fires.
                // If the timeout wins, the wait stops but the SDK call keeps running on its pool
                // thread.
                var doneTask = System.Threading.Tasks.Task.WhenAny(new[] { openTask, timeoutTask }).GetAwaiter().GetResult();
                if (doneTask == openTask)
                { 
                    // Opening is done, so its result is returned.
                    return flag;
                }
                else
                {
                    // The cancellation token called us here...
                    System.Diagnostics.Debug.WriteLine("Ping timeout.");
                    return false;
                }
            }
        }

        public static bool CloseCOM()
        {
            // The stream and link control calls report success as a zero return code, while the
            // parameter calls return bool directly.
            return ZenlanoComSdk.ZenlanoCom_CloseCOM() == 0;
        }

        public static bool StartCOM()
        {
            return ZenlanoComSdk.ZenlanoCom_COMStart() == 0;
        }

        public static bool StopCOM()
        {
            return ZenlanoComSdk.ZenlanoCom_COMStop() == 0;
        }

        public static bool GetWidth(out uint width)
        {
            width = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnWinWidthInf(ref width);
        }

        public static bool GetHeight(out uint height) 
        {
            height = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnWinHeightInf(ref height);
        }

        public static  bool GetFps(out float fps)
        {
            fps = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnFpsInf(ref fps);
        }

        public static  bool SetFps(float fps)
        {
            return ZenlanoComSdk.ZenlanoCom_SendFps(fps);
        }

        public static  bool GetFpsRange(out float max, out float min)
        {
            min = 0;
            max = 0;
            // Min is read before max. If the max read fails, min keeps the value already read and
            // max stays 0.
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinFpsInf(ref min))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxFpsInf(ref max))
            {
                return false;
            }
            return true;
        }

        public static bool GetCamSN(out string sn)
        {
            uint val = 0U;
            bool flag = ZenlanoComSdk.ZenlanoCom_ReturnCamSN(ref val);
            // The "X" format already omits leading zeros, so the trim only changes a zero value,
            // turning "0" into an empty string. sn is set even when the SDK reports failure.
            sn = val.ToString("X").TrimStart(new[] { '0' });
            return flag;
        }
        /// <summary>
        /// 功能:获取曝光时间(ms)
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public static  bool GetExposureTime(out float exposureTime)
        {
            exposureTime = 0.0f;
            var exp = 0f;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnExposureInf(ref exp))
            {
                return false;
            }
            // exposureTime is assigned only after a successful read, so it stays 0 on failure.
            exposureTime = exp;
            return true;
        }

        public static bool SetExposureTime(float exposureTime)
        {
            // 曝光时间(ms)
            return ZenlanoComSdk.ZenlanoCom_SendExposure(exposureTime);
        }

        public static bool GetExposureTimeRange(out float max, out float min)
        {
            max = 0;
            min = 0;
            // Unlike GetFpsRange, max is read first here.
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxExposureInf(ref max))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinExposureInf(ref min))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取增益（0-255）
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public static bool GetGain(out int gain)
        {
            gain = 0;
            uint val = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnGainInf(ref val))
            {
                return false;
            }
            // The cast keeps the bit pattern, so gains in the 0–255 range pass through unchanged.
            gain = (int)val;
            return true;
        }
        /// <summary>
        /// 设置增益（0-255）
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public static bool SetGain(int gain)
        {
            return ZenlanoComSdk.ZenlanoCom_SendGain((UInt32)gain);
        }
        /// <summary>
        /// 获取增益范围（0-255）
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public static bool GetGainRange(out int max, out int min)
        {
            max = 0;
            min = 0;
            UInt32 val = 0;
            UInt32 val2 = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxGainInf(ref val))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinGainInf(ref val2))
            {
                return false;
            }
            max = (int)val;
            min = (int)val2;
            return true;
        }
        /// <summary>
        /// 获取扫描宽度的起始X坐标
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static bool GetRoi(out int left, out int top, out int width, out int height)
        {
            left = 0;
            top = 0;
            width = 0;
            height = 0;
            UInt32 val = 0;
            UInt32 val2 = 0;
            UInt32 val3 = 0;
            UInt32 val4 = 0;
            // The SDK fills the values in the order left, top, width, height; on failure all four
            // outputs stay 0.
            if (!ZenlanoComSdk.ZenlanoCom_ReturnRoiInf(ref val, ref val2, ref val3, ref val4))
            {
                return false;
            }
            left = (int)val;
            top = (int)val2;
            width = (int)val3;
            height = (int)val4;
            return true;
        }
        /// <summary>
        /// 设置扫描宽度的起始X坐标
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static bool SetRoi(int left, int top, int width, int height)
        {
            // Each int is reinterpreted as UInt32, so callers need to pass non-negative values.
            return ZenlanoComSdk.ZenlanoCom_SendRoi((UInt32)left, (UInt32)top, (UInt32)width, (UInt32)height);
        }

        /// <summary>
        /// Takes ref rather than out, so the caller must initialise enable before calling.
        /// </summary>
        public static bool GetInTriggerEnable(ref bool enable)
        {
            return ZenlanoComSdk.ZenlanoCom_ReturnTriggerInf(ref enable);
        }

        public static bool SetInTriggerEnable(bool enable)
        {
            // SetTriggerMode passes true here when the requested trigger mode is Off.
            return ZenlanoComSdk.ZenlanoCom_SendTrigger(enable);
        }

        public static bool GetHFlip(out bool hFlip)
        {
            hFlip = false;
            return ZenlanoComSdk.ZenlanoCom_ReturnHFlipInf(ref hFlip);
        }

        public static bool SetHFlip(bool hFlip)
        {
            return ZenlanoComSdk.ZenlanoCom_SendHFlip(hFlip);
        }

        public static bool GetVFlip(out bool vFlip)
        {
            vFlip = false;
            return ZenlanoComSdk.ZenlanoCom_ReturnVFlipInf(ref vFlip);
        }

        public static bool  SetVFlip(bool vFlip)
        {
            return ZenlanoComSdk.ZenlanoCom_SendVFlip(vFlip);
        }
    }
}
