/*
 * Defines the abstract base for a camera. It keeps the device description from a BrireToInf,
 * tracks open and grab state and raises the shared lifecycle events, while derived classes supply
 * the hardware getters and setters. OpenCamera adds default band and sample directions from the
 * description's reverse flags, sorts the parameters by type and applies each one through the
 * matching setter while SyncParamChanged is false. GetWavelength turns the calibration
 * coefficients into pixel and wavelength arrays, then either maps them onto a fixed grid and
 * stores the chosen indexes in FixedWaveIndexs, or cuts them by band start, band number and band
 * ROI. Finally it reverses both arrays when the band direction says so.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Cameras.Parms;
using Cameras.Tools;

namespace Cameras
{
    /// <summary>
    /// Derived classes must supply the data, connection-lost and parameter-changed events as well
    /// as all the abstract getters and setters.
    /// </summary>
    public abstract class Camera
    {
        /// <summary>
        /// 开始采集时间
        /// </summary>
        private long startGrabTime;

        /// <summary>
        /// 获取当前采集时间（毫秒）
        /// </summary>
        protected long GrabTime
        {
            get
            {
                // Milliseconds since the Unix epoch: the UTC instant recorded by StartGrab plus
                // the stopwatch's elapsed time, so timestamps advance at stopwatch precision
                // during one grab. After StopGrab resets the stopwatch, this returns startGrabTime
                // unchanged.
                return startGrabTime + stopwatch.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// 高精度计时器
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();


        /// <summary>
        /// 相机信息描述
        /// </summary>
        public CameraInfo Info { get; }

        /// <summary>
        /// 相机是否已开启
        /// </summary>
        public bool IsOpen { get; protected set; }

        /// <summary>
        /// 相机是否正在采集
        /// </summary>
        public bool IsGrab { get; protected set; }

        /// <summary>
        /// 相机固定波长索引
        /// </summary>
        protected int[] FixedWaveIndexs;

        /// <summary>
        /// 相机参数描述
        /// </summary>
        protected readonly BrireToInf Inf;

        /// <summary>
        /// 错误信息：错误代码的名称
        /// </summary>
        protected static readonly Func<EnumResultErrorCode, string> ResultErrorMessage = code => code.ToString();

        /// <summary>
        /// 相机开启
        /// </summary>
        public event CameraOpenedEvent CameraOpened;

        /// <summary>
        /// 相机关闭
        /// </summary>
        public event CameraClosedEvent CameraClosed;

        /// <summary>
        /// 相机开始采集图像
        /// </summary>
        public event GrabStartedEvent GrabStarted;

        /// <summary>
        /// 相机停止采集图像
        /// </summary>
        public event GrabStoppedEvent GrabStopped;

        /// <summary>
        /// 相机采集图像
        /// </summary>
        public abstract event GrabedDataEvent GrabedData;

        /// <summary>
        /// 相机意外断开
        /// </summary>
        public abstract event ConnectionLostEvent ConnectionLost;

        /// <summary>
        /// OpenCamera sets this to false while it applies a batch of parameters. A finally block
        /// sets it back to true, even when a setter throws.
        /// </summary>
        protected bool SyncParamChanged = true;
        /// <summary>
        /// 相机参数变化
        /// </summary>
        public abstract event ParamChangedEvent ParamChanged;

        /// <summary>
        /// 相机实体类
        /// </summary>
        /// <param name="info">相机信息</param>
        /// <param name="inf">相机描述</param>
        protected Camera(ICameraInfo info, BrireToInf inf)
        {
            // The description is required because Info and later calls such as GetWavelength read
            // it; a null raises ArgumentNullException, with the error code's name as its message.
            if (inf == null)
            {
                throw new ArgumentNullException(nameof(inf), ResultErrorMessage.Invoke(EnumResultErrorCode.未找到相机参数文件));
            }

            // Device code, model, instrument number and pixel size come from the description,
            // while sensor number, sensor type and connection method come from the enumerated
            // camera info.
            Info = new CameraInfo()
            {
                DeviceCode = inf.DeviceCode,
                DisplayModel = inf.DisplayModel,
                InstrumentSN = inf.InstrumentSN,
                PixelSize = inf.PixelSize,
                SensorSN = info.SensorSN,
                SensorType = info.SensorType,
                ConnectionMethod = info.ConnectionMethod,
            };
            Inf = inf;
        }

        /// <summary>
        /// 开启相机
        /// </summary>
        /// <param name="param"></param>
        public virtual void OpenCamera(params IBaseParam[] param)
        {
            // A null array skips all parameter handling, so no default directions are applied and
            // the camera is only marked open. An empty array, which is what a call with no
            // arguments passes, still gets the two default directions.
            if (param != null)
            {
                // Null entries are dropped before the direction checks.
                var list = param.Where(i => i != null).ToList();

                // A band direction supplied by the caller wins. Only when none is given is one
                // added from ReverseY: Reverse when the flag is set, Original otherwise.
                if (Inf.ReverseY)
                {
                    if (!list.Exists(i => i.ParamType == EnumParamType.BandDirection))
                    {
                        list.Add(new BandDirection()
                        {
                            Value = EnumDirection.Reverse,
                        });

                    }
                }
                else
                {
                    if (!list.Exists(i => i.ParamType == EnumParamType.BandDirection))
                    {
                        list.Add(new BandDirection()
                        {
                            Value = EnumDirection.Original,
                        });
                    }
                }

                // The sample direction follows the same rule, driven by ReverseX.
                if (Inf.ReverseX)
                {
                    if (!list.Exists(i => i.ParamType == EnumParamType.SampleDirection))
                    {
                        list.Add(new SampleDirection()
                        {
                            Value = EnumDirection.Reverse,
                        });
                    }
                }
                else
                {
                    if (!list.Exists(i => i.ParamType == EnumParamType.SampleDirection))
                    {
                        list.Add(new SampleDirection()
                        {
                            Value = EnumDirection.Original,
                        });
                    }
                }


                // Sorting by ParamType fixes the order in which the setters run, whatever order
                // the caller used. OrderBy is stable, so several entries of one type are applied
                // in the order they were passed.
                list = list.Where(i => i != null).OrderBy(i => i.ParamType).ToList();

                try
                {
                    SyncParamChanged = false;

                    foreach (var item in list)
                    {
                        if (item is AcquisitionFrameRate)
                        {
                            SetAcquisitionFrameRate(((AcquisitionFrameRate)item).Value);
                        }
                        else if (item is BandBinning)
                        {
                            // For a device with a fixed grid, a BandBinning item is passed over
                            // without an error.
                            if (Inf.FixedCount == 0)//定制化的不支持分辨率修改
                            {
                                SetBandBinning(((BandBinning)item).Value);
                            }
                        }
                        else if (item is BandROI)
                        {
                            // Only the enabled zones of a BandROI are applied, with one SetBandROI
                            // call each, in list order.
                            foreach (var bandZone in ((BandROI)item).BandZones.Where(i => i.Enable))
                            {
                                SetBandROI(bandZone);
                            }
                        }
                        else if (item is BandZone)
                        {
                            // A single BandZone is applied without any Enable check.
                            SetBandROI((BandZone)item);
                        }
                        else if (item is Bands)
                        {
                        }
                        else if (item is ExposureMode)
                        {
                            SetExposureMode(((ExposureMode)item).Value);
                        }
                        else if (item is ExposureTime)
                        {
                            SetExposureTime(((ExposureTime)item).Value);
                        }
                        else if (item is Gain)
                        {
                            SetGain(((Gain)item).Value);
                        }
                        else if (item is PixelFormat)
                        {
                            SetPixelFormat(((PixelFormat)item).Value);
                        }
                        else if (item is SampleBinning)
                        {
                            SetSampleBinning(((SampleBinning)item).Value);
                        }
                        else if (item is Samples)
                        {
                        }
                        else if (item is TriggerActivation)
                        {
                            SetTriggerActivation(((TriggerActivation)item).Value);
                        }
                        else if (item is TriggerMode)
                        {
                            SetTriggerMode(((TriggerMode)item).Value);
                        }
                        else if (item is BandDirection)
                        {
                            SetBandDirection(((BandDirection)item).Value);
                        }
                        else if (item is SampleDirection)
                        {
                            SetSampleDirection(((SampleDirection)item).Value);
                        }

                    }


                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    SyncParamChanged = true;
                }


            }

            // CameraOpened fires only on the change from closed to open, so calling OpenCamera
            // again to reapply parameters does not raise it a second time.
            var pre = IsOpen;
            IsOpen = true;
            if (!pre)
            {
                CameraOpened?.Invoke();
            }

        }

        public abstract bool SoftwareTrigger();

        /// <summary>
        /// 关闭相机
        /// </summary>
        public virtual void CloseCamera()
        {
            // Closing also clears IsGrab without raising GrabStopped, and CameraClosed fires only
            // if the camera was open.
            var pre = IsOpen;
            IsOpen = false;
            IsGrab = false;
            if (pre)
            {
                CameraClosed?.Invoke();
            }
        }

        /// <summary>
        /// 开始连续采集
        /// </summary>
        public virtual void StartGrab()
        {
            IsGrab = true;
            // The stopwatch is restarted together with the epoch time so that GrabTime counts from
            // this call.
            stopwatch.Restart();
            startGrabTime = (long)(DateTime.UtcNow.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalMilliseconds;
            // Unlike OpenCamera, StartGrab raises GrabStarted on every call, even when a grab is
            // already running.
            GrabStarted?.Invoke();
        }

        /// <summary>
        /// 停止采集
        /// </summary>
        public virtual void StopGrab()
        {
            IsGrab = false;
            // Reset stops the stopwatch and sets it to zero, so GrabTime stays at the start time
            // until the next StartGrab. GrabStopped is raised on every call.
            stopwatch.Reset();
            GrabStopped?.Invoke();
        }

        #region 属性
        /// <summary>
        /// 获取波长对象
        /// </summary>
        public virtual Wavelength GetWavelength()
        {
            // Both arrays stay null when there are no coefficients. A Wavelength built from the
            // nulls is still returned after the direction check.
            float[] wavelengths = null, pixels = null;
            if (Inf != null && Inf.Coefficients != null)
            {
                // The current band binning and band geometry are read from the hardware through
                // the derived class.
                var binning = GetBandBinning();

                var bands = GetBands();

                // Number of points to generate: the file's band count times its Binning, divided
                // by the current binning enum's integer value, or the camera's maximum band count
                // if that is larger. If that integer value is 4, Bands 300 at Binning 2 gives
                // 300*2/4 = 150, and with bands.Max 200 the result is 200.
                var number = Math.Max((int)(Inf.Bands * Inf.Binning) / (int)binning.Value, (int)bands.Max);

                pixels = WavelengthHandler.GetWaveLength(Inf.Bands, Inf.Coefficients, number);
                // The result of WavelengthHandler.GetWaveLength is kept as pixels and a ToArray
                // copy as wavelengths, so later steps can rewrite the two separately.
                wavelengths = pixels.ToArray();

                //定制化的需要排位
                if (Inf.FixedWavelengths != null && Inf.FixedWavelengths.Length > 0)
                {
                    // An explicit list from the file takes precedence over the device codes.
                    // GetFixedWavelengths can replace both arrays through its ref parameters, and
                    // its returned indexes are stored in FixedWaveIndexs.
                    FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, Inf.FixedWavelengths);

                }
                else
                {
                    // These model codes use a built-in fixed grid of count, step and start (for
                    // example 30 bands, 20 apart, from 400); this list must match the counts in
                    // BrireToInf.FixedCount.
                    switch (Inf.DeviceCode)
                    {
                        case 5030:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 30, 20, 400);
                            break;
                        case 5060:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 60, 10, 400);
                            break;
                        case 5090:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 90, 6.66f, 400);
                            break;
                        case 50120:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 120, 5, 400);
                            break;
                        case 50150:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 150, 4, 400);
                            break;
                        case 50180:
                            FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 180, 3.33f, 400);
                            break;
                        default:
                            // Only devices without a fixed grid reach this branch. When the file
                            // sets a band number, the arrays are cut to the window it describes,
                            // rescaled to the current binning.
                            if (Inf.GetBandNumber() > 0)
                            {
                                // Start and count are both rounded down to a multiple of the
                                // camera's band increment. For example, start 103 and number 250
                                // with Inc 4 become 100 and 248, so the window covers elements 100
                                // to 347.
                                var start = Inf.GetBandStart((int)binning.Value) - Inf.GetBandStart((int)binning.Value) % (int)bands.Inc;
                                var bandNumber = Inf.GetBandNumber((int)binning.Value) - Inf.GetBandNumber((int)binning.Value) % (int)bands.Inc;

                                // Skip and Take clip to the array length, so a window past the end
                                // yields fewer elements, or none, instead of an error.
                                wavelengths = wavelengths.Skip(start).Take(bandNumber).ToArray();
                                pixels = pixels.Skip(start).Take(bandNumber).ToArray();
                            }

                            //正常的需要ROI变化
                            var bandRoi = GetBandROI();
                            wavelengths = WavelengthHandler.WaveLengthROI(wavelengths, bandRoi.BandZones);//有波段ROI时需要截取
                            break;
                    }
                }

            }

            // Direction is applied after all cutting; the null-conditional Reverse keeps null
            // arrays null when no coefficients were present.
            var direction = GetBandDirection();
            if (direction.Value == EnumDirection.Reverse)
            {
                pixels = pixels?.Reverse().ToArray();
                wavelengths = wavelengths?.Reverse().ToArray();
            }

            return new Wavelength(pixels, wavelengths);
        }

        /// <summary>
        /// 获取采集帧率
        /// </summary>
        public abstract AcquisitionFrameRate GetAcquisitionFrameRate();

        /// <summary>
        /// 设置采集帧率
        /// </summary>
        public abstract bool SetAcquisitionFrameRate(float frameRate);

        /// <summary>
        /// 获取积分时间
        /// </summary>
        public abstract ExposureTime GetExposureTime();

        /// <summary>
        /// 设置积分时间
        /// </summary>
        public abstract bool SetExposureTime(float exposureTime);

        /// <summary>
        /// 获取像素合并
        /// </summary>
        public abstract SampleBinning GetSampleBinning();

        /// <summary>
        /// 设置像素合并
        /// </summary>
        public abstract bool SetSampleBinning(EnumBinning binning);

        /// <summary>
        /// 获取分辨率
        /// </summary>
        public abstract BandBinning GetBandBinning();

        /// <summary>
        /// 设置分辨率
        /// </summary>
        public abstract bool SetBandBinning(EnumBinning binning);

        /// <summary>
        /// 获取像素格式
        /// </summary>
        public abstract PixelFormat GetPixelFormat();

        /// <summary>
        /// 设置像素格式
        /// </summary>
        public abstract bool SetPixelFormat(EnumPixelFormat pixelFormat);

        /// <summary>
        /// 获取触发模式
        /// </summary>
        public abstract TriggerMode GetTriggerMode();

        /// <summary>
        /// 设置触发模式
        /// </summary>
        public abstract bool SetTriggerMode(EnumTriggerMode triggerMode);

        /// <summary>
        /// 获取触发激活方式
        /// </summary>
        public abstract TriggerActivation GetTriggerActivation();

        /// <summary>
        /// 设置触发激活方式
        /// </summary>
        public abstract bool SetTriggerActivation(EnumTriggerActivation triggerActivation);

        /// <summary>
        /// 获取空间维度
        /// </summary>
        public abstract Samples GetSamples();
        
        /// <summary>
        /// 获取光谱维度
        /// </summary>
        public abstract Bands GetBands();

        /// <summary>
        /// 获取波段ROI区域
        /// </summary>
        public abstract BandROI GetBandROI();

        /// <summary>
        /// 设置波段ROI区域
        /// </summary>
        public abstract bool SetBandROI(BandZone bandZone);

        /// <summary>
        /// 获取增益
        /// </summary>
        public abstract Gain GetGain();

        /// <summary>
        /// 设置增益
        /// </summary>
        public abstract bool SetGain(float gain);

        /// <summary>
        /// 获取曝光模式
        /// </summary>
        public abstract ExposureMode GetExposureMode();

        /// <summary>
        /// 设置曝光模式
        /// </summary>
        public abstract bool SetExposureMode(EnumExposureMode exposureMode);

        /// <summary>
        /// 获取远离光源方向
        /// </summary>
        public abstract SampleDirection GetSampleDirection();

        /// <summary>
        /// 设置远离光源方向
        /// </summary>
        public abstract bool SetSampleDirection(EnumDirection direction);

        /// <summary>
        /// 获取波段顺序
        /// </summary>
        public abstract BandDirection GetBandDirection();

        /// <summary>
        /// 设置波段顺序
        /// </summary>
        public abstract bool SetBandDirection(EnumDirection direction);

        #endregion
    }
}
