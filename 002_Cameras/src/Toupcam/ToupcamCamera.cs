/*
 * Implements Camera for the Toupcam device by delegating to ToupcamCameraExtern and its toupcam
 * object, which delivers frames through a pull-mode callback registered in OpenCamera. StartGrab
 * and StopGrab only toggle the pause and the base grab state, and OnGetGrabData ignores callbacks
 * while IsGrab is false. The zone field caches the band zone last written by SetZone, which runs
 * at open, after a binning change and from SetBandROI. Each setter that succeeds calls Changed
 * with every parameter the change can alter, and Changed raises ParamChanged only when
 * SyncParamChanged is set.
 */
using Cameras.Parms;
using Cameras.Tools;
using System;
using System.Collections.Generic;

namespace Cameras.Toupcam
{
    /// <summary>
    /// Camera driver for the Toupcam line-scan device over ToupcamCameraExtern. The stream runs
    /// from OpenCamera on and is paused while not grabbing; the band ROI is one zone.
    /// </summary>
    public class ToupcamCamera : Camera
    {
        /// <summary>
        /// Kept so StartGrab can check whether the parameter file lists fixed wavelengths.
        /// </summary>
        readonly BrireToInf inf;
        /// <summary>
        /// Created in the constructor. The as-cast passes null when senser is not a
        /// ToupcamCameraInfo.
        /// </summary>
        ToupcamCameraExtern camera;
        /// <summary>
        /// Written only by SetZone and copied by GetBandROI, so GetBandROI needs OpenCamera to have
        /// run first.
        /// </summary>
        BandZone zone;
        /// <summary>
        /// Read once in StartGrab and stamped on every frame. A format change made while grabbing
        /// therefore does not show in frames until the next start.
        /// </summary>
        EnumPixelFormat pixelFormat;

        public ToupcamCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            this.inf = inf;
            camera = new ToupcamCameraExtern(senser as ToupcamCameraInfo, inf);
        }

        public override event ConnectionLostEvent ConnectionLost;
        public override event GrabedDataEvent GrabedData;
        public override event ParamChangedEvent ParamChanged;

        public override void OpenCamera(params IBaseParam[] param)
        {
            // A second call on an open camera does nothing.
            if (IsOpen)
            {
                return;
            }
            if (!camera.OpenCamera())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            // The binning caches follow the camera, then the ROI is the full height.
            if (!camera.GetHorizontalBinning(out _, out _) || !camera.GetVerticalBinning(out _, out _) || !camera.SetBandWidth() || !SetZone(false, 0, 0)
                || !camera.toupcam.StartPullModeWithCallback(OnGetGrabData) || !camera.Pause(true))
            {
                // The steps stop at the first failure. The device is then closed before the
                // exception is thrown, and base.OpenCamera is never reached.
                camera.toupcam.Close();
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }
            // Reached only when the device is open, its ROI is written, the callback is registered
            // and the stream is paused.
            base.OpenCamera(param);
        }

        public override void CloseCamera()
        {
            // The null-conditional call tolerates a wrapper whose toupcam object is null.
            camera.toupcam?.Close();
            base.CloseCamera();
        }

        public override void StartGrab()
        {
            // Does nothing unless the camera is open and not already grabbing.
            if (!IsOpen || IsGrab)
            {
                return;
            }
            try
            {
                // A null inf or a null array makes the lifted comparison false, so GetWavelength
                // runs only when the file actually lists fixed wavelengths.
                if (inf?.FixedWavelengths?.Length > 0)
                {
                    GetWavelength();
                }
                // Captured before unpausing, so the first delivered frame already carries the
                // format.
                pixelFormat = GetPixelFormat().Value;
                if (!camera.Pause(false))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
                }
                base.StartGrab();
            }
            catch (Exception ex)
            {
                // Any failure above, including the start-failed exception thrown inside the try,
                // is rewrapped here as a start-failed exception with the original as
                // InnerException.
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), ex);
            }
        }

        public override void StopGrab()
        {
            if (!IsOpen || !IsGrab)
            {
                return;
            }
            // On failure base.StopGrab is skipped, so the base grab state is left as it was.
            if (!camera.Pause(true))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败));
            }
            base.StopGrab();
        }

        void OnGetGrabData()
        {
            // When IsGrab is false, the short-circuit skips PullImage, so nothing is pulled or
            // raised.
            if (!IsGrab || !camera.toupcam.PullImage(out byte[] data, out int width, out int height))
            {
                return;
            }
            // Height is the band axis and width the sample axis; Milliseconds comes from the
            // base's GrabTime.
            var grabData = new GrabData
            {
                Bands = height,
                Samples = width,
                Milliseconds = GrabTime,
                PixelFormat = pixelFormat,
                Values = data,
            };
            // With fixed wavelength indexes present, rows are cut down to those bands before
            // subscribers see the frame.
            if (FixedWaveIndexs?.Length > 0)
            {
                GrabDataHandler.KeepBands(grabData, FixedWaveIndexs);
            }
            GrabedData?.Invoke(grabData);
        }

        /// <summary>
        /// Writes the one band zone, clamped to the height and its step; a disabled zone is the
        /// full height.
        /// </summary>
        bool SetZone(bool enable, int offset, int size)
        {
            // Example: heightMax 1000, min 8, inc 4, enabled with offset 997 and size 102. Size
            // becomes max(8, 100) = 100 and offset becomes min(997, 900) = 900, already a multiple
            // of 4, so the ROI starts at y+900 with height 100.
            camera.GetSensorSize(out int x, out int widthMax, out int hb, out int y, out int heightMax, out int heightSensor, out int vb);
            int min = camera.HeightMin, inc = camera.HeightInc;
            // A disabled zone means the full height, whatever offset and size were passed.
            size = enable ? Math.Min(heightMax, Math.Max(min, size - size % inc)) : heightMax;
            offset = enable ? Math.Max(0, Math.Min(offset, heightMax - size)) : 0;
            // Rounding down only lowers the offset, so offset plus size stays within heightMax and
            // the offset stays non-negative.
            offset -= offset % inc;
            if (!camera.SetROI((uint)hb, (uint)vb, (uint)x, (uint)(y + offset), (uint)widthMax, (uint)size, (uint)heightSensor))
            {
                return false;
            }
            // Enable is recorded from the result, not the request, so a zone clamped to full
            // height reads back as disabled. The offset range is 0 to heightMax minus min.
            zone = new BandZone(0, size != heightMax, new Integer(heightMax - min, 0, inc, offset), new Integer(heightMax, min, inc, size));
            return true;
        }

        /// <summary>
        /// Callers pass every type the change can alter, so listeners can refresh them all from one
        /// event.
        /// </summary>
        void Changed(params EnumParamType[] types)
        {
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(types);
            }
        }

        #region 参数

        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // Reads the minimum, then the current exposure, then the maximum allowed at that
            // exposure, then the current rate with that maximum passed in. Any failure throws.
            if (!camera.GetFrameRateMin(out float min) || !camera.GetExpoTime(out uint exposure) || !camera.GetFrameRateMax(exposure, out float max) || !camera.GetFrameRate(max, out float value))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new AcquisitionFrameRate(max, min, value);
        }

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var ret = camera.SetFrameRate(frameRate);
            if (ret)
            {
                Changed(EnumParamType.AcquisitionFrameRate);
            }
            return ret;
        }

        public override ExposureTime GetExposureTime()
        {
            if (!camera.GetExpTimeRange(out uint min, out uint max, out _) || !camera.GetExpoTime(out uint value))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new ExposureTime(max, min, value);
        }

        public override bool SetExposureTime(float exposureTime)
        {
            // The uint cast truncates, so 1500.9 becomes 1500. The frame rate is reported too,
            // because its maximum is read from the exposure.
            var ret = camera.SetExpoTime((uint)exposureTime);
            if (ret)
            {
                Changed(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            }
            return ret;
        }

        public override Gain GetGain()
        {
            if (!camera.GetExpoAGainRange(out float min, out float max) || !camera.GetExpoAGain(out float value))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Gain(max, min, value);
        }

        public override bool SetGain(float gain)
        {
            var ret = camera.SetExpoAGain(gain);
            if (ret)
            {
                Changed(EnumParamType.Gain);
            }
            return ret;
        }

        public override ExposureMode GetExposureMode()
        {
            // The getter's success flag is not checked, and the three modes are always offered.
            camera.GetAutoExpoEnable(out EnumExposureMode mode);
            return new ExposureMode(new List<EnumExposureMode> { EnumExposureMode.Off, EnumExposureMode.Once, EnumExposureMode.Continuous }, mode);
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var ret = camera.SetAutoExpoEnable(exposureMode);
            if (ret)
            {
                Changed(EnumParamType.ExposureMode);
            }
            return ret;
        }

        public override PixelFormat GetPixelFormat()
        {
            // Both results are used whether or not the wrapper calls succeed.
            camera.GetPixelFormatSupportList(out List<EnumPixelFormat> list);
            camera.GetPixelFormat(out EnumPixelFormat format);
            return new PixelFormat(list, format);
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            var ret = camera.SetPixelFormat(pixelFormat);
            if (ret)
            {
                Changed(EnumParamType.PixelFormat);
            }
            return ret;
        }

        public override SampleBinning GetSampleBinning()
        {
            camera.GetHorizontalBinning(out EnumBinning binning, out List<EnumBinning> list);
            return new SampleBinning(list, binning);
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            return Binned(camera.SetHorizontalBinning((int)binning, null, null));
        }

        public override BandBinning GetBandBinning()
        {
            camera.GetVerticalBinning(out EnumBinning binning, out List<EnumBinning> list);
            return new BandBinning(list, binning);
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            return Binned(camera.SetVerticalBinning((int)binning, null, null));
        }

        /// <summary>
        /// One option bins both axes on some models, so after either binning is set the cached
        /// factors follow the camera and the ROI goes back to the full height at the new binning.
        /// </summary>
        bool Binned(bool ret)
        {
            // A failed set short-circuits, so nothing is re-read or reported. A failed re-read or
            // SetZone also returns false, though the binning itself has already changed.
            ret = ret && camera.GetHorizontalBinning(out _, out _) && camera.GetVerticalBinning(out _, out _) && SetZone(false, 0, 0);
            if (ret)
            {
                // Sizes, ROI, wavelengths and frame rate are all reported, because rebinning and
                // resetting the zone change them.
                Changed(EnumParamType.SampleBinning, EnumParamType.BandBinning, EnumParamType.Samples, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.Wavelength, EnumParamType.AcquisitionFrameRate);
            }
            return ret;
        }

        public override Samples GetSamples()
        {
            if (!camera.GetSensorSize(out _, out int widthMax, out _, out _, out _, out _, out _) || !camera.GetSize(out int width, out _))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // Samples has step 1, min 1 and max equal to the sensor width, while Value is the
            // current width.
            return new Samples(1, (uint)widthMax, 1, (uint)width);
        }

        public override Bands GetBands()
        {
            if (!camera.GetSensorSize(out _, out _, out _, out _, out int heightMax, out _, out _) || !camera.GetSize(out _, out int height))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // Uses the wrapper's height step and minimum, the same limits SetZone applies.
            return new Bands((uint)camera.HeightInc, (uint)heightMax, (uint)camera.HeightMin, (uint)height);
        }

        public override BandROI GetBandROI()
        {
            // Returns a copy with new Integer objects, so editing the result leaves the cached
            // zone untouched; changes go through SetBandROI.
            return new BandROI(new List<BandZone> { new BandZone(0, zone.Enable, new Integer(zone.Offset.Max, zone.Offset.Min, zone.Offset.Inc, zone.Offset.Value), new Integer(zone.Size.Max, zone.Size.Min, zone.Size.Inc, zone.Size.Value)) });
        }

        public override bool SetBandROI(BandZone bandZone)
        {
            // Only zone 0 exists. Any other index throws instead of returning false.
            if (bandZone.Index != 0)
            {
                throw new ArgumentException("Zone index error");
            }
            // SetZone clamps the values, so what is stored may differ from the request; GetBandROI
            // shows the result.
            var ret = SetZone(bandZone.Enable, bandZone.Offset.Value, bandZone.Size.Value);
            if (ret)
            {
                Changed(EnumParamType.Wavelength, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate);
            }
            return ret;
        }

        /// <summary>
        /// Trigger option 0 runs free; Line1 is the external trigger (2).
        /// </summary>
        public override TriggerMode GetTriggerMode()
        {
            if (!camera.GetTrigger(out int trigger))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // Any nonzero option reads back as Line1.
            return new TriggerMode(new List<EnumTriggerMode> { EnumTriggerMode.Off, EnumTriggerMode.Line1 }, trigger == 0 ? EnumTriggerMode.Off : EnumTriggerMode.Line1);
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            var ret = camera.SetTrigger(triggerMode == EnumTriggerMode.Off ? 0 : 2);
            if (ret)
            {
                Changed(EnumParamType.TriggerMode);
            }
            return ret;
        }

        public override TriggerActivation GetTriggerActivation()
        {
            camera.GetInputActivation(out int activation);
            // The raw device value is cast straight to the enum, so the enum's numbers must match
            // the device's activation codes.
            return new TriggerActivation(new List<EnumTriggerActivation> { EnumTriggerActivation.RisingEdge, EnumTriggerActivation.FallingEdge, EnumTriggerActivation.LevelHigh, EnumTriggerActivation.LevelLow }, (EnumTriggerActivation)activation);
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var ret = camera.SetInputActivation((int)triggerActivation);
            if (ret)
            {
                Changed(EnumParamType.TriggerActivation);
            }
            return ret;
        }

        public override SampleDirection GetSampleDirection()
        {
            camera.GetHFlip(out bool flip);
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, flip ? EnumDirection.Reverse : EnumDirection.Original);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var ret = camera.SetHFlip(direction == EnumDirection.Reverse);
            if (ret)
            {
                Changed(EnumParamType.SampleDirection);
            }
            return ret;
        }

        public override BandDirection GetBandDirection()
        {
            camera.GetVFlip(out bool flip);
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, flip ? EnumDirection.Reverse : EnumDirection.Original);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var ret = camera.SetVFlip(direction == EnumDirection.Reverse);
            if (ret)
            {
                // Wavelength is reported with BandDirection, because flipping the band axis
                // changes which band each row holds.
                Changed(EnumParamType.Wavelength, EnumParamType.BandDirection);
            }
            return ret;
        }

        /// <summary>
        /// Not supported: it returns false without calling the device.
        /// </summary>
        public override bool SoftwareTrigger() => false;

        #endregion
    }
}
