/*
 * Controls a spectral camera through a command wrapper object, where frame rows are bands and
 * columns are samples. OpenCamera initialises the driver, opens the device by index, resets
 * binning and trigger, and widens ROI slot 0 to the full height. StartGrab starts the device and a
 * background thread that copies each frame and raises GrabedData; StopGrab clears the loop flag,
 * stops the device and joins that thread. Getters read a current value plus its range or choices
 * from the wrapper. Setters push a value and, when SyncParamChanged is set, raise ParamChanged
 * listing every parameter type that listeners should re-read. Band ROIs are cached in zones on
 * first read and merged into hardware ROI slots by SetBandROI.
 */
using Cameras.Parms;
using Cameras.Zenlano.Entitys;
using Cameras.Zenlano.Expands;
using Cameras.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cameras.Zenlano
{
    /// <summary>
    /// Camera driver for the Zenlano line-scan device; every hardware call goes through the
    /// command wrapper, and band ROI state is cached in zones.
    /// </summary>
    public class ZenlanoCamera : Camera
    {
        /// <summary>
        /// Passed to the base and to the wrapper; its FixedWavelengths decide whether StartGrab
        /// reads wavelengths.
        /// </summary>
        readonly BrireToInf inf;
        /// <summary>
        /// Cast with as, so it is null when senser is another info type; OpenCamera reads
        /// DeviceIndex from it.
        /// </summary>
        ZenlanoCameraInfo cameraInfo;//相机信息
        /// <summary>
        /// Loop condition of the grab thread: StartGrab sets it true before starting the thread and
        /// StopGrab sets it false before joining.
        /// </summary>
        bool _threadFlag;
        Thread _grabThread;
        ZenlanoCameraCmdExtern camera;
        /// <summary>
        /// Per-slot band ROI cache, filled lazily by GetBandROI; SetBandROI rewrites only the entry
        /// whose index it was given, and only after all hardware writes succeed.
        /// </summary>
        List<BandZone> zones = new List<BandZone>();
        public ZenlanoCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            this.inf = inf;
            this.cameraInfo = senser as ZenlanoCameraInfo;
            camera = new ZenlanoCameraCmdExtern(inf);
        }
        public override event ConnectionLostEvent ConnectionLost;
        public override event GrabedDataEvent GrabedData;
        public override event ParamChangedEvent ParamChanged;

        /// <summary>
        /// Returns at once when already open; otherwise every step must report success, and the
        /// base marks the camera open only after the last one.
        /// </summary>
        public override void OpenCamera(params IBaseParam[] param)
        {
            if (IsOpen)
            {
                return;
            }
            Console.WriteLine("Init");
            // Init failure throws before the try block, so no close or uninit runs for it.
            if (!camera.Init())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }
            // A failed step closes the device and the driver again before the exception goes on.
            try
            {
                Console.WriteLine("OpenDevice");
                if (!camera.OpenDevice(cameraInfo.DeviceIndex))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                // Sum binning, 1x1 on both axes and trigger off are forced on every open, so the
                // device starts from the same settings each time.
                Console.WriteLine("SetBinningMode");
                if (!camera.SetBinningMode(ZenlanoCam_BinningMode.binningSum))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                Console.WriteLine("SetTriggerEnable");
                if (!camera.SetTriggerEnable(false))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                Console.WriteLine("SetSampleBinning");
                if (!camera.SetSampleBinning(EnumBinning.Binning1))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                Console.WriteLine("SetBandBinning");
                if (!camera.SetBandBinning(EnumBinning.Binning1))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                //先获取高度最大值
                //再把ROI设置为最大值
                Console.WriteLine("GetHeightMax");
                // The result of this read is not checked; top is the first row of the full height
                // and becomes the absolute start of slot 0.
                camera.GetHeightMax(out int top, out int height, out int min, out int inc);
                Console.WriteLine($"SetRoi e y{top} height{height}");
                if (!camera.SetRoi(0, true, top, height))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                Console.WriteLine("OpenCamera  Ok ");
                base.OpenCamera(param);
            }
            catch
            {
                // Undoes the open and the init before the original exception is rethrown
                // unchanged.
                camera.CloseDevice();
                camera.UnInit();
                throw;
            }
        }
        /// <summary>
        /// Does not check IsOpen and does not touch the grab flag or thread; only StopGrab ends the
        /// grab loop.
        /// </summary>
        public override void CloseCamera()
        {
            camera.CloseDevice();
            camera.UnInit();
            base.CloseCamera();
        }
        /// <summary>
        /// No-op when closed or already grabbing.
        /// </summary>
        public override void StartGrab()
        {
            if (!IsOpen || IsGrab)
            {
                return;
            }
            // The device is started before the thread exists, so the loop's first GetImageData
            // call runs against a started device; this failure is thrown without the wrapping
            // below.
            if (!camera.StartDevice())
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            try
            {
                // Wavelengths are read only when fixed wavelengths are configured; the grab loop
                // separately checks FixedWaveIndexs.
                if (inf?.FixedWavelengths?.Length > 0)
                {
                    GetWavelength();
                }
                _threadFlag = true;
                _grabThread = new Thread(OnGetGrabData);
                // A background thread does not keep the process alive on exit.
                _grabThread.IsBackground = true;
                _grabThread.Priority = ThreadPriority.Highest;
                _grabThread.Start();
                base.StartGrab();
            }
            catch (Exception ex)
            {
                // Any failure in this block is wrapped with the original as inner exception.
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), ex);
            }

        }
        /// <summary>
        /// The flag is cleared first, the device stopped next, and Join then blocks until the loop
        /// sees the flag before the base marks grabbing as stopped.
        /// </summary>
        public override void StopGrab()
        {
            if (!IsOpen || !IsGrab)
            {
                return;
            }
            try
            {
                _threadFlag = false;
                camera.StopDevice();
                _grabThread.Join();
                base.StopGrab();
            }
            catch (Exception ex)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败), ex);
            }
        }
        /// <summary>
        /// Width and height are read once when the thread starts, so every buffer in this run has
        /// the same size. Example: width 1024, height 200 gives 1024*200*2 = 409600 bytes, two
        /// bytes per Mono12 pixel. A zero pointer skips the iteration and the loop polls again.
        /// </summary>
        void OnGetGrabData()
        {
            camera.GetWidth(out int width);
            camera.GetHeight(out int height);
            while (_threadFlag)
            {
                IntPtr data = camera.GetImageData();
                if (data != IntPtr.Zero)
                {
                    byte[] buffer = new byte[width * height * 2];
                    Marshal.Copy(data, buffer, 0, buffer.Length);
                    GrabData grabData = new GrabData
                    {
                        Bands = height,
                        Samples = width,
                        Milliseconds = GrabTime,
                        PixelFormat = EnumPixelFormat.Mono12,
                        Values = buffer,
                    };
                    // When band indexes are fixed, the frame is cut down to those bands before it
                    // is delivered.
                    if (FixedWaveIndexs?.Length > 0)
                    {
                        GrabDataHandler.KeepBands(grabData, FixedWaveIndexs);
                    }
                    // Handlers run on the grab thread.
                    GrabedData?.Invoke(grabData);
                }
            }
        }
        #region 参数


        /// <summary>
        /// The read value is clamped into the reported range; GetFpsRange returns max before min.
        /// Example: value 120 with range 1..100 yields 100.
        /// </summary>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            bool ret;
            ret = camera.GetFps(out float value);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            ret = camera.GetFpsRange(out float max, out float min);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            value = Math.Max(Math.Min(value, max), min);
            return new AcquisitionFrameRate(max, min, value);
        }

        /// <summary>
        /// The read result is not checked, and the offered modes are fixed to Off and Continuous
        /// whatever the device supports.
        /// </summary>
        public override ExposureMode GetExposureMode()
        {
            camera.GetExposureMode(out EnumExposureMode mode);
            List<EnumExposureMode> list = new List<EnumExposureMode>(){
                 EnumExposureMode.Off,
                EnumExposureMode.Continuous,
            };
            return new ExposureMode(list, mode);
        }

        public override ExposureTime GetExposureTime()
        {
            bool ret;
            ret = camera.GetExposureTime(out float value);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            ret = camera.GetExposureTimeRange(out float max, out float min);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            value = Math.Max(Math.Min(value, max), min);
            return new ExposureTime(max, min, value);
        }

        /// <summary>
        /// Unlike frame rate and exposure time, the gain value is returned as read, without
        /// clamping into its range.
        /// </summary>
        public override Gain GetGain()
        {
            bool ret;
            ret = camera.GetGain(out int value);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            ret = camera.GetGainRange(out int max, out int min);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Gain(max, min, value);
        }

        /// <summary>
        /// The return values of both reads are ignored.
        /// </summary>
        public override PixelFormat GetPixelFormat()
        {
            camera.GetPixelFormats(out List<EnumPixelFormat> list);
            camera.GetPixelFormat(out EnumPixelFormat format);
            return new PixelFormat(list, format);
        }

        public override SampleBinning GetSampleBinning()
        {
            camera.GetSampleBinnings(out List<EnumBinning> list);
            camera.GetSampleBinning(out EnumBinning current);
            return new SampleBinning(list, current);
        }

        /// <summary>
        /// The width offset x is not used; the ints are cast to uint and passed in inc, max, min,
        /// current order.
        /// </summary>
        public override Samples GetSamples()
        {
            var ret = camera.GetWidthMax(out int x, out int max, out int min, out int inc);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            ret = camera.GetWidth(out int w);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Samples((uint)inc, (uint)max, (uint)min, (uint)w);
        }

        public override BandBinning GetBandBinning()
        {
            camera.GetBandBinnings(out List<EnumBinning> list);
            camera.GetBandBinning(out EnumBinning current);
            return new BandBinning(list, current);
        }
        public override Bands GetBands()
        {
            var ret = camera.GetHeightMax(out int x, out int max, out int min, out int inc);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            ret = camera.GetHeight(out int h);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Bands((uint)inc, (uint)max, (uint)min, (uint)h);
        }
        /// <summary>
        /// Fills the cache on the first call only. valueMax is the largest offset that still leaves
        /// room for the minimum size; e.g. max 300, min 4 gives offsets 0..296. A slot counts as a
        /// user zone only when enabled and its size is not the full height; any other slot is
        /// cached as disabled with offset 0 and size max.
        /// </summary>
        public override BandROI GetBandROI()
        {
            if (zones.Count == 0)
            {
                //先获取ROI 个数
                camera.GetRoiNum(out int n);
                //获取最大 offset
                camera.GetHeightMax(out int x, out int max, out int min, out int inc);
                int valueMax = max - Math.Max(0, min);
                for (int i = 0; i < n; i++)
                {
                    camera.GetRoi(i, out bool enable, out int l, out int r);
                    if (enable && r != max)
                    {
                        zones.Add(new BandZone(i, enable, new Integer(valueMax, 0, inc, l), new Integer(max, min, inc, r)));
                    }
                    else
                    {
                        zones.Add(new BandZone(i, false, new Integer(valueMax, 0, inc, 0), new Integer(max, min, inc, max)));
                    }
                }
            }
            // Returns copies, so callers editing the result do not change the cache.
            var list = new List<BandZone>();
            foreach (var item in zones)
            {
                list.Add(new BandZone(item.Index, item.Enable, new Integer(item.Offset.Max, item.Offset.Min, item.Offset.Inc, item.Offset.Value), new Integer(item.Size.Max, item.Size.Min, item.Size.Inc, item.Size.Value)));
            }
            return new BandROI(list);
        }

        public override TriggerActivation GetTriggerActivation()
        {
            camera.GetTriggerActivations(out List<EnumTriggerActivation> list);
            camera.GetTriggerActivation(out EnumTriggerActivation current);
            return new TriggerActivation(list, current);
        }

        /// <summary>
        /// An enabled trigger is reported as Line1 and a disabled one as Off; no other modes are
        /// offered.
        /// </summary>
        public override TriggerMode GetTriggerMode()
        {
            bool ret;
            ret = camera.GetTriggerEnable(out bool enable);
            if (!ret)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            var current = enable ? EnumTriggerMode.Line1 : EnumTriggerMode.Off;
            return new TriggerMode(new List<EnumTriggerMode>() { EnumTriggerMode.Off, EnumTriggerMode.Line1 }, current);
        }

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            bool ret = camera.SetFps(frameRate);
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var ret = camera.SetExposureMode(exposureMode);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.ExposureMode });
            }
            return ret;
        }

        public override bool SetExposureTime(float exposureTime)
        {
            bool ret = camera.SetExposureTime(exposureTime);
            if (SyncParamChanged)
            {
                // AcquisitionFrameRate is listed too, so listeners re-read it after an exposure
                // change.
                ParamChanged?.Invoke(new[] { EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }

        public override bool SetGain(float gain)
        {
            // The value is truncated to int, e.g. 3.7 becomes 3.
            bool ret = camera.SetGain((int)gain);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.Gain });
            }
            return ret;
        }

        /// <summary>
        /// Writes nothing to the device; returns true only when the requested format equals the
        /// current one.
        /// </summary>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            camera.GetPixelFormat(out EnumPixelFormat format);
            bool ret = pixelFormat == format;
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.PixelFormat });
            }
            return ret;
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            var ret = camera.SetSampleBinning(binning);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.SampleBinning, EnumParamType.Samples, EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            var ret = camera.SetBandBinning(binning);
            if (ret && SyncParamChanged)
            {
                // A band binning change is reported to five parameter types, wavelength, bands and
                // ROI among them.
                ParamChanged?.Invoke(new[] { EnumParamType.Wavelength, EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }
        /// <summary>
        /// Clamps the requested zone in place, merges it with the other enabled cached zones into
        /// non-overlapping spans, and writes those spans to the hardware slots in offset order.
        /// </summary>
        public override bool SetBandROI(BandZone zone)
        {
            // Fills the cache so the index lookup below can succeed.
            if (zones.Count == 0)
            {
                GetBandROI();
            }
            // An unknown index throws before anything is clamped or written.
            var band = zones.Find(i => i.Index == zone.Index) ?? throw new ArgumentException("Zone index error");
            camera.GetHeightMax(out int x, out int max, out int min, out int inc);
            // The offset is first capped so offset plus the still unrounded size fits in max; e.g.
            // offset 250, size 100, max 300 gives offset 200.
            zone.Offset.Value = Math.Min(zone.Offset.Value, max - zone.Size.Value);
            // Size is rounded down to Inc, then clamped to [Min, Max]; e.g. 103 with inc 4, min 4,
            // max 300 gives 100.
            zone.Size.Value -= zone.Size.Value % band.Size.Inc;
            zone.Size.Value = Math.Max(band.Size.Min, zone.Size.Value);
            zone.Size.Value = Math.Min(band.Size.Max, zone.Size.Value);
            zone.Offset.Value -= zone.Offset.Value % band.Offset.Inc;
            zone.Offset.Value = Math.Max(band.Offset.Min, zone.Offset.Value);
            zone.Offset.Value = Math.Min(band.Offset.Max, zone.Offset.Value);
            // A disabled zone becomes offset 0 and full height, which the cache update below
            // records as disabled because size equals max.
            if (!zone.Enable)
            {
                zone.Offset.Value = 0;
                zone.Size.Value = max;
            }

            // rois holds the spans to write: the edited zone first, then the other enabled cached
            // zones in index order.
            List<ROIEntity> rois = new List<ROIEntity>();
            if (zone.Enable) rois.Add(new ROIEntity { Offset = zone.Offset.Value, Size = zone.Size.Value });
            foreach (var temp in zones.Where(i => i.Enable && i.Index != zone.Index).OrderBy(i => i.Index))
            {
                // Spans [a, a+s) overlap when each starts before the other ends; spans that only
                // touch stay separate.
                var list = rois.FindAll(i => { return temp.Offset.Value < i.Offset + i.Size && temp.Offset.Value + temp.Size.Value > i.Offset; });
                if (list.Count > 0)
                {
                    list.Add(new ROIEntity { Offset = temp.Offset.Value, Size = temp.Size.Value });
                    // All overlapping spans are replaced by one covering span. Example: span
                    // 40..100 and zone offset 80 size 50 give end 130; with inc 4 it rounds up to
                    // 132, so the new span is offset 40, size 92.
                    var start = list.Min(i => i.Offset);
                    var end = list.Max(i => i.Offset + i.Size);
                    end += (band.Size.Inc - end % band.Size.Inc) % band.Size.Inc;
                    end = Math.Min(Math.Max(band.Size.Min, end), band.Size.Max);
                    start = start - start % band.Offset.Inc;
                    start = Math.Min(Math.Max(band.Offset.Min, start), band.Offset.Max);
                    // Removes every span lying wholly within start..end before the merged span is
                    // added.
                    rois.RemoveAll(i => i.Offset >= start && !(i.Offset + i.Size > end));
                    rois.Add(new ROIEntity { Offset = start, Size = end - start });
                }
                else
                {
                    rois.Add(new ROIEntity { Offset = temp.Offset.Value, Size = temp.Size.Value });
                }
            }
            bool ret = true;
            camera.GetRoiNum(out int num);
            // Slot i gets the i-th span by offset, shifted by x, the top row from GetHeightMax;
            // slots beyond the spans are disabled at full height, and only the first num spans are
            // written.
            var array = rois.OrderBy(i => i.Offset).ToArray();
            for (int i = 0; i < num; i++)
            {
                if (i < array.Length)
                {
                    // After the first failure, && skips every remaining SetRoi call.
                    ret = ret && camera.SetRoi(i, true, array[i].Offset + x, array[i].Size);
                }
                else
                {
                    ret = ret && camera.SetRoi(i, false, x, max);
                }
            }
            if (ret)
            {
                // Enable is recomputed from the final size, so a full-height zone is cached as
                // disabled.
                band.Enable = zone.Size.Value == max ? false : true;
                band.Offset.Value = zone.Offset.Value;
                band.Size.Value = zone.Size.Value;
            }
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.Wavelength, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            bool ret = camera.SetTriggerActivation(triggerActivation);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.TriggerActivation });
            }
            return ret;
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode) 
        {
            // Any mode other than Off enables the trigger.
            bool ret = camera.SetTriggerEnable(triggerMode == EnumTriggerMode.Off ? false : true);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.TriggerMode });
            }
            return ret;
        }
        #endregion

        public override SampleDirection GetSampleDirection()
        {
            camera.GetSampleDirection(out EnumDirection direction);
            // The offered directions are fixed to Original and Reverse.
            return new SampleDirection(new List<EnumDirection>() { EnumDirection.Original, EnumDirection.Reverse }, direction);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            bool ret = camera.SetSampleDirection(direction);
            if (ret && SyncParamChanged)
            {
                ParamChanged?.Invoke(new[] { EnumParamType.SampleDirection });
            }
            return ret;
        }

        public override BandDirection GetBandDirection()
        {
            camera.GetBandDirection(out EnumDirection direction);
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, direction);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            bool ret = camera.SetBandDirection(direction);
            if (ret && SyncParamChanged)
            {
                // Wavelength is listed too, so listeners re-read wavelengths after the band axis
                // is flipped.
                ParamChanged?.Invoke(new[] { EnumParamType.Wavelength, EnumParamType.BandDirection });
            }
            return ret;
        }

        /// <summary>
        /// Software trigger is not supported; this always returns false.
        /// </summary>
        public override bool SoftwareTrigger() => false;

    }
}
