/*
 * Implements Camera once for every SDK that exposes named features, leaving only device access to
 * subclasses. OpenCamera opens the device, forces trigger off and a full band zone, then hands
 * over to the base. StartGrab caches the pixel format, starts acquisition and launches a
 * background thread that polls frames and raises GrabedData. StopGrab ends that thread before
 * stopping acquisition. Setters report the parameter types they touched through ParamChanged; the
 * grab thread shares _threadFlag and pixelFormat with the caller's thread.
 */
using Cameras.Parms;
using Cameras.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cameras
{
    /// <summary>
    /// Base of the drivers whose SDK sets the camera through named features: ExposureTime (µs),
    /// Gain (dB) and AcquisitionFrameRate as floats; ExposureAuto, PixelFormat, BinningHorizontal,
    /// BinningVertical, TriggerMode (Off, On) and TriggerActivation as enumerations; Width, Height,
    /// OffsetY, ReverseX and ReverseY as integers. The band ROI is one zone of rows inside the
    /// file's band range, and frames are polled on a grab thread.
    /// </summary>
    public abstract class FeatureCamera : Camera
    {
        /// <summary>
        /// Set by StartGrab and cleared by StopGrab; the loop checks it again after each poll, so a
        /// frame fetched during shutdown is dropped.
        /// </summary>
        bool _threadFlag;
        /// <summary>
        /// One thread per grab session; StopGrab joins it before stopping the device.
        /// </summary>
        Thread _grabThread;
        /// <summary>
        /// Read once at StartGrab and stamped on every frame; SetPixelFormat is refused while
        /// grabbing, so this value stays current.
        /// </summary>
        EnumPixelFormat pixelFormat;

        protected FeatureCamera(ICameraInfo info, BrireToInf inf) : base(info, inf)
        {
        }

        public override event ConnectionLostEvent ConnectionLost;
        public override event GrabedDataEvent GrabedData;
        public override event ParamChangedEvent ParamChanged;

        protected abstract bool Open();
        protected abstract void Close();
        protected abstract bool Start();
        protected abstract bool Stop();
        protected abstract bool Execute(string command);

        /// <summary>
        /// The next frame, or null when none comes within the timeout.
        /// </summary>
        protected abstract byte[] GetFrame(int timeout, out int width, out int height);
        /// <summary>
        /// Each feature hook returns false on failure; min, max and inc are the camera's limits and
        /// step for the feature.
        /// </summary>
        protected abstract bool GetFloat(string name, out float value, out float min, out float max);
        protected abstract bool SetFloat(string name, float value);
        protected abstract bool GetInteger(string name, out int value, out int min, out int max, out int inc);
        protected abstract bool SetInteger(string name, int value);
        /// <summary>
        /// entries are the values the feature accepts; the getters here parse them with the same
        /// parser as the current value.
        /// </summary>
        protected abstract bool GetEnum(string name, out string value, out string[] entries);
        protected abstract bool SetEnum(string name, string value);

        public override void OpenCamera(params IBaseParam[] param)
        {
            if (IsOpen)
            {
                return;
            }
            if (!Open())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            // Trigger is forced off and the band zone reset to the full range before the base
            // applies the given parameters; on failure the device is closed so it is not left half
            // set up.
            if (!SetEnum("TriggerMode", "Off") || !SetZone(false, 0, 0))
            {
                Close();
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }
            base.OpenCamera(param);
        }

        public override void CloseCamera()
        {
            // Stopping first ends the grab thread, so it never polls a closed device; StopGrab
            // does nothing when not grabbing.
            StopGrab();
            Close();
            base.CloseCamera();
        }

        public override void StartGrab()
        {
            // Calls made before opening, or while already grabbing, are ignored.
            if (!IsOpen || IsGrab)
            {
                return;
            }
            try
            {
                if (Inf.FixedWavelengths?.Length > 0)
                {
                    GetWavelength();
                }
                // Throws when the pixel format query fails, and the catch below wraps that like
                // any other failure.
                pixelFormat = GetPixelFormat().Value;
                if (!Start())
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
                }
                // The flag is set before the thread starts, so the loop does not exit on its first
                // check.
                _threadFlag = true;
                _grabThread = new Thread(OnGetGrabData) { IsBackground = true };
                _grabThread.Start();
                base.StartGrab();
            }
            catch (Exception ex)
            {
                // Every failure, including the Start failure thrown above, is rethrown as 开始采集失败
                // with the original as the inner exception.
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), ex);
            }
        }

        public override void StopGrab()
        {
            if (!IsOpen || !IsGrab)
            {
                return;
            }
            // The flag is cleared and the thread joined first: the loop exits within one 100 ms
            // frame timeout plus any handler time, and only then is acquisition stopped.
            _threadFlag = false;
            _grabThread.Join();
            if (!Stop())
            {
                // The exception leaves before base.StopGrab runs, even though the thread has
                // already ended.
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败));
            }
            base.StopGrab();
        }

        void OnGetGrabData()
        {
            while (_threadFlag)
            {
                // The 100 ms timeout limits how long the loop goes without checking the flag when
                // no frames arrive.
                var data = GetFrame(100, out int width, out int height);
                if (data == null || !_threadFlag)
                {
                    continue;
                }
                // Frame width becomes the sample count and height the band count, because rows are
                // bands.
                var grabData = new GrabData { Samples = width, Bands = height, Milliseconds = GrabTime, PixelFormat = pixelFormat, Values = data };
                if (FixedWaveIndexs?.Length > 0)
                {
                    GrabDataHandler.KeepBands(grabData, FixedWaveIndexs);
                }
                // Handlers run on the grab thread and delay the next poll until they return.
                GrabedData?.Invoke(grabData);
            }
        }

        public override bool SoftwareTrigger()
        {
            // Returns false without touching the camera when not grabbing.
            return IsGrab && Execute("TriggerSoftware");
        }

        void Changed(bool ret, params EnumParamType[] types)
        {
            // Only successful setters notify, and only while SyncParamChanged is on.
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(types);
            }
        }

        /// <summary>
        /// The rows a zone may use: the file's band range at the current band binning, rounded down
        /// to the Height step as GetWavelength rounds it, else the whole height.
        /// </summary>
        void BandRange(out int origin, out int max, out int min, out int inc)
        {
            // min, max and inc come from the Height feature; without a band range in the file,
            // origin stays 0 and max is the sensor's full height.
            GetInteger("Height", out _, out min, out max, out inc);
            GetEnum("BinningVertical", out string binning, out _);
            origin = 0;
            if (Inf.GetBandNumber() > 0)
            {
                // For example, start 101, count 250 and inc 4 give origin 100 and max 248; binning
                // text such as 2 is parsed as an int.
                origin = Inf.GetBandStart(int.Parse(binning));
                max = Inf.GetBandNumber(int.Parse(binning));
                origin -= origin % inc;
                max -= max % inc;
            }
        }

        /// <summary>
        /// Writes the one band zone, clamped to the band range and its step; a disabled zone is the
        /// whole range.
        /// </summary>
        bool SetZone(bool enable, int offset, int size)
        {
            BandRange(out int origin, out int max, out int min, out int inc);
            // For example, with the zone enabled, size 130, inc 4, min 8 and max 248: the size
            // rounds to 128, and offset 200 is clamped to 248 - 128 = 120, then rounded down to a
            // multiple of inc.
            size = enable ? Math.Min(max, Math.Max(min, size - size % inc)) : max;
            offset = enable ? Math.Max(0, Math.Min(offset, max - size)) : 0;
            offset -= offset % inc;
            // The third out is the Width maximum, so width is restored to the full width allowed
            // at the current horizontal binning.
            GetInteger("Width", out _, out _, out int width, out _);
            // OffsetY goes to 0 first so a larger Height fits the sensor; the real offset, origin
            // plus zone offset, is written last, once the height is set, and && stops at the first
            // failed write.
            return SetInteger("OffsetY", 0) && SetInteger("Width", width) && SetInteger("Height", size) && SetInteger("OffsetY", origin + offset);
        }

        RangeParam Float(string name, Func<float, float, float, RangeParam> create)
        {
            if (!GetFloat(name, out float value, out float min, out float max))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // Factories receive max, min and value in that order.
            return create(max, min, value);
        }

        List<T> Entries<T>(string name, Func<string, T> parse, out T value)
        {
            if (!GetEnum(name, out string current, out string[] entries))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // The current value and every entry use the same parser, so one entry that fails to
            // parse makes the whole getter throw.
            value = parse(current);
            return entries.Select(parse).ToList();
        }

        /// <summary>
        /// Text 2 gives Binning2; non-numeric text throws FormatException, and an unlisted number
        /// such as 3 casts to an unnamed value.
        /// </summary>
        static EnumBinning Binning(string value) => (EnumBinning)int.Parse(value);

        static EnumTriggerMode Trigger(string value) => value == "Off" ? EnumTriggerMode.Off : EnumTriggerMode.Line1;

        EnumDirection Direction(string name)
        {
            // The hook's result is ignored; a value of 1 means reversed, and anything else means
            // original.
            GetInteger(name, out int reverse, out _, out _, out _);
            return reverse == 1 ? EnumDirection.Reverse : EnumDirection.Original;
        }

        #region 参数

        public override AcquisitionFrameRate GetAcquisitionFrameRate() => (AcquisitionFrameRate)Float("AcquisitionFrameRate", (max, min, value) => new AcquisitionFrameRate(max, min, value));

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var ret = SetFloat("AcquisitionFrameRate", frameRate);
            Changed(ret, EnumParamType.AcquisitionFrameRate);
            return ret;
        }

        public override ExposureTime GetExposureTime() => (ExposureTime)Float("ExposureTime", (max, min, value) => new ExposureTime(max, min, value));

        public override bool SetExposureTime(float exposureTime)
        {
            var ret = SetFloat("ExposureTime", exposureTime);
            // AcquisitionFrameRate is reported too, so listeners read it again after an exposure
            // change.
            Changed(ret, EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            return ret;
        }

        public override Gain GetGain() => (Gain)Float("Gain", (max, min, value) => new Gain(max, min, value));

        public override bool SetGain(float gain)
        {
            var ret = SetFloat("Gain", gain);
            Changed(ret, EnumParamType.Gain);
            return ret;
        }

        public override ExposureMode GetExposureMode()
        {
            var list = Entries("ExposureAuto", Enum.Parse<EnumExposureMode>, out var value);
            return new ExposureMode(list, value);
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var ret = SetEnum("ExposureAuto", exposureMode.ToString());
            Changed(ret, EnumParamType.ExposureMode);
            return ret;
        }

        public override PixelFormat GetPixelFormat()
        {
            var list = Entries("PixelFormat", Enum.Parse<EnumPixelFormat>, out var value);
            return new PixelFormat(list, value);
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Refused while grabbing, returning false with no event, because frames carry the
            // format cached at StartGrab.
            var ret = !IsGrab && SetEnum("PixelFormat", pixelFormat.ToString());
            Changed(ret, EnumParamType.PixelFormat);
            return ret;
        }

        public override SampleBinning GetSampleBinning()
        {
            var list = Entries("BinningHorizontal", Binning, out var value);
            return new SampleBinning(list, value);
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            // After the binning write, the band zone is reset and Width restored to its new
            // maximum; a failed binning write skips the reset.
            var ret = SetEnum("BinningHorizontal", ((int)binning).ToString()) && SetZone(false, 0, 0);
            Changed(ret, EnumParamType.SampleBinning, EnumParamType.Samples, EnumParamType.AcquisitionFrameRate);
            return ret;
        }

        public override BandBinning GetBandBinning()
        {
            var list = Entries("BinningVertical", Binning, out var value);
            return new BandBinning(list, value);
        }

        /// <summary>
        /// The band zone goes back to the whole band range at the new binning.
        /// </summary>
        public override bool SetBandBinning(EnumBinning binning)
        {
            // Wavelength, Bands and BandROI are reported because BandRange depends on the vertical
            // binning.
            var ret = SetEnum("BinningVertical", ((int)binning).ToString()) && SetZone(false, 0, 0);
            Changed(ret, EnumParamType.Wavelength, EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate);
            return ret;
        }

        public override Samples GetSamples()
        {
            if (!GetInteger("Width", out int value, out int min, out int max, out int inc))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Samples((uint)inc, (uint)max, (uint)min, (uint)value);
        }

        public override Bands GetBands()
        {
            // The limits come from the file's band range, but the value is the camera's current
            // Height.
            BandRange(out _, out int max, out int min, out int inc);
            if (!GetInteger("Height", out int value, out _, out _, out _))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Bands((uint)inc, (uint)max, (uint)min, (uint)value);
        }

        public override BandROI GetBandROI()
        {
            BandRange(out int origin, out int max, out int min, out int inc);
            GetInteger("OffsetY", out int offset, out _, out _, out _);
            GetInteger("Height", out int size, out _, out _, out _);
            // The zone counts as enabled whenever its height differs from the range maximum, and
            // its offset is given relative to origin; for example, origin 100, OffsetY 220, Height
            // 128 and max 248 give offset 120, size 128, enabled.
            return new BandROI(new List<BandZone> { new BandZone(0, size != max, new Integer(max - min, 0, inc, offset - origin), new Integer(max, min, inc, size)) });
        }

        public override bool SetBandROI(BandZone bandZone)
        {
            if (bandZone.Index != 0)
            {
                throw new ArgumentException("Zone index error");
            }
            // Refused while grabbing, returning false with no event.
            var ret = !IsGrab && SetZone(bandZone.Enable, bandZone.Offset.Value, bandZone.Size.Value);
            Changed(ret, EnumParamType.Wavelength, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate);
            return ret;
        }

        /// <summary>
        /// Line1 is the camera's trigger mode On.
        /// </summary>
        public override TriggerMode GetTriggerMode()
        {
            var list = Entries("TriggerMode", Trigger, out var value);
            return new TriggerMode(list, value);
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // Line1 is written as On, so GetTriggerMode reads it back as Line1.
            var ret = SetEnum("TriggerMode", triggerMode == EnumTriggerMode.Off ? "Off" : "On");
            Changed(ret, EnumParamType.TriggerMode);
            return ret;
        }

        public override TriggerActivation GetTriggerActivation()
        {
            var list = Entries("TriggerActivation", Enum.Parse<EnumTriggerActivation>, out var value);
            return new TriggerActivation(list, value);
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var ret = SetEnum("TriggerActivation", triggerActivation.ToString());
            Changed(ret, EnumParamType.TriggerActivation);
            return ret;
        }

        public override SampleDirection GetSampleDirection()
        {
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, Direction("ReverseX"));
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            // Reverse writes 1; Original, which equals Forward, writes 0.
            var ret = SetInteger("ReverseX", direction == EnumDirection.Reverse ? 1 : 0);
            Changed(ret, EnumParamType.SampleDirection);
            return ret;
        }

        public override BandDirection GetBandDirection()
        {
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, Direction("ReverseY"));
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var ret = SetInteger("ReverseY", direction == EnumDirection.Reverse ? 1 : 0);
            // Wavelength is reported because flipping the rows changes which row holds which band.
            Changed(ret, EnumParamType.Wavelength, EnumParamType.BandDirection);
            return ret;
        }

        #endregion
    }
}
