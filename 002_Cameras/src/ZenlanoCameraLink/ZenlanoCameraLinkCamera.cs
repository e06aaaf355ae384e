/*
 * Exposes a camera whose settings are driven over a serial link and whose images are read through
 * a frame grabber, mapping the generic Camera parameters onto ZenlanoCameraCmdExtern calls.
 * OpenCamera first creates the grabber link, then initialises, opens and starts the serial side
 * and sets the region of interest; the read-back of that region sets MaxWidth and MaxHeight.
 * CloseCamera undoes these steps in reverse. StartGrab sizes the grabber from the current region,
 * and each finished frame arrives through OnGetGrabData and is raised as GrabedData. When inf
 * carries a band start, band offsets are shown to callers relative to it and shifted back before
 * reaching the camera.
 */
using Cameras.CameraLink.Expands;
using Cameras.Entitys;
using Cameras.Parms;
using Cameras.ZenlanoCameraLink.Entitys;
using Cameras.ZenlanoCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.ZenlanoCameraLink
{
    /// <summary>
    /// Camera for a sensor read through a frame grabber and driven over a serial link; the serial
    /// side and the grabber side are opened and closed together, and all register access goes
    /// through the static ZenlanoCameraCmdExtern.
    /// </summary>
    public class ZenlanoCameraLinkCamera : Camera
    {
        /// <summary>
        /// Cached path of the grabber configuration file, resolved lazily by ConfigPath.
        /// </summary>
        private string configPath;
        internal string ConfigPath
        {
            get 
            { 
                if (string.IsNullOrEmpty(configPath)) 
                {
                    // Takes the first *.ccf file in the application's base directory, ignoring
                    // subfolders. While none exists the result stays null and the search repeats
                    // on every access.
                    configPath = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ccf", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault();
                }
                return configPath;
            }
        }

        /// <summary>
        /// Static, so a single grabber link is shared by all instances. InitLink replaces it, and
        /// CloseCamera disposes it and clears it.
        /// </summary>
        internal static ZenlanoCameraLinkExtern cameraLink;

        private readonly BrireToInf inf;
        private ZenlanoCameraLinkInfo senser;
        /// <summary>
        /// Defaults until OpenCamera replaces them with the region read back from the camera. They
        /// bound Samples, Bands and BandROI.
        /// </summary>
        private int MaxWidth = 640;
        private int MaxHeight = 512;

        public ZenlanoCameraLinkCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            // Band start and band count are rounded down to multiples of 4, e.g. 37 becomes 36 and
            // 130 becomes 128. The values come from Inf at its current Binning, while the checks
            // use binning 1.
            if (inf?.GetBandStart(1) > 0)
            {
                int align = 4;
                inf.BandStart = Inf.GetBandStart(Inf.Binning) - Inf.GetBandStart(Inf.Binning) % align;
            }

            if (inf?.GetBandNumber(1) > 0)
            {
                int align = 4;
                inf.BandNumber = Inf.GetBandNumber(Inf.Binning) - Inf.GetBandNumber(Inf.Binning) % align;
            }

            this.inf = inf;
            this.senser = senser as ZenlanoCameraLinkInfo;
        }

        public override event ConnectionLostEvent ConnectionLost;
        public override event GrabedDataEvent GrabedData;
        public override event ParamChangedEvent ParamChanged;


        internal void InitLink()
        {
            // Disposes any earlier link before creating a new one. The new link gets this
            // instance's OnGetGrabData as its end-of-frame handler.
            cameraLink?.Dispose();
            cameraLink = new ZenlanoCameraLinkExtern(senser.Resource, ConfigPath);
            cameraLink.EndOfFrameHandler += OnGetGrabData;
        }

        public override void OpenCamera(params IBaseParam[] param)
        {
            if (IsOpen)
            {
                return;
            }

            // Checked before anything is opened, so a missing file fails without touching the
            // grabber or the serial link.
            if (string.IsNullOrEmpty(ConfigPath) || !System.IO.File.Exists(ConfigPath))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到采集卡配置文件));
            }

            //开启采集卡
            InitLink();

            if (!ZenlanoCameraCmdExtern.Init())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }

            //开启相机
            if (!ZenlanoCameraCmdExtern.OpenCOM(senser.Device))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }

            if (!ZenlanoCameraCmdExtern.StartCOM())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }


            // The region starts as the full grabber frame. With a band start configured, top and
            // height come from the band start and band count, e.g. start 36 and count 128 request
            // full width over rows 36 to 163.
            int left = 0, top = 0;
            int width = cameraLink.Width, height = cameraLink.Height;
            if (inf?.GetBandStart(1)>0)
            {
                top = inf.GetBandStart(1);
                height = inf.GetBandNumber(1);
            }

            ZenlanoCameraCmdExtern.SetRoi(left,top, width, height);
            // Reads back what the camera accepted, which may differ from the request. Those values
            // become MaxWidth and MaxHeight for the rest of the session.
            ZenlanoCameraCmdExtern.GetRoi(out left,out top, out width, out height);
            MaxHeight = height;
            MaxWidth = width;


            base.OpenCamera(param);
        }

        public override void CloseCamera()
        {
            // Tears down in reverse of OpenCamera: serial stream, serial link, driver, then
            // grabber. Return values are not checked, so each step runs even if an earlier one
            // reports failure.
            ZenlanoCameraCmdExtern.StopCOM();
            ZenlanoCameraCmdExtern.CloseCOM();
            ZenlanoCameraCmdExtern.UnInit();

            if (cameraLink != null)
            {
                cameraLink.Dispose();
                cameraLink = null;
            }

            base.CloseCamera();
        }

        public override void StartGrab()
        {
            if (!IsOpen || IsGrab)
            {
                return;
            }

            if (null == cameraLink)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
            }

            try
            {
                if (inf?.FixedWavelengths?.Length > 0)
                {
                    GetWavelength();
                }

                int x, y;
                int width;
                int height;
                // The grabber buffer is sized from the region the camera reports now, so a
                // SetBandROI made before StartGrab is picked up here.
                ZenlanoCameraCmdExtern.GetRoi(out x, out y, out width, out height);
                cameraLink.Start(width, height);

                base.StartGrab();
            }
            catch (Exception ex)
            {
                // Any failure, including one from the base class, is rethrown as the start-grab
                // error with the cause as the inner exception.
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), ex);
            }
        }

        private void OnGetGrabData(byte[] data)
        {
            // Frame dimensions come from the grabber link's Width and Height, not from the
            // camera's region, and the pixel format is always Mono14.
            GrabedData?.Invoke(new GrabData()
            {
                Bands = cameraLink.Height,
                Samples = cameraLink.Width,
                Milliseconds = GrabTime,
                Values = data,
                PixelFormat = EnumPixelFormat.Mono14
            });
        }

        public override void StopGrab()
        {
            if (null == cameraLink)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败));
            }

            try
            {
                cameraLink.Stop();
                base.StopGrab();
            }
            catch (Exception ex)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败), ex);
            }
        }

        #region 获取Camera参数

        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            var fps = 0f;
            if (!ZenlanoCameraCmdExtern.GetFps(out fps))
            {
                throw new Exception("Get fps fail");
            }

            var max = 0f;
            var min = 0f;
            if (!ZenlanoCameraCmdExtern.GetFpsRange(out max, out min))
            {
                throw new Exception("Get fpsRange fail");
            }

            // The reading is clamped into the reported range, e.g. fps 250 with max 200 and min 1
            // gives 200.
            fps = Math.Max(Math.Min(fps, max), min);

            return new AcquisitionFrameRate(max, min, fps);
        }

        public override ExposureMode GetExposureMode()
        {
            // Only manual exposure is offered: the list of modes and the current mode are both
            // Off.
            var exposure = EnumExposureMode.Off;

            return new ExposureMode(new List<EnumExposureMode>() { exposure }, exposure);
        }

        public override ExposureTime GetExposureTime()
        {
            var et = 0f;
            if (!ZenlanoCameraCmdExtern.GetExposureTime(out et))
            {
                throw new Exception("GetExposureTime fail");
            }

            var max = 0f;
            var min = 0f;
            if (!ZenlanoCameraCmdExtern.GetExposureTimeRange(out max, out min))
            {
                throw new Exception("GetExposureTimeRange fail");
            }

            // Clamped the same way as the frame rate.
            et = Math.Max(Math.Min(et, max), min);

            return new ExposureTime(max, min, et);
        }

        public override Gain GetGain()
        {
            int gain;
            if (!ZenlanoCameraCmdExtern.GetGain(out gain))
            {
                throw new Exception("GetExposureTime fail");
            }

            int max = 0, min;
            if (!ZenlanoCameraCmdExtern.GetGainRange(out max, out min))
            {
                throw new Exception("GetExposureTimeRange fail");
            }
            // Unlike frame rate and exposure, gain is returned without clamping.
            return new Gain(max, min, gain);
        }

        public override PixelFormat GetPixelFormat()
        {
            var format = EnumPixelFormat.Mono14;

            return new PixelFormat(new List<EnumPixelFormat>() { format }, format);
        }

        public override SampleBinning GetSampleBinning()
        {
            var binning = EnumBinning.Binning1;

            return new SampleBinning(new List<EnumBinning>() { binning }, binning);
        }

        public override Samples GetSamples()
        {
            uint width;
            if (!ZenlanoCameraCmdExtern.GetWidth(out width))
            {
                throw new Exception("GetSamples fail");
            }

            // The current width is read from the camera, while MaxWidth is the width read back at
            // open.
            return new Samples(8, (uint)MaxWidth, 8, width);
        }

        public override BandBinning GetBandBinning()
        {
            var binning = EnumBinning.Binning1;

            return new BandBinning(new List<EnumBinning>() { binning }, binning);
        }

        public override Bands GetBands()
        {
            uint height;
            if (!ZenlanoCameraCmdExtern.GetHeight(out height))
            {
                throw new Exception("GetBands fail");
            }

            // The current height is read from the camera, while MaxHeight is the height read back
            // at open.
            return new Bands(1, (uint)MaxHeight, 4, height);
        }

        public override BandROI GetBandROI()
        {
            int width, top, min, height, left, inc;
            if (!ZenlanoCameraCmdExtern.GetRoi(out left,out top, out width, out height))
            {
                throw new Exception("GetBandROI fail");
            }

            // The camera's top is absolute; with a band start configured it is shown relative to
            // it, e.g. top 100 and band start 36 give offset 64.
            if (inf?.GetBandNumber(1)>0)
            {
                top = top - inf.GetBandStart(1);
            }


            // Height has a minimum of 4; height and offset move in steps of 1.
            min = 4;
            inc = 1;


            // Offset may range from 0 to MaxHeight minus the current height, and size may range
            // from 4 to MaxHeight. For example, MaxHeight 128 and height 100 allow offsets 0 to
            // 28. The bool argument is true only when the height differs from MaxHeight.
            return new BandROI(new List<BandZone>()
            {
                new BandZone(0,MaxHeight != height, new Parms.Integer((int)(MaxHeight - height),0,inc,top), new Parms.Integer((int)MaxHeight,min, inc, height))
            });
        }

        public override TriggerActivation GetTriggerActivation()
        {
            var ta = EnumTriggerActivation.RisingEdge;

            return new TriggerActivation(new List<EnumTriggerActivation>() { ta }, ta );
        }

        public override TriggerMode GetTriggerMode()
        {
            bool enable = false;
            if (!ZenlanoCameraCmdExtern.GetInTriggerEnable(ref enable))
            {
                throw new Exception("GetTriggerMode fail");
            }

            // A true SDK flag maps to Off and a false one to Line1. SetTriggerMode writes the flag
            // with the same mapping.
            var mode = enable? EnumTriggerMode.Off: EnumTriggerMode.Line1;

            return new TriggerMode(new List<EnumTriggerMode>() { EnumTriggerMode.Off, EnumTriggerMode.Line1 }, mode);
        }

        #endregion

        #region 设置Camera参数

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var result = ZenlanoCameraCmdExtern.SetFps(frameRate);
            // ParamChanged is raised whenever SyncParamChanged is set, whether or not the SDK
            // write succeeded.
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.AcquisitionFrameRate, });
            }

            return result;
        }

        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            // Only Off is accepted, and nothing is sent to the camera.
            var result = exposureAuto == EnumExposureMode.Off;
            if (result && SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.ExposureMode });
            }

            return result;
        }

        public override bool SetExposureTime(float exposureTime)
        {
            var result = ZenlanoCameraCmdExtern.SetExposureTime(exposureTime);
            if (SyncParamChanged)
            {
                // Frame rate is flagged as well, so listeners re-read it after an exposure change.
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate });
            }

            return result;
        }

        public override bool SetGain(float gain)
        {
            // The int cast drops the fractional part, e.g. 12.9 sends 12.
            var result = ZenlanoCameraCmdExtern.SetGain((int)gain);
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.Gain });
            }

            return result;
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            var result = pixelFormat == EnumPixelFormat.Mono14;
            if (result && SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.PixelFormat });
            }

            return result;
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            var result =  binning == EnumBinning.Binning1;
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.SampleBinning });
            }

            return result;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            var result = binning == EnumBinning.Binning1;
            if (result && SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.BandBinning });
            }

            return result;
        }

        public override bool SetBandROI(BandZone zone)
        {
            int width = 0, top = 0, left = 0, height = 0;
            // Reverses GetBandROI: width is always MaxWidth, left is always 0, and the band start
            // is added back, e.g. offset 64 with band start 36 writes top 100.
            top = zone.Offset.Value;     //高度位置即数据块顶部位置坐标 
            width = MaxWidth;       //宽度即数据行点数

            left = 0;
            height = zone.Size.Value;               //数据块高度

            if (inf?.GetBandNumber(1) > 0)
            {
                top+=inf.GetBandStart(1);
            }

            var result = ZenlanoCameraCmdExtern.SetRoi(left, top, width, height);
            if (SyncParamChanged)
            {
                // Four parameters are flagged after a region change, so listeners re-read the
                // wavelengths, band count, region and frame rate.
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.Wavelength, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate });
            }

            return result;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var result = triggerActivation == EnumTriggerActivation.RisingEdge;
            if (result && SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.TriggerActivation });
            }

            return result;
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // The SDK flag is true when the requested mode is Off.
            var result = ZenlanoCameraCmdExtern.SetInTriggerEnable(triggerMode == EnumTriggerMode.Off);
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.TriggerMode });
            }

            return result;
        }

        public override SampleDirection GetSampleDirection()
        {
            bool hFlip;
            // The read's success is not checked. On failure hFlip stays false and Original is
            // reported.
            ZenlanoCameraCmdExtern.GetHFlip(out hFlip);
            var dir = hFlip ? EnumDirection.Reverse : EnumDirection.Original;

            return new SampleDirection(new List<EnumDirection>() { EnumDirection.Original, EnumDirection.Reverse }, dir);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var hFlip = direction == EnumDirection.Reverse;
            var result = ZenlanoCameraCmdExtern.SetHFlip(hFlip);

            if (result && SyncParamChanged)
            {
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.SampleDirection });
            }

            return result;
        }

        public override BandDirection GetBandDirection()
        {
            bool vFlip;
            // As with the horizontal flip, a failed read leaves vFlip false and reports Original.
            ZenlanoCameraCmdExtern.GetVFlip(out vFlip);
            var dir = vFlip ? EnumDirection.Reverse : EnumDirection.Original;

            return new BandDirection(new List<EnumDirection>() { EnumDirection.Original, EnumDirection.Reverse }, dir);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var vFlip = direction == EnumDirection.Reverse;
            var result = ZenlanoCameraCmdExtern.SetVFlip(vFlip);

            if (result && SyncParamChanged)
            {
                // Vertical flip maps to band direction, so Wavelength is flagged along with
                // BandDirection.
                ParamChanged?.Invoke(new EnumParamType[] { EnumParamType.Wavelength, EnumParamType.BandDirection });
            }

            return result;
        }

        public override bool SoftwareTrigger()
        {
            // Always returns false, because software triggering is not offered.
            return false;
        }

        #endregion
    }
}
