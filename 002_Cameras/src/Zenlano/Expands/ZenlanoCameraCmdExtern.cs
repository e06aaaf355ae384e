/*
 * Wraps the camera driver's static SDK calls in a per-instance object that returns bools and the
 * project's enums. Call Init before any other SDK call, then EnumDevices and OpenDevice, and end
 * with CloseDevice and UnInit. Most getters and setters pass a value to or from the driver and
 * translate between driver codes and enums. One state is kept here: the horizontal and vertical
 * binning factors. Every ROI getter divides driver coordinates by them and every ROI setter
 * multiplies by them, so ROI values stay in binned pixels.
 */
using Cameras.Zenlano.Entitys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cameras.Zenlano.Expands
{
    public class ZenlanoCameraCmdExtern
    {
        /// <summary>
        /// Supplies the height limits and start row that GetHeightMax uses before it falls back to
        /// the driver; it may be null.
        /// </summary>
        private BrireToInf Inf;
        /// <summary>
        /// Cached binning factors, both 1 until a Get or Set binning call changes them. If the
        /// device already runs binned, call GetSampleBinning and GetBandBinning after opening so
        /// that the ROI math uses the device's real factors.
        /// </summary>
        private int SampleBinning=1;
        private int BandBinning = 1;
        
        public  ZenlanoCameraCmdExtern(BrireToInf inf)
        {
            this.Inf = inf;
        }

        /// <summary>
        /// The command check is switched on before the driver starts. If that call fails,
        /// &amp;&amp; short-circuits and DriverInit is never called.
        /// </summary>
        public bool Init()
        {
            bool bRv=true;
            bRv = ZenlanoCamSdk.ZenlanoCam_SetCommandExeCheck(true);
            return bRv&&ZenlanoCamSdk.ZenlanoCam_DriverInit(); 
        }

        /// <summary>
        /// A driver exception is caught and reported as false, as in OpenDevice and CloseDevice.
        /// </summary>
        public bool UnInit()
        {
            try
            {
                return ZenlanoCamSdk.ZenlanoCam_DriverUninit();
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public ZenlanoCam_Device[] EnumDevices()
        {
            // A fixed 131072-byte unmanaged buffer gets the enumerated device records, which
            // Ptr2Device copies out before the buffer is freed.
            IntPtr ptr=System.Runtime.InteropServices.Marshal.AllocHGlobal(131072);
            try
            {
                return ZenlanoCamSdk.Ptr2Device(ptr, (uint)ZenlanoCamSdk.ZenlanoCam_EnumDrivers(ptr));
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
        }

        public bool OpenDevice(int index)
        {
            try
            {
                // The open call counts a driver result of 0 as success, and this pause gives the
                // driver time to settle.
                var opened = ZenlanoCamSdk.ZenlanoCam_OpenDriver(index) == 0;
                Thread.Sleep(200);
                return opened;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool CloseDevice()
        {
            try
            {
                return ZenlanoCamSdk.ZenlanoCam_CloseDriver() == 0;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool StartDevice()
        {
            return ZenlanoCamSdk.ZenlanoCam_DriverStart() == 0;
        }

        public bool StopDevice()
        {
            return ZenlanoCamSdk.ZenlanoCam_DriverStop() == 0;
        }

        // 获取USB连接方式
        public EnumConnectionMethod GetConnectionMethod()
        {
            // The driver value becomes uppercase hex, so 3 gives "3" and USB3, and 1 gives GigE. A
            // hex string has no comma, so list[0] is the whole string, and a value such as 0x12
            // ("12") goes to the USB2 default.
            string[] list = ZenlanoCamSdk.ZenlanoCam_ReturnUSBType().ToString("X").Split(',');
            switch (list[0])
            {
                case "2":
                    return EnumConnectionMethod.USB2;
                case "3":
                    return EnumConnectionMethod.USB3;
                case "1":
                    return EnumConnectionMethod.GigE;
                default:
                    return EnumConnectionMethod.USB2;
            }
        }

        public IntPtr GetImageData( )
        {
           return ZenlanoCamSdk.ZenlanoCam_GetFrameData();
        }

        /// <summary>
        /// Width and height come from GetHRoi and GetVRoi, so they are divided by the binning
        /// factor, as in GetRoi.
        /// </summary>
        public bool GetWidth(out int width)
        {
            int Offset;
            return GetHRoi(out Offset, out width);
        }

        public bool GetHeight( out int height)
        {
            int Offset;
            return GetVRoi(out Offset, out height);
        }
        /// <summary>
        /// Only the maximum width comes from the driver. The origin 0, minimum 4 and step 2 are
        /// fixed, and the call always returns true. The maximum is not divided by the binning
        /// factor.
        /// </summary>
        public bool GetWidthMax(out int x, out int widthMax,out int widthMin, out int widthInc)
        {
            x = 0;
            widthMin = 4;
            widthMax =ZenlanoCamSdk.ZenlanoCam_ReturnMaxWidth();
            widthInc =2;
            return true;
        }
        /// <summary>
        /// Height limits are chosen in this order: a positive FixedCount from Inf, then Inf's band
        /// range when GetBandNumber(1) is positive, and last the driver's maximum height. Minimum 4
        /// and step 2 are fixed, and the call always returns true.
        /// </summary>
        public bool GetHeightMax(out int y, out int heightMax, out int heightMin, out int heightInc)
        {
            y = 0;
            heightMin = 4;
            heightInc =2;
            
            // With Inf null, both lifted comparisons are false, so the driver maximum is used.
            if (Inf?.FixedCount > 0)
                heightMax = Inf.FixedCount;
            else if (Inf?.GetBandNumber(1) > 0)
            {
                // The start row and band count are asked for at the current cached band binning,
                // while the test above always uses factor 1.
                y = Inf.GetBandStart(this.BandBinning);
                heightMax= Inf.GetBandNumber(this.BandBinning);
            }
            else heightMax = ZenlanoCamSdk.ZenlanoCam_ReturnMaxHeight();
            return true;
        }

        public bool GetFps( out float fps)
        {
            fps = 0;
            return ZenlanoCamSdk.ZenlanoCam_ReturnFpsInf(ref fps);
        }

        public bool SetFps(float  fps)
        {
            return ZenlanoCamSdk.ZenlanoCam_SendFps(fps);
        }

        /// <summary>
        /// The upper bound is the driver maximum capped by 1000000 divided by the current exposure.
        /// An exposure of 5000 gives 200, so a driver maximum of 300 is reported as 200.
        /// </summary>
        public bool GetFpsRange(out float max, out float min)
        {
            float Exposure = 0;
            ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(ref Exposure);
            float fpsMax = 1000000.0f / Exposure;

            min = 0;
            max = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnMinFpsInf(ref min);
            if (!returnValue)
            {
                return false;
            }
            returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnMaxFpsInf(ref max);
            // The cap comes before the success check, so max may hold a capped value even when
            // false is returned.
            max =Math.Min(fpsMax,max);
            if (!returnValue)
            {
                return false;
            }

            return true;
        }

        public bool GetCamSN(out string sn)
        {
            uint Sn = 0;
            bool returnValue=ZenlanoCamSdk.ZenlanoCam_ReturnCamSN(ref Sn);
            // Hex with leading zeros dropped, so 0x1A2B gives "1A2B". A value of 0 gives an empty
            // string.
            sn = Sn.ToString("X").TrimStart('0');
            return returnValue;
        }

        public bool GetExposureTime(out float exposureTime)
        {
            exposureTime = 0;
            bool returnValule = ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(ref exposureTime);
            return returnValule;
        }

        /// <summary>
        /// Lowers the frame rate first when the new exposure could not fit in one frame. Exposure
        /// 10000 gives a limit of 100, so a current rate of 150 is reduced to 100 before the
        /// exposure is sent, and a rate of 80 is left alone.
        /// </summary>
        public bool SetExposureTime( float exposureTime)
        {
            float Fps = 0;
            bool returnValule = ZenlanoCamSdk.ZenlanoCam_ReturnFpsInf(ref  Fps);
            // An exposure of 0 gives float infinity, so no frame-rate change is made and only the
            // exposure is sent.
            float FPSmax= 1000000.0f / exposureTime;

            if (FPSmax< Fps)
            {
                returnValule = returnValule && ZenlanoCamSdk.ZenlanoCam_SendFps( FPSmax);
            }

            // A failed frame-rate step fails the call before the exposure is sent.
            return returnValule && ZenlanoCamSdk.ZenlanoCam_SendExposure( exposureTime);
        }
        /// <summary>
        /// Only the minimum comes from the driver. The maximum is the fixed value set here, and
        /// GetFpsRange is where exposure and frame rate are tied together.
        /// </summary>
        public bool GetExposureTimeRange(out float max,out float min)
        {
            max = 9999999.0f;
            min = 0;
            bool returnValule = ZenlanoCamSdk.ZenlanoCam_ReturnMinExposureInf(ref min);
            return returnValule;
        }

        /// <summary>
        /// The driver gives one bit depth, so the list holds at most one format. An unknown depth
        /// returns false with an empty list, while GetPixelFormat throws for the same value.
        /// </summary>
        public bool GetPixelFormats(out List<EnumPixelFormat> pixelFormats)
        {
            pixelFormats = new List<EnumPixelFormat>();
            int pixelBits = ZenlanoCamSdk.ZenlanoCam_ReturnBitList();

            switch (pixelBits)
            {
                case 8:
                    pixelFormats.Add(EnumPixelFormat.Mono8);
                    break;
                case 12:
                    pixelFormats.Add(EnumPixelFormat.Mono12);
                    break;
                case 14:
                    pixelFormats.Add(EnumPixelFormat.Mono14);
                    break;
                case 16:
                    pixelFormats.Add(EnumPixelFormat.Mono16);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same bit-depth mapping as GetPixelFormats, but an unknown depth throws
        /// NotSupportedException and no false is returned.
        /// </summary>
        public bool GetPixelFormat(out EnumPixelFormat pixelFormat)
        {
            int PixelFormat = ZenlanoCamSdk.ZenlanoCam_ReturnBitList();
            switch (PixelFormat)
            {
                case 8:
                    pixelFormat = EnumPixelFormat.Mono8;
                    break;
                case 12:
                    pixelFormat = EnumPixelFormat.Mono12;
                    break;
                case 14:
                    pixelFormat = EnumPixelFormat.Mono14;
                    break;
                case 16:
                    pixelFormat = EnumPixelFormat.Mono16;
                    break;
                default:
                    throw new NotSupportedException("未识别的PixelFormat");
            }

            return true;
        }

        public bool GetGain(out int gain)
        {
            gain = 0;
            uint gainValue = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnGainInf(ref gainValue);
            if (!returnValue)
            {
                return false;
            }
            // A driver gain above int.MaxValue wraps to a negative number in this unchecked cast.
            gain = (int)gainValue; 
            return true;
        }

        /// <summary>
        /// A negative gain wraps to a large unsigned value, so -1 is sent as 4294967295.
        /// </summary>
        public bool SetGain(int gain)
        {
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_SendGain((uint)gain);
            return returnValue;
        }

        public bool GetGainRange(out int max, out int min)
        {
            max = 0;
            min = 0;
            uint maxGain = 0;
            uint minGain = 0;
           bool returnValue= ZenlanoCamSdk.ZenlanoCam_ReturnMaxGainInf( ref maxGain);
            if (!returnValue)
            {
                return false;
            }

            returnValue= ZenlanoCamSdk.ZenlanoCam_ReturnMinGainInf(ref minGain);
            if (!returnValue)
            {
                return false;
            }
            max = (int)maxGain;
            min=(int)minGain;
            return true;
        }

        /// <summary>
        /// The driver's full-resolution ROI is divided by the cached factors. With band binning 2,
        /// a driver top of 100 and height of 512 are reported as 50 and 256. Integer division drops
        /// remainders.
        /// </summary>
        public bool GetRoi(out int left,out int top,out int width,out int height)
        {
            left = 0;
            top = 0;
            width = 0;
            height = 0;
            uint x=0, y =0, w=0, h=0;
           bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref x,ref y,ref w,ref h);
            left = (int)x / this.SampleBinning;
            top = (int)y / this.BandBinning;
            width = (int)w / this.SampleBinning;
            height = (int)h / this.BandBinning;
            return returnValue;
        }

        /// <summary>
        /// The inverse of GetRoi. With sample binning 2 and band binning 4, (10, 20, 100, 200) is
        /// sent as (20, 80, 200, 800).
        /// </summary>
        public bool SetRoi(int left, int top, int width, int height)
        {
            uint newLeft = (uint)(left * this.SampleBinning);
            uint newTop = (uint)(top * this.BandBinning);
            uint newWidth= (uint)(width * this.SampleBinning);
            uint newHeight= (uint)(height * this.BandBinning);
            return ZenlanoCamSdk.ZenlanoCam_SendRoi (newLeft, newTop, newWidth, newHeight);
        }

        public bool GetVRoi(out int top, out int height)
        {
            top = 0;
            height = 0;
            uint x = 0, y = 0, w = 0, h = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref x, ref y, ref w, ref h);
            // Divided by the binning factor, as in GetRoi.
            top = (int)(y) / this.BandBinning;
            height = (int)(h) / this.BandBinning;
            return returnValue;
        }

        /// <summary>
        /// Sets only the horizontal window, scaled by the sample factor. The vertical window is set
        /// by the indexed SetRoi overload.
        /// </summary>
        public bool SetHRoi( int left, int width)
        {
            uint newLeft = (uint)(left * this.SampleBinning);
            uint newWidth = (uint)(width * this.SampleBinning);
            return ZenlanoCamSdk.ZenlanoCam_SendHRoi (newLeft, newWidth);
        }

        /// <summary>
        /// Reads the full ROI but keeps only the horizontal part. GetWidth depends on this, so its
        /// width changes with sample binning.
        /// </summary>
        public bool GetHRoi(out int left, out int width)
        {
            left = 0;
            width = 0;
            uint x = 0, y = 0, w = 0, h = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(ref x, ref y, ref w, ref h);
            left = (int)(x) / this.SampleBinning;
            width = (int)(w) / this.SampleBinning;
            return returnValue;
        }

        /// <summary>
        /// Sets one vertical band region, scaled by the band factor. Region 0 is always sent as
        /// enabled and its enable argument is ignored; the other regions pass it through.
        /// </summary>
        public bool SetRoi(int index, bool enable, int top, int height)
        {
            uint newTop = (uint)(top * this.BandBinning);
            uint newHeight = (uint)(height * this.BandBinning);
            bool result;
            if (index == 0)
            {
                result = ZenlanoCamSdk.ZenlanoCam_SendVRoi((uint)index, true, newTop, newHeight);
            }
            else
            {
                result = ZenlanoCamSdk.ZenlanoCam_SendVRoi((uint)index, enable, newTop, newHeight);
            }
            return result;
            
            
        }

        /// <summary>
        /// The region count comes straight from the driver, and the call always returns true.
        /// </summary>
        public bool GetRoiNum( out int num)
        {
            num = ZenlanoCamSdk.ZenlanoCam_ReturnRioList();
            return true;
        }

        /// <summary>
        /// Reads one vertical region and converts its top and height to binned rows, as SetRoi
        /// scales them up.
        /// </summary>
        public bool GetRoi( int index, out bool enable, out int top, out int height)
        {
            bool returnValue = false;
            enable = false;
            top = 0;
            height = 0;
            uint currTop = 0, currHeight = 0;
            returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnFidRoiInf((uint)index, ref enable, ref currTop, ref currHeight);
            top = (int)(currTop)/ this.BandBinning;
            height = (int)(currHeight) / this.BandBinning;
            return returnValue;
        }

        /// <summary>
        /// Only mode value 3 counts as multi-region. A failed read leaves the mode at 0, so it
        /// reports false.
        /// </summary>
        public bool GetIsMulRoiMode()
        {
            uint fidRoiMode = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnFidRoiInf(ref fidRoiMode);

            return (3u == fidRoiMode);
        }



        /// <summary>
        /// The driver flag has the opposite sense to this API, so it is inverted here and in
        /// SetTriggerEnable. A driver value of false means triggering is on.
        /// </summary>
        public bool GetTriggerEnable(out bool enable)
        {
            enable = false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnTriggerInf(ref enable);
            enable = !enable;
            return returnValue;
        }

        /// <summary>
        /// Each supported polarity has its own bit in the driver mask. A mask of 0x11 gives
        /// RisingEdge and FallingEdge, in the order tested here.
        /// </summary>
        public void GetTriggerActivations(out List<EnumTriggerActivation> activations)
        {
            activations = new List<EnumTriggerActivation>();
            int triggerPolarity = 0;  
            triggerPolarity= ZenlanoCamSdk.ZenlanoCam_ReturnTriggerPolarityList();
            if ((triggerPolarity & 1) == 1)
            {
                activations.Add(EnumTriggerActivation.RisingEdge);
            }
            if ((triggerPolarity & 16) == 16)
            {
                activations.Add(EnumTriggerActivation.FallingEdge);
            }
            if ((triggerPolarity & 256) == 256)
            {
                activations.Add(EnumTriggerActivation.LevelHigh);
            }
            if ((triggerPolarity & 4096) == 4096)
            {
                activations.Add(EnumTriggerActivation.LevelLow);
            }
        }

        /// <summary>
        /// The current polarity is a code from 1 to 4, unlike the bit mask in the list above. Any
        /// other code throws NotSupportedException.
        /// </summary>
        public void GetTriggerActivation(out EnumTriggerActivation activation)
        {
            uint triggerPolarity = 0;
            triggerPolarity=ZenlanoCamSdk.ZenlanoCam_ReturnTriggerPolarity();
            switch (triggerPolarity)
            {
                case 1:
                    { activation = EnumTriggerActivation.RisingEdge; break; }
                case 2:
                    { activation = EnumTriggerActivation.FallingEdge; break; }
                case 3:
                    { activation = EnumTriggerActivation.LevelHigh; break; }
                case 4:
                    { activation = EnumTriggerActivation.LevelLow; break; }
                default:
                    throw new NotSupportedException("未识别的TriggerActivation");
            }

        }

        /// <summary>
        /// The inverse of GetTriggerActivation's mapping. An enum value outside the four cases
        /// returns false and sends nothing.
        /// </summary>
        public bool SetTriggerActivation(EnumTriggerActivation activation)
        {
            uint triggerPolarity = 0;
            switch (activation)
            {
                case EnumTriggerActivation.RisingEdge:
                    { triggerPolarity = 1u; break; }
                case EnumTriggerActivation.FallingEdge:
                    { triggerPolarity = 2u; break; }
                case EnumTriggerActivation.LevelHigh:
                    { triggerPolarity = 3u; break; }
                case EnumTriggerActivation.LevelLow:
                    { triggerPolarity = 4u; break; }
                default:
                    return false;
            }

            return ZenlanoCamSdk.ZenlanoCam_SendTriggerPolarity(triggerPolarity);
        }



        /// <summary>
        /// Inverts to match the driver's reversed sense, as GetTriggerEnable does.
        /// </summary>
        public bool SetTriggerEnable(bool enable)
        {
            return ZenlanoCamSdk.ZenlanoCam_SendTrigger(!enable);
        }
        /// <summary>
        /// Binning1 always comes first. Factor 2 or 4 is added once when any of its mask bits is
        /// set.
        /// </summary>
        public bool GetBandBinnings(out List<EnumBinning> binnings)
        {
            binnings = new List<EnumBinning>()
            {
                EnumBinning.Binning1
            };

            int binningValue = 0;
            binningValue = ZenlanoCamSdk.ZenlanoCam_ReturnBinningList();
            // 0x100 and 0x1000000 count here and in GetSampleBinnings, so a mask of 0x100 gives
            // [1, 2] for both directions.
            if ((binningValue & 1) == 1 || (binningValue & 256) == 256 || (binningValue & 16777216) == 16777216)
            {
                binnings.Add(EnumBinning.Binning2);
            }
            if ((binningValue & 4096) == 4096 || (binningValue & 1048576) == 1048576 || (binningValue & 268435456) == 268435456)
            {
                binnings.Add(EnumBinning.Binning4);
            }
            return true;
        }


        /// <summary>
        /// Besides reporting the factor, this refreshes the cached BandBinning that every vertical
        /// ROI conversion uses. An unknown driver value is treated as 1, and the cache is updated
        /// even when the read fails.
        /// </summary>
        public bool GetBandBinning(out EnumBinning binning)
        {
            uint binning_y = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnBinningVSizeInf(ref binning_y);
            switch (binning_y)
            {
                case 1:
                    {
                        binning = EnumBinning.Binning1;
                        this.BandBinning = 1;
                        break;
                    }
                case 2:
                    {
                        binning = EnumBinning.Binning2;
                        this.BandBinning = 2;
                        break;
                    }
                case 4:
                    {
                        binning = EnumBinning.Binning4;
                        this.BandBinning = 4;
                        break;
                    }
                default:
                    {
                        binning = EnumBinning.Binning1;
                        this.BandBinning = 1;
                        break;
                    }
                    
            }
            
            return returnValue;
        }
        

        /// <summary>
        /// Works like GetBandBinnings with its own mask bits. A mask of 0x10000 gives [1, 4] with
        /// no factor 2.
        /// </summary>
        public bool GetSampleBinnings(out List<EnumBinning> binnings)
        {
            binnings = new List<EnumBinning>()
            {
                EnumBinning.Binning1
            };

            int binningValue = 0;
            binningValue = ZenlanoCamSdk.ZenlanoCam_ReturnBinningList();
            if ((binningValue & 16) == 16 || (binningValue & 256) == 256 )
            {
                binnings.Add(EnumBinning.Binning2);
            }
            if ((binningValue & 65536) == 65536 || (binningValue & 16777216) == 16777216|| (binningValue & 268435456) == 268435456 )
            {
                binnings.Add(EnumBinning.Binning4);
            }
            return true;
        }
        /// <summary>
        /// Refreshes the cached SampleBinning used by the horizontal ROI conversions. An unknown
        /// value falls back to 1, and the cache is updated whether or not the read succeeded.
        /// </summary>
        public bool GetSampleBinning(out EnumBinning binning)
        {
            uint binning_x = 0;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnBinningHSizeInf(ref binning_x);
            switch (binning_x)
            {
                case 1:
                    {

                        binning = EnumBinning.Binning1;
                        this.SampleBinning = 1;
                        break;
                    }
                case 2:
                    {
                        binning = EnumBinning.Binning2;
                        this.SampleBinning = 2;
                        break;
                    }
                case 4:
                    {
                        binning = EnumBinning.Binning4;
                        this.SampleBinning = 4;
                        break;
                    }
                default:
                    {
                        binning = EnumBinning.Binning1;
                        this.SampleBinning = 1;
                        this.SampleBinning = 1;
                        break;
                    }
            }

 
            return returnValue;
        }

        /// <summary>
        /// An enum value outside the three cases sends 0.
        /// </summary>
        public bool SetSampleBinning( EnumBinning binning)
        {
            uint sampleBinning = 0;
            switch (binning)
            {
                case EnumBinning.Binning1:
                    sampleBinning = 1u;
                    break;
                case EnumBinning.Binning2:
                    sampleBinning = 2u;
                    break;
                case EnumBinning.Binning4:
                    sampleBinning = 4u;
                    break;
            }
            bool rVal =ZenlanoCamSdk.ZenlanoCam_SendBinningHSize(sampleBinning);
            // The cache changes only when the driver accepts the value, so later ROI math stays
            // consistent with the device.
            if(rVal) this.SampleBinning =(int)sampleBinning;
            return rVal;
        }
        

        /// <summary>
        /// Works like SetSampleBinning for the vertical factor, and updates BandBinning only on
        /// success.
        /// </summary>
        public bool SetBandBinning(EnumBinning binning)
        {
            uint bandBinning = 0;
            switch (binning)
            {
                case EnumBinning.Binning1:
                    bandBinning = 1u;
                    break;
                case EnumBinning.Binning2:
                    bandBinning = 2u;
                    break;
                case EnumBinning.Binning4:
                    bandBinning = 4u;
                    break;
            }
            bool rVal= ZenlanoCamSdk.ZenlanoCam_SendBinningVSize (bandBinning);
            if (rVal) this.BandBinning= (int)bandBinning;
            return rVal;
        }

        /// <summary>
        /// The driver takes one flag: true for averaging, false for summing. Summing is the default
        /// when no mode is given.
        /// </summary>
        public bool SetBinningMode( ZenlanoCam_BinningMode mode = ZenlanoCam_BinningMode.binningSum)
        {

            return ZenlanoCamSdk.ZenlanoCam_SendBinningMode(mode == ZenlanoCam_BinningMode.binningAvg ? true : false);
        }
        public bool GetBinningMode(out ZenlanoCam_BinningMode mode)
        {
            bool isBinningAvg = false;
            bool result = ZenlanoCamSdk.ZenlanoCam_ReturnBinningModeInf(ref isBinningAvg);
            mode = isBinningAvg ? ZenlanoCam_BinningMode.binningAvg : ZenlanoCam_BinningMode.binningSum;
            return result;
        }

        /// <summary>
        /// A failed read gives Off. Auto exposure on is reported as Gradient, the only mode other
        /// than Off produced here.
        /// </summary>
        public void GetExposureMode(out EnumExposureMode exposureMode)
        {
            bool autoExposure = false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnAgcInf(ref autoExposure);
            if (returnValue)
            {
                exposureMode = autoExposure == true ? EnumExposureMode.Gradient : EnumExposureMode.Off;
            }
            else
            {
                exposureMode = EnumExposureMode.Off;
            }
        }

        /// <summary>
        /// Any mode other than Off turns automatic exposure on.
        /// </summary>
        public bool SetExposureMode(EnumExposureMode exposureMode)
        {
            bool isExposureMode = exposureMode == EnumExposureMode.Off ? false : true;
            return ZenlanoCamSdk.ZenlanoCam_SendAgc(isExposureMode);
        }
        /// <summary>
        /// A horizontal flip is reported as Reverse. SetSampleDirection sends the same flag back.
        /// </summary>
        public bool GetSampleDirection(out EnumDirection direction)
        {
            bool hFlip=false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnHFlipInf(ref hFlip);
            direction = hFlip ? EnumDirection.Reverse : EnumDirection.Forward;
            return returnValue;
        }

        public bool SetSampleDirection(EnumDirection direction)
        {
            bool enable = direction == EnumDirection.Reverse ? true : false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_SendHFlip(enable);
            return returnValue;
        }

        /// <summary>
        /// Same mapping as the sample direction, using the vertical flip flag.
        /// </summary>
        public bool GetBandDirection(out EnumDirection direction)
        {
            bool vFlip=false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnVFlipInf( ref vFlip);
            direction = vFlip ? EnumDirection.Reverse : EnumDirection.Forward;
            return returnValue;
        }

        public bool SetBandDirection(EnumDirection direction)
        {
            bool enable = direction == EnumDirection.Reverse ? true : false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_SendVFlip( enable);
            return returnValue;
        }

        /// <summary>
        /// Returns the status flag, not the call result. A failed query leaves the flag false.
        /// </summary>
        public bool GetCameraInitStatus()
        {
            bool result = false;
            bool returnValue = ZenlanoCamSdk.ZenlanoCam_ReturnCameraInitStatus(ref result);
            return result;
        }


    }
}
