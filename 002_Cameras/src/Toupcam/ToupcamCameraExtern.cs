/*
 * Adapts a ToupcamExtern camera handle to the program's own types by converting pixel formats,
 * exposure modes, binning factors, gain in dB and frame rates to and from the driver's raw
 * options, IO controls and resolution indices. Most setters and getters branch on
 * cameraInfo.SensorModel or on bits of cameraInfo.CameraFlag, because each sensor family encodes
 * binning, ROI and gain differently. The cached HorizontalBinning and VerticalBinning fields are
 * written by the binning getters and setters and are read back by GetSensorSize, HeightMin and
 * HeightInc, so binning should be read or set before sizes are derived. The optional BrireToInf
 * record (inf) narrows the sensor height to fixed wavelengths or a band, and SetBrireToInf and
 * GetBrireToInf store that record in the camera EEPROM at offset 0. With the first constructor,
 * OpenCamera has to succeed before any other call, since toupcam is only assigned there.
 */
using Cameras.Structs;
using Cameras.Tools;
using Singlechips;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cameras.Toupcam
{
    /// <summary>
    /// Every member except the constructors and GetPixelFormatName dereferences toupcam, and the
    /// members that branch on sensor model or flags also dereference cameraInfo.
    /// </summary>
    public class ToupcamCameraExtern
    {
        /// <summary>
        /// Supplies the Id for OpenCamera and the SensorModel, FpgaVersion and CameraFlag values
        /// that choose between code paths; only the first constructor sets it.
        /// </summary>
        ToupcamCameraInfo cameraInfo;
        /// <summary>
        /// Stays null until OpenCamera succeeds or the second constructor supplies an open handle.
        /// </summary>
        public ToupcamExtern toupcam;
        /// <summary>
        /// May be null; every read of it in GetSensorSize and SetROI goes through ?. so a null
        /// record behaves like one with no fixed wavelengths and no bands.
        /// </summary>
        BrireToInf inf;

        /// <summary>
        /// Starts at 1 and is replaced by GetHorizontalBinning (with the enum cast to int) or
        /// SetHorizontalBinning (with the requested bin); GetSensorSize divides the width by it.
        /// </summary>
        private int HorizontalBinning = 1;
        /// <summary>
        /// Counterpart for the vertical direction; besides GetSensorSize, HeightMin and HeightInc
        /// divide by it with integer division.
        /// </summary>
        private int VerticalBinning = 1;

        /// <summary>
        /// These masks are each a single bit and are tested with (CameraFlag &amp; mask) == mask,
        /// so a test passes whenever that one bit is set, whatever the other bits are.
        /// </summary>
        const ulong FLAG_BANDWIDTH = 0x4000000000ul;
        const ulong FLAG_CG_LOWHCG = 0x800000000ul;
        const ulong FLAG_CG_HIGH = 0x4000000ul;

        /// <summary>
        /// Only stores its arguments; the driver handle is created later by OpenCamera using
        /// cameraInfo.Id.
        /// </summary>
        public ToupcamCameraExtern(ToupcamCameraInfo cameraInfo, BrireToInf inf)
        {
            this.cameraInfo = cameraInfo;
            this.inf = inf;
        }

        /// <summary>
        /// Leaves cameraInfo and inf null, so members that read SensorModel or CameraFlag cannot be
        /// used with an instance built this way, while pass-through calls on toupcam work.
        /// </summary>
        public ToupcamCameraExtern(ToupcamExtern toupcam)
        {
            this.toupcam = toupcam;
        }

        /// <summary>
        /// Reports success by whether Open returned a handle; on false, toupcam is null and later
        /// calls on it would throw NullReferenceException.
        /// </summary>
        public bool OpenCamera()
        {
            toupcam = ToupcamExtern.Open(cameraInfo.Id);
            return toupcam != null;
        }

        /// <summary>
        /// Flush runs only when resuming, before Pause(false), and its result is discarded; only
        /// the driver's Pause result is returned.
        /// </summary>
        public bool Pause(bool bPause)
        {
            if (!bPause) { Flush(); }
            return toupcam.Pause(bPause);
        }

        public bool Flush()
        {
            // The value 3 is passed to OPTION_FLUSH as it stands.
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_FLUSH, 3);
        }

        /// <summary>
        /// 分辨率(实验)
        /// </summary>
        /// <param name="resolutionIndex"></param>
        /// <returns></returns>
        public bool GetSizeIndex(out uint resolutionIndex)
        {
            // On I3CMOS02300KMA the same resolution index also carries the binning, so changing it
            // here also changes what the binning getters report.
            return toupcam.get_eSize(out resolutionIndex);
        }
        public bool SetSizeIndex(uint resolutionIndex)
        {
            // Writes the raw index without validation; on I3CMOS02300KMA SetHorizontalBinning and
            // SetVerticalBinning also write this index, after stopping the stream through their
            // callbacks.
            return toupcam.put_eSize(resolutionIndex);
        }

        public bool SetRGBType(int type = 0x04)
        {
            // The default argument 0x04 is passed to OPTION_RGB unchanged.
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_RGB, type);
        }

        /// <summary>
        /// 获取位深
        /// </summary>
        /// <param name="bitdepth"></param>
        /// <returns></returns>
        public bool GetBitdepth(out int bitdepth)
        {
            return toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BITDEPTH, out bitdepth);
        }

        /// <summary>
        /// 实时模式
        /// <para>1 = realtime</para>
        /// <para>0 = soft realtime</para>
        ///<para>whether or not to enable realtime mode. In realtime mode, 
        /// Toupcam() and ToupcamPullStillImageV2() will return the latest frame immediately, 
        ///otherwise it will wait until a new frame arrives. In both modes, 
        ///images are alway loss-less,  so soft realtime mode will not lose frames. Enabling realtime mode will 
        ///enable a larger internal FIFO which will consume more memory(2 frames).
        ///The default value is 1(realtime)</para>
        ///<para>实时模式的禁用将关闭大FIFO缓存。默认启用。当图像质量较差导致采集数据丢失时，
        ///可禁用实时模式</para>
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool put_RealTime(int val)
        {
            return toupcam.put_RealTime(val);
        }

        /// <summary>
        /// 模式选择
        /// </summary>
        /// <param name="skip">
        /// <para>TRUE = skip 模式</para>
        /// <para>FALSE = bin 模式</para>
        /// </param>
        /// <returns></returns>
        public bool SetMode(bool skip)
        {
            return toupcam.put_Mode(skip);
        }
        public bool GetMode(out bool skip)
        {
            return toupcam.get_Mode(out skip);
        }
        /// <summary>
        /// 设置位深
        /// </summary>
        public bool SetBitdepth(int bitdepth = 1)
        {
            // The default argument 1 is forwarded as the raw OPTION_BITDEPTH value.
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BITDEPTH, bitdepth);
        }

        /// <summary>
        /// 获取黑电平
        /// </summary>
        /// <param name="blackLevel"></param>
        /// <returns></returns>
        public bool GetBlackLevel(out int blackLevel)
        {
            return toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BLACKLEVEL, out blackLevel);
        }
        /// <summary>
        /// 设置黑电平
        /// </summary>
        /// <param name="blackLevel"></param>
        /// <returns></returns>
        public bool SetBlackLevel(int blackLevel)
        {
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BLACKLEVEL, blackLevel);
        }

        /// <summary>
        /// 获取支持的像素格式
        /// </summary>
        /// <param name="pixelFormats"></param>
        /// <returns></returns>
        public bool GetPixelFormatSupportList(out List<EnumPixelFormat> pixelFormats)
        {
            // The list is created before any driver call, so the caller gets an empty list, never
            // null, even when the driver fails.
            pixelFormats = new List<EnumPixelFormat>();

            bool re;
            int count;
            // Called with index -1, the out value is used as the number of entries to visit; only
            // this call's result becomes the return value.
            re = toupcam.get_PixelFormatSupport(-1, out count);

            // A count of zero or below skips the loop and leaves the list empty.
            for (int i = 0; i < count; i++)
            {
                int type;
                // The (sbyte) cast limits the index to the range of sbyte; each per-index call's
                // return value is not checked.
                toupcam.get_PixelFormatSupport((sbyte)i, out type);

                // Formats with no Mono mapping are dropped, and because RAW16 and HDR12HL both map
                // to Mono16, the list can hold Mono16 twice.
                var type2 = CastEnumPixelFormat(type);
                if (type2 != null)
                {
                    pixelFormats.Add((EnumPixelFormat)type2);
                }
            }

            return re;
        }

        /// <summary>
        /// 获取像素格式
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public bool GetPixelFormat(out EnumPixelFormat pixelFormat)
        {
            int format;
            var re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_PIXEL_FORMAT, out format);
            // An unmapped driver format is reported as Mono8, while the return value still
            // reflects only whether get_Option succeeded.
            pixelFormat =CastEnumPixelFormat(format)??EnumPixelFormat.Mono8;
            return re;
        }

        /// <summary>
        /// 将相机的pixelformat转换成现有的进行统一
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        EnumPixelFormat? CastEnumPixelFormat(int format)
        {
            // Maps a raw driver value to the program enum; RAW16 and HDR12HL both become Mono16,
            // so this direction loses which of the two the camera uses.
            switch ((ToupcamExtern.ePIXELFORMAT)format)
            {
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW8:
                    return EnumPixelFormat.Mono8;
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW10:
                    return EnumPixelFormat.Mono10;
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW12:
                    return EnumPixelFormat.Mono12;
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW14:
                    return EnumPixelFormat.Mono14;
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW16:
                case ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_HDR12HL:
                    return EnumPixelFormat.Mono16;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reverse mapping, used by SetPixelFormat; only Mono16 depends on the sensor, so reading a
        /// format and writing it back can yield HDR12HL where RAW16 was read.
        /// </summary>
        int CastEnumPixelFormat(EnumPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case EnumPixelFormat.Mono8:
                    return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW8;
                case EnumPixelFormat.Mono10:
                    return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW10;
                case EnumPixelFormat.Mono12:
                    return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW12;
                case EnumPixelFormat.Mono14:
                    return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW14;
                case EnumPixelFormat.Mono16:
                    // sMAX04BM always receives HDR12HL for Mono16.
                    if (cameraInfo.SensorModel == "sMAX04BM")
                    {
                        return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_HDR12HL;
                    }
                    else if (cameraInfo.SensorModel== "IUA4200KMB" && cameraInfo.FpgaVersion!= "2.16")
                    {
                        return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_HDR12HL;
                    }
                    else
                    {
                        return (int)ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW16;
                    }
                default:
                    return 8;
            }
        }
        /// <summary>
        /// 设置像素格式
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // The driver value comes from the sensor-aware mapping above, so the same Mono16
            // request sends different codes on different sensors.
            int format = CastEnumPixelFormat(pixelFormat);
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_PIXEL_FORMAT, format);
        }

        public string GetPixelFormatName(ToupcamExtern.ePIXELFORMAT pixelFormat)
        {
            // Static lookup on ToupcamExtern that does not use this instance's handle.
            return ToupcamExtern.PixelFormatName(pixelFormat);
        }

        /// <summary>
        /// 获取触发模式
        /// </summary> 
        /// <param name="triggerMode"></param>
        /// <returns></returns>
        public bool GetTrigger(out int triggerMode)
        {
            // The raw mode value is returned unchanged; elsewhere in this class, modes 2 and 3 are
            // treated as external and software trigger when frame rates are computed.
            return toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_TRIGGER, out triggerMode);
        }

        /// <summary>
        /// 设置触发模式 
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public bool SetTrigger(int trigger)
        {
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_TRIGGER, trigger);
        }

        /// <summary>
        /// 2LINE XIC触发源
        /// <para>0 = UIM1 Rising edge (UIM1 = LINE3)</para>
        /// <para>1 = UIM1 Falling edge</para>
        /// <para>2 = TTL IIN1  Rising edge  (输入1上升沿)</para>
        /// <para>3 = TTL IIN1  Falling edge (输入1下降沿)</para>
        /// <para>4 = RS485 Rising edge</para>
        /// <para>5 = RS485 Falling edge</para>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetTriggerSource(int value)
        {
            // Every IoControl call in this class targets index 0, the first argument.
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_SET_TRIGGERSOURCE, value);
        }

        /// <summary>
        /// 设置输入激活模式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetInputActivation(int value)
        {
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_SET_INPUTACTIVATION, value);
        }

        /// <summary>
        /// 输入激活模式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetInputActivation(out int value)
        {
            // The IoControl getters pass 1 as the input value and return the reading through the
            // out parameter.
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_GET_INPUTACTIVATION, 1, out value);

        }

        /// <summary>
        /// 输入去抖时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool SetDebouncerTime(int time)
        {
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_SET_DEBOUNCERTIME, time);
        }

        /// <summary>
        /// 输入去抖时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool GetDebouncerTime(out int time)
        {
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_GET_DEBOUNCERTIME, 1, out time);
        }

        /// <summary>
        /// 外触发延迟 微秒
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public bool GetTriggerDelay(out int delay)
        {
            // The delay is in microseconds, the same unit SetTriggerDelay writes.
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_GET_TRIGGERDELAY, 1, out delay);
        }

        /// <summary>
        /// 触发延迟
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public bool SetTriggerDelay(int delay)
        {
            return toupcam.IoControl(0, ToupcamExtern.eIoControType.IOCONTROLTYPE_SET_TRIGGERDELAY, delay);
        }

        /// <summary>
        /// 获取自动曝光，并切换为exposureAuto的样式
        /// </summary>
        /// <param name="exposureAuto"></param>
        /// <returns></returns>
        public bool GetAutoExpoEnable(out EnumExposureMode exposureAuto)
        {
            bool re;

            int autoexpo;
            // The mapping below runs even when the driver call fails, so a failed read reports
            // whatever the driver left in autoexpo, mapped as usual.
            re = toupcam.get_AutoExpoEnable(out autoexpo);

            // Driver 0 is Off, 1 is Continuous and 2 is Once; any other value is reported as Off.
            switch (autoexpo)
            {
                case 0:
                    exposureAuto = EnumExposureMode.Off;
                    break;
                case 1:
                    exposureAuto = EnumExposureMode.Continuous;
                    break;
                case 2:
                    exposureAuto = EnumExposureMode.Once;
                    break;
                default:
                    exposureAuto = EnumExposureMode.Off;
                    break;
            }

            return re;
        }
        /// <summary>
        /// 设置自动曝光，根据枚举值映射传参
        /// </summary>
        /// <param name="exposureAuto"></param>
        /// <returns></returns>
        public bool SetAutoExpoEnable(EnumExposureMode exposureAuto)
        {
            // Starts at 0, so any enum value not handled below is sent as 0, the driver's Off.
            int autoExpo = 0;

            switch (exposureAuto)
            {
                case EnumExposureMode.Off:
                    autoExpo = 0;
                    break;
                case EnumExposureMode.Once:
                    autoExpo = 2;
                    break;
                case EnumExposureMode.Continuous:
                    autoExpo = 1;
                    break;
                default:
                    break;
            }

            return toupcam.put_AutoExpoEnable(autoExpo);
        }
        /// <summary>
        /// 设置带宽，应该指传输数据带宽
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetBandWidth(int value = 100)
        {
            //没有则返回true，说明根本不支持
            return ((cameraInfo.CameraFlag & FLAG_BANDWIDTH) != FLAG_BANDWIDTH) || toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, value);
        }

        /// <summary>
        /// 获取水平binning及可选的binning列表
        /// </summary>
        /// <param name="binning"></param>
        /// <param name="binnings"></param>
        /// <returns></returns>
        public bool GetHorizontalBinning(out EnumBinning binning, out List<EnumBinning> binnings)
        {
            // Binning is read in one of three ways depending on the sensor: from the resolution
            // index, or from OPTION_BINNING, with or without Binning8 offered.
            bool re = false;

            // Here the nine resolution indices form a 3x3 grid: index % 3 picks horizontal binning
            // 1, 2 or 4 and index / 3 picks vertical binning; index 5 gives horizontal 4 here and
            // vertical 2 in GetVerticalBinning.
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                uint Index;

                re = toupcam.get_eSize(out Index);

                switch (Index)
                {
                    case 0:
                    case 3:
                    case 6:
                        binning = EnumBinning.Binning1; break;
                    case 1:
                    case 4:
                    case 7:
                        binning = EnumBinning.Binning2; break;
                    case 2:
                    case 5:
                    case 8:
                        binning = EnumBinning.Binning4; break;
                    default:
                        binning = EnumBinning.Binning1; break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 };
            }
            else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
            {
                int option;

                // Values 2 and 4 map to Binning2 and Binning4 whether or not 0x40 or 0x80 is added
                // to them; everything else, including 1 and 8, reads as Binning1, and Binning8 is
                // not offered on these sensors.
                re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BINNING, out option);

                switch (option)
                {
                    case 0x4:
                    case 0x44:
                    case 0x84:
                        binning = EnumBinning.Binning4;
                        break;
                    case 0x2:
                    case 0x42:
                    case 0x82:
                        binning = EnumBinning.Binning2;
                        break;
                    default:
                        binning = EnumBinning.Binning1;
                        break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 };
            }
            else
            {
                int option;

                // Same decoding as above but with 8, 0x48 and 0x88 also recognized, and Binning8
                // added to the offered list.
                re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BINNING, out option);

                switch (option)
                {
                    case 0x8:
                    case 0x48:
                    case 0x88:
                        binning = EnumBinning.Binning8;
                        break;
                    case 0x4:
                    case 0x44:
                    case 0x84:
                        binning = EnumBinning.Binning4;
                        break;
                    case 0x2:
                    case 0x42:
                    case 0x82:
                        binning = EnumBinning.Binning2;
                        break;
                    default:
                        binning = EnumBinning.Binning1;
                        break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4, EnumBinning.Binning8 };
            }

            // The cache is overwritten with the decoded value whether or not the driver read
            // succeeded.
            HorizontalBinning = (int)binning;

            return re;
        }
        /// <summary>
        /// 获取垂直binning及可选的binning列表
        /// </summary>
        public bool GetVerticalBinning(out EnumBinning binning, out List<EnumBinning> binnings)
        {
            bool re = false;

            // Same grid as the horizontal getter but read by row: indices 0 to 2 are vertical 1, 3
            // to 5 are vertical 2 and 6 to 8 are vertical 4.
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                uint Index;
                re = toupcam.get_eSize(out Index);

                switch (Index)
                {
                    case 0:
                    case 1:
                    case 2:
                        binning = EnumBinning.Binning1; break;
                    case 3:
                    case 4:
                    case 5:
                        binning = EnumBinning.Binning2; break;
                    case 6:
                    case 7:
                    case 8:
                        binning = EnumBinning.Binning4; break;
                    default:
                        binning = EnumBinning.Binning1; break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 };
            }
            else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
            {
                int option;

                // On these sensors one OPTION_BINNING value serves both directions, so this result
                // always equals what GetHorizontalBinning reports for the same option value.
                re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BINNING, out option);

                switch (option)
                {
                    case 0x4:
                    case 0x44:
                    case 0x84:
                        binning = EnumBinning.Binning4;
                        break;
                    case 0x2:
                    case 0x42:
                    case 0x82:
                        binning = EnumBinning.Binning2;
                        break;
                    default:
                        binning = EnumBinning.Binning1;
                        break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 };
            }
            else
            {
                int option;

                re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BINNING, out option);

                switch (option)
                {
                    case 0x8:
                    case 0x48:
                    case 0x88:
                        binning = EnumBinning.Binning8;
                        break;
                    case 0x4:
                    case 0x44:
                    case 0x84:
                        binning = EnumBinning.Binning4;
                        break;
                    case 0x2:
                    case 0x42:
                    case 0x82:
                        binning = EnumBinning.Binning2;
                        break;
                    default:
                        binning = EnumBinning.Binning1;
                        break;
                }

                binnings = new List<EnumBinning>() { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4, EnumBinning.Binning8 };
            }
            // Cached regardless of the driver's result, like the horizontal getter.
            VerticalBinning = (int)binning;

            return re;
        }

        /// <summary>
        /// The start and stop callbacks are only used on the I3CMOS02300KMA path, where the
        /// resolution index must be rewritten; passing null for either counts as success.
        /// </summary>
        public bool SetHorizontalBinning(int bin, Func<bool> start, Func<bool> stop)
        {
            bool re = false;

            // Keeps the grid row (vertical binning) of the current index and replaces its column;
            // for example index 4 (horizontal 2, vertical 2) with bin 4 becomes 5.
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                uint Index;

                re = toupcam.get_eSize(out Index);

                switch (Index)
                {
                    case 0:
                    case 1:
                    case 2:
                        switch (bin)
                        {
                            case 2: Index = 1; break;
                            case 4: Index = 2; break;
                            // Any bin other than 2 or 4 selects column 0, that is horizontal
                            // binning 1.
                            default: Index = 0; break;
                        }
                        break;
                    case 3:
                    case 4:
                    case 5:
                        switch (bin)
                        {
                            case 2: Index = 4; break;
                            case 4: Index = 5; break;
                            default: Index = 3; break;
                        }
                        break;
                    case 6:
                    case 7:
                    case 8:
                        switch (bin)
                        {
                            case 2: Index = 7; break;
                            case 4: Index = 8; break;
                            default: Index = 6; break;
                        }
                        break;
                    default:
                        // An index outside 0 to 8 is left as it is and written back unchanged.
                        break;
                }

                // Short-circuit order: nothing happens if reading the index failed; stop runs
                // before put_eSize, and start runs only if the write succeeded, so a failed write
                // leaves the stream in whatever state stop left it.
                re = re && (stop?.Invoke() ?? true) && toupcam.put_eSize(Index) && (start?.Invoke() ?? true);
            }
            else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
            {
                // These sensors take the plain factor; any bin other than 1, 2, 4 or 6 is sent as
                // 0x1.
                int option;
                switch (bin)
                {
                    case 1: option = 0x1; break;
                    case 2: option = 0x2; break;
                    case 4: option = 0x4; break;
                    case 6: option = 0x6; break; //无6
                    default: option = 0x1; break;
                }

                re = toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BINNING, option);
            }
            else
            {
                // Other sensors take the factor with 0x80 added for 2 to 8, the same 0x8x values
                // the getter decodes; bin 1 and unknown bins are sent as plain 0x1.
                int option;
                switch (bin)
                {
                    case 1: option = 0x1; break;
                    case 2: option = 0x2 | 0x80; break;
                    case 4: option = 0x4 | 0x80; break;
                    case 6: option = 0x6 | 0x80; break;
                    case 8: option = 0x8 | 0x80; break;
                    default: option = 0x1; break;

                }

                re = toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BINNING, option);
            }
            // Stores the requested bin, not the code that was sent, and does so even when the
            // driver call failed.
            HorizontalBinning = bin;

            return re;
        }

        public bool SetVerticalBinning(int bin, Func<bool> start, Func<bool> stop)
        {
            bool re = false;

            // Mirror of the horizontal setter: keeps the grid column and replaces the row; for
            // example index 1 (horizontal 2, vertical 1) with bin 4 becomes 7.
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                uint Index;

                re = toupcam.get_eSize(out Index);

                switch (Index)
                {
                    case 0:
                    case 3:
                    case 6:
                        switch (bin)
                        {
                            case 2: Index = 3; break;
                            case 4: Index = 6; break;
                            default: Index = 0; break;
                        }
                        break;
                    case 1:
                    case 4:
                    case 7:
                        switch (bin)
                        {
                            case 2: Index = 4; break;
                            case 4: Index = 7; break;
                            default: Index = 1; break;
                        }
                        break;
                    case 2:
                    case 5:
                    case 8:
                        switch (bin)
                        {
                            case 2: Index = 5; break;
                            case 4: Index = 8; break;
                            default: Index = 2; break;
                        }
                        break;
                    default:
                        break;
                }
                // Same stop, write, start sequence and short-circuit rules as in
                // SetHorizontalBinning.
                re = re && (stop?.Invoke() ?? true) && toupcam.put_eSize(Index) && (start?.Invoke() ?? true);
            }
            else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
            {
                int option;
                switch (bin)
                {
                    case 1: option = 0x1; break;
                    case 2: option = 0x2; break;
                    case 4: option = 0x4; break;
                    case 6: option = 0x6; break; //无6
                    default: option = 0x1; break;
                }

                // Sends the same binning codes as SetHorizontalBinning does for these sensors.
                re = toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BINNING, option);

                int pXOffset, pYOffset, pWidth, pHeight, HeightSensor, hBinning, vBinning;

                // After the binning write, the full sensor area is re-read and written back as the
                // ROI so the region matches the new binning and any band or fixed-wavelength
                // limits from inf.
                GetSensorSize(out pXOffset, out pWidth, out hBinning, out pYOffset, out pHeight, out HeightSensor, out vBinning);
                // The ROI is rewritten only when the binning write succeeded; the result of
                // GetSensorSize itself is not checked.
                re = re && SetROI((uint)hBinning, (uint)vBinning, (uint)pXOffset, (uint)pYOffset, (uint)pWidth, (uint)pHeight, (uint)HeightSensor);
            }
            else
            {
                int option;
                switch (bin)
                {
                    case 1: option = 0x1; break;
                    case 2: option = 0x2 | 0x80; break;
                    case 4: option = 0x4 | 0x80; break;
                    case 6: option = 0x6 | 0x80; break;
                    case 8: option = 0x8 | 0x80; break;
                    default: option = 0x1; break;
                }

                // Uses the 0x80 codes for 2 to 8, like the horizontal setter for these sensors.
                re = toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BINNING, option);

                int pXOffset, pYOffset, pWidth, pHeight, HeightSensor, hBinning, vBinning;
                GetSensorSize(out pXOffset, out pWidth, out hBinning, out pYOffset, out pHeight, out HeightSensor, out vBinning);
                // Same ROI refresh as in the sMAX04BM and IUA4200KMB branch.
                re = re && SetROI((uint)hBinning, (uint)vBinning, (uint)pXOffset, (uint)pYOffset, (uint)pWidth, (uint)pHeight, (uint)HeightSensor);
            }

            // Cached after the ROI refresh, with the requested bin and regardless of success.
            VerticalBinning = bin;

            return re;
        }
        /// <summary>
        /// 高度最小值，随垂直binning变化
        /// </summary>
        public int HeightMin
        {
            // Integer division by the cached vertical binning; for example on sMAX04BM with
            // binning 4 the minimum is 32 / 4 = 8 rows, and on other sensors with binning 8 it is
            // 8 / 8 = 1.
            get
            {
                if (cameraInfo.SensorModel == "I3CMOS02300KMA")
                {
                    return 16 / VerticalBinning;
                }
                else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
                {
                    return 32 / VerticalBinning;
                }

                else
                {
                    return 8 / VerticalBinning;
                }
            }
        }

        public int HeightInc
        {
            // Step size for height values, also divided by the cached binning; on sMAX04BM with
            // binning 2 the step is 16 / 2 = 8.
            get
            {
                if (cameraInfo.SensorModel == "I3CMOS02300KMA")
                {
                    return 8 / VerticalBinning;
                }
                else if (cameraInfo.SensorModel == "sMAX04BM" || cameraInfo.SensorModel == "IUA4200KMB")
                {
                    return 16 / VerticalBinning;
                }
                else
                {
                    return 8 / VerticalBinning;
                }
            }
        }

        /// <summary>
        /// 获取传感器大小
        /// </summary>
        /// <param name="x"></param>
        /// <param name="widthMax"></param>
        /// <param name="horizontalBinning"></param>
        /// <param name="y"></param>
        /// <param name="heightMax"></param>
        /// <param name="heightSensor"></param>
        /// <param name="verticalBinning"></param>
        /// <returns></returns>
        public bool GetSensorSize(out int x, out int widthMax, out int horizontalBinning, out int y, out int heightMax, out int heightSensor, out int verticalBinning)
        {
            //reset all values
            x = 0;
            // Offsets start at 0; only the band branch below moves y.
            y = 0;
            // Binning comes from the cached fields, not from the driver, so these values reflect
            // the last binning get or set on this instance.
            horizontalBinning = HorizontalBinning;
            verticalBinning = VerticalBinning;

            // The driver reports the full sensor size; the branches below reduce it.
            bool re = toupcam.get_Size(out widthMax, out heightMax);
            // heightSensor keeps the undivided height; SetROI and SetROIN need it for the
            // IUA4200KMB row flip.
            heightSensor = heightMax;
            // With fixed wavelengths the height becomes the wavelength count and is not divided by
            // binning; the width is divided except on I3CMOS02300KMA, for example 2048 with
            // horizontal binning 2 gives 1024.
            if (inf?.FixedCount > 0)
            {
                if (cameraInfo.SensorModel != "I3CMOS02300KMA")
                {
                    widthMax /= horizontalBinning;
                }
                heightMax = inf.FixedCount;

                return re;
            }

            // Whether a band exists is tested at binning 1, but its start row and row count are
            // then taken at the current vertical binning.
            if (inf?.GetBandNumber(1) > 0)
            {
                if (cameraInfo.SensorModel != "I3CMOS02300KMA")
                {
                    widthMax /= horizontalBinning;
                }
                y = inf.GetBandStart(verticalBinning);
                heightMax = inf.GetBandNumber(verticalBinning);

                return re;
            }

            // Without inf data both axes are divided: 2048 x 1536 at 2 x 2 gives 1024 x 768;
            // I3CMOS02300KMA sizes are returned undivided.
            if (cameraInfo.SensorModel != "I3CMOS02300KMA")
            {
                widthMax /= horizontalBinning;
                heightMax /= verticalBinning;
            }

            return re;
        }

        public bool GetSize(out int width, out int height)
        {
            // Returns the driver's final output size, unlike GetSensorSize, which derives sizes
            // from the full sensor size and the cached binning.
            return toupcam.get_FinalSize(out width, out height);
        }

        public bool GetRawFormat(out uint nFourCC, out uint bitdepth)
        {
            return toupcam.get_RawFormat(out nFourCC, out bitdepth);
        }

        public bool GetFrameRateSpeed(int triggerMode, float exposureTime, out float frameRateMax)
        {
            var re = true;
            // For trigger modes 2 and 3 the rate comes from the exposure in microseconds,
            // truncated to a whole number: 3000 us gives 1000000 / 3000 = 333.
            if (triggerMode == 2 || triggerMode == 3)
            {
                frameRateMax = (int)(1000000 / exposureTime);
            }
            else
            {
                ushort speed;
                re = toupcam.get_Speed(out speed);
                frameRateMax = speed;
            }

            return re;
        }

        public bool SetFrameRateSpeed(float frameRate)
        {
            // The cast truncates the fraction, so 12.7 is sent as 12.
            return toupcam.put_Speed((ushort)frameRate);
        }

        public bool GetFrameRateSpeedMax(int _triggerMode, float exposureTime, out float frameRateMax)
        {
            // Same exposure-based rule as GetFrameRateSpeed; otherwise the handle's MaxSpeed is
            // reported, and this method always returns true.
            if (_triggerMode == 2 || _triggerMode == 3)//外触发和软触发
            {
                frameRateMax = (int)(1000000 / exposureTime);
            }
            else
            {
                frameRateMax = toupcam.MaxSpeed;
            }
            return true;
        }

        public bool GetFrameRateMin(out float frameRateMin)
        {
            bool re;
            int OPTION_MIN_PRECISE_FRAMERATE;
            // This sensor reports a fixed 0.3 frames per second without asking the driver.
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                frameRateMin = 0.3f;
                return true;
            }
            else
            {
                re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_MIN_PRECISE_FRAMERATE, out OPTION_MIN_PRECISE_FRAMERATE);
                // The driver value is in tenths of a frame per second: 5 gives 0.5, and 0 is
                // raised to the 0.1 floor.
                frameRateMin = Math.Max(0.1f, OPTION_MIN_PRECISE_FRAMERATE / 10f);
                return re;
            }
        }

        public bool GetFrameRate(float frameRateMax, out float frameRate)
        {
            var re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_PRECISE_FRAMERATE, out var preciseFrameRate);

            // Converts tenths to frames per second and clamps it: 250 gives 25, which is then
            // capped at frameRateMax; if frameRateMax is below 0.1, the outer Min makes
            // frameRateMax the result.
            frameRate = Math.Min(Math.Max(preciseFrameRate / 10f, 0.1f), frameRateMax);

            return re;
        }

        public bool SetFrameRate(float frameRate)
        {
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                // The results of these three reads are not checked, so any value left in the out
                // variables is used as read.
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, out int BANDWIDTH);
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_MAX_PRECISE_FRAMERATE, out int OPTION_MAX_PRECISE_FRAMERATE);
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_MIN_PRECISE_FRAMERATE, out int OPTION_MIN_PRECISE_FRAMERATE);
                // Averages the driver's max and min precise frame rate and divides by the current
                // bandwidth, in floating point. A bandwidth read as 0 gives an infinite AVG, so the
                // bandwidth written is the lowest, 1.
                float AVG = (OPTION_MAX_PRECISE_FRAMERATE + OPTION_MIN_PRECISE_FRAMERATE) / (2f * BANDWIDTH);
                // The requested rate is in frames per second while the driver values are in
                // tenths, hence the factor of 10. The bandwidth is then clamped to 1 to 100.
                // Example: max 300, min 10, bandwidth 100 gives AVG 1.55; frameRate 5 gives 32.
                float value = frameRate * 10 / AVG;
                value = Math.Max(Math.Min(value, 100), 1);
                // The bandwidth write's result is discarded; only the frame rate write decides the
                // return value.
                toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, (int)value);
                // The rate is sent in tenths with truncation: 12.34 frames per second is sent as
                // 123.
                return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_PRECISE_FRAMERATE, (int)(frameRate * 10));
            }
            else
            {
                // Other sensors get bandwidth 100 before every frame rate write, whatever rate is
                // requested.
                toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, 100);
                return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_PRECISE_FRAMERATE, (int)(frameRate * 10));
            }
        }


        public bool GetFrameRateMax(uint exposureTime, out float frameRateMax)
        {
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_MAX_PRECISE_FRAMERATE, out int frmax);
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, out int BANDWIDTH);
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_TRIGGER, out int trigger);
                // Scales the driver maximum by the current bandwidth: frmax 300 with bandwidth 100
                // gives 30 frames per second.
                frameRateMax = frmax * 10.0f / BANDWIDTH;
                // Also capped by the exposure with a margin of 2 and floored at 0.3: exposure
                // 50000 us gives 20 - 2 = 18, so min(18, 30) = 18.
                frameRateMax = Math.Max(Math.Min(1000000 / (float)exposureTime - 2f, frameRateMax), 0.3f);
            }
            else
            {
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_MAX_PRECISE_FRAMERATE, out int maxFrameRate);
                // Takes the lower of the exposure limit and the driver maximum in tenths: exposure
                // 10000 us gives 100, maxFrameRate 600 gives 60, so 60 results.
                frameRateMax = Math.Min(1000000 / (float)exposureTime, maxFrameRate / 10f);
                toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_TRIGGER, out int trigger);
                // In trigger modes 2 and 3 the exposure is added to the frame period: at 60 frames
                // per second and 10000 us, 16667 + 10000 us gives about 37.5 frames per second.
                if (trigger == 2 || trigger == 3)
                {
                    frameRateMax = 1000000 / (1000000 / frameRateMax + (float)exposureTime);
                }
            }

            // Always returns true; the driver reads above are not checked.
            return true;
        }

        /// <summary>
        /// 获取曝光时间 us
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public bool GetExpoTime(out uint exposureTime)
        {
            // The value is in microseconds, the unit SetExpoTime writes and the frame rate methods
            // divide into 1000000.
            return toupcam.get_ExpoTime(out exposureTime);
        }

        /// <summary>
        /// 设置曝光时间 us
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public bool SetExpoTime(uint exposureTime)
        {
            return toupcam.put_ExpoTime(exposureTime);
        }

        public bool GetExpTimeRange(out uint min, out uint max, out uint def)
        {
            // Min, max and default come straight from the driver in the same microsecond unit.
            return toupcam.get_ExpTimeRange(out min, out max, out def);
        }

        /// <summary>
        /// The arrays are changed in place on the scaled paths, so the caller's arrays hold sensor
        /// coordinates afterwards; the loops use x.Length for all four arrays.
        /// </summary>
        public bool SetROIN(uint hb, uint vb, uint[] x, uint[] y, uint[] w, uint[] h, uint hSensor)
        {
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                // I3CMOS02300KMA coordinates are passed unscaled.
                return toupcam.put_RoiN(x, y, w, h);
            }
            else if (cameraInfo.SensorModel == "IUA4200KMB")
            {
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] *= hb;
                    w[i] *= hb;
                    h[i] *= vb;
                    // h[i] is already scaled when this line runs, so rows are counted from the
                    // bottom: hSensor 2048, vb 2, y 10, h 100 gives h 200 and y 2048 - 200 - 20 =
                    // 1828.
                    y[i] = hSensor - h[i] - y[i] * vb;
                }
                return toupcam.put_RoiN(x, y, w, h);
            }
            else
            {
                for (int i = 0; i < x.Length; i++)
                {
                    // Other sensors scale all four values from binned to sensor pixels: hb 2 turns
                    // x 50, w 300 into 100, 600.
                    x[i] *= hb;
                    w[i] *= hb;
                    y[i] *= vb;
                    h[i] *= vb;
                }
                return toupcam.put_RoiN(x, y, w, h);
            }
        }

        public bool SetROI(uint hb, uint vb, uint x, uint y, uint w, uint h, uint hSensor)
        {
            // With fixed wavelengths configured, the full sensor height is always used from row 0,
            // whatever was requested; the scaled branches below multiply it back by vb.
            if (inf?.FixedCount > 0)
            {
                y = 0;
                h = cameraInfo.SensorModel == "I3CMOS02300KMA" ? hSensor : hSensor / vb;
            }
            if (cameraInfo.SensorModel == "I3CMOS02300KMA")
            {
                // I3CMOS02300KMA receives the rectangle unscaled, as in SetROIN, but wrapped in
                // one-element arrays.
                return toupcam.put_RoiN(new uint[] { x }, new uint[] { y }, new uint[] { w }, new uint[] { h });
            }
            else if (cameraInfo.SensorModel == "IUA4200KMB")
            {
                // Same bottom-based row mapping as SetROIN, computed into new arrays so nothing of
                // the caller's changes; y + h, scaled by vb, must not exceed hSensor for the uint
                // result to stay in range.
                return toupcam.put_RoiN(new uint[] { x * hb }, new uint[] { hSensor - h * vb - y * vb }, new uint[] { w * hb }, new uint[] { h * vb });
            }
            else
            {
                // Straight scaling by the binning factors, as in SetROIN's last branch.
                return toupcam.put_RoiN(new uint[] { x * hb }, new uint[] { y * vb }, new uint[] { w * hb }, new uint[] { h * vb });
            }
        }


        /// <summary>
        /// 垂直镜像
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        public bool SetVFlip(bool open)
        {
            return toupcam.put_VFlip(open);
        }

        /// <summary>
        /// 水平镜像
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        public bool SetHFlip(bool open)
        {
            return toupcam.put_HFlip(open);
        }

        public bool GetHFlip(out bool hFlip)
        {
            return toupcam.get_HFlip(out hFlip);
        }

        public bool GetVFlip(out bool vFlip)
        {
            return toupcam.get_VFlip(out vFlip);
        }

        /// <summary>
        /// 获取180度（翻转，见SetUpsideDown）设置
        /// </summary>
        /// <param name="upsideDown"></param>
        /// <returns></returns>
        public bool GetUpsideDown(out bool upsideDown)
        {
            var re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_UPSIDE_DOWN, out int value);
            // Only a raw value of exactly 1 counts as upside down; any other value reads as false.
            upsideDown = (value == 1);
            return re;
        }

        /// <summary>
        /// 0: 不翻转
        /// <para>1: 旋转180度</para>
        /// </summary>
        /// <param name="upsideDown"></param>
        /// <returns></returns>
        public bool SetUpsideDown(bool upsideDown)
        {
            // true is sent as 1 and false as 0, the two values GetUpsideDown decodes.
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_UPSIDE_DOWN, upsideDown == true ? 1 : 0);
        }

        /// <summary>
        /// 获取总增益倍数范围
        /// </summary>
        /// <param name="gainMin"></param>
        /// <param name="gainMax"></param>
        /// <returns></returns>
        public bool GetExpoAGainRange(out float gainMin, out float gainMax)
        {
            // The LOWHCG bit is tested first, so a camera with both bits set uses the three-level
            // range; on these two paths the range is a mode index, not dB.
            if ((cameraInfo.CameraFlag & FLAG_CG_LOWHCG) == FLAG_CG_LOWHCG)
            {
                gainMin = 0; gainMax = 2; return true;
            }
            else if ((cameraInfo.CameraFlag & FLAG_CG_HIGH) == FLAG_CG_HIGH)
            {
                // Two levels, 0 and 1, for cameras with only the HIGH bit.
                gainMin = 0; gainMax = 1; return true;
            }
            else
            {
                // The driver range is 100 times the gain multiple; in dB, min 100 gives 0 and max
                // 1600 gives 20 * log10(16) = 24.0824, rounded up to 24.09.
                var re = toupcam.get_ExpoAGainRange(out var min, out var max, out var def);

                //相机存的是倍数的100倍，换算成dB并向上保留两位小数
                gainMin = (float)Math.Ceiling(20 * Math.Log10(min / 100f) * 100) / 100;
                gainMax = (float)Math.Ceiling(20 * Math.Log10(max / 100f) * 100) / 100;
                return re;
            }
        }

        /// <summary>
        /// 当前增益倍数
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public bool GetExpoAGain(out float gain)
        {
            if ((cameraInfo.CameraFlag & FLAG_CG_LOWHCG) == FLAG_CG_LOWHCG)
            {
                // The raw CG code is translated to the index used by the range: code 0 gives 0,
                // code 1 (LOW_HCG) gives 2 and code 2 (HCG) gives 1; any other code passes through
                // unchanged.
                var re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_CG, out var CG);
                switch (CG)
                {
                    case CAMERA_LOW_CG:
                        gain = 0;
                        break;
                    case CAMERA_LOW_HCG:
                        gain = 2;
                        break;
                    case CAMERA_HCG:
                        gain = 1;
                        break;
                    default:
                        gain = CG;
                        break;
                }
                return re;
            }
            else if ((cameraInfo.CameraFlag & FLAG_CG_HIGH) == FLAG_CG_HIGH)
            {
                var re = toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_CG, out var CG);

                // On these cameras the raw CG value is the gain index itself.
                gain = CG;

                return re;
            }
            else
            {
                var re = toupcam.get_ExpoAGain(out var expoagain);
                // Same dB conversion as the range: a driver value of 200 gives 6.0206, rounded up
                // to 6.03.
                gain = (float)Math.Ceiling(20 * Math.Log10(expoagain / 100f) * 100) / 100;

                return re;
            }
        }

        /// <summary>
        /// Driver CG codes; the gain index and the code differ for the two upper levels, index 1
        /// being code 2 and index 2 being code 1.
        /// </summary>
        const int CAMERA_LOW_CG = 0;
        const int CAMERA_LOW_HCG = 1;
        const int CAMERA_HCG = 2;
        /// <summary>
        /// 设置主增益倍数
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public bool SetExpoAGain(float gain)
        {
            // The range is read first, and if that read fails nothing is written and false is
            // returned; otherwise the gain is clamped into the range.
            if (GetExpoAGainRange(out float min, out float max))
            {
                gain = Math.Min(max, Math.Max(gain, min));
                if ((cameraInfo.CameraFlag & FLAG_CG_LOWHCG) == FLAG_CG_LOWHCG)
                {
                    // Only exact 0, 1 and 2 are remapped; a fractional gain such as 1.5 matches
                    // none, and the int cast below sends 1, which is the LOW_HCG code.
                    if (gain == 0) { gain = CAMERA_LOW_CG; }
                    else if (gain == 1) { gain = CAMERA_HCG; }
                    else if (gain == 2) { gain = CAMERA_LOW_HCG; }
                    return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_CG, (int)gain);
                }
                else if ((cameraInfo.CameraFlag & FLAG_CG_HIGH) == FLAG_CG_HIGH)
                {
                    // The int cast truncates, so 0.7 is sent as 0.
                    return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_CG, (int)gain);
                }
                else
                {
                    // The raw range is read again so the dB value can be clamped in the driver's
                    // units after conversion.
                    var re = toupcam.get_ExpoAGainRange(out var min1, out var max1, out var def);

                    if (re)
                    {
                        // Converts dB back to 100 times the multiple: 6 dB gives 10^0.3 * 100 =
                        // 199.5, which the ushort cast below truncates to 199.
                        gain = (float)(Math.Pow(10.0, gain / 20) * 100);

                        gain = Math.Min(max1, Math.Max(gain, min1));
                    }

                    return toupcam.put_ExpoAGain((ushort)gain);
                }
            }

            return false;
        }

        /// <summary>
        /// 设置超频
        /// <para>0: no overclock</para>
        /// <para>1: overclock to level 1</para>
        /// <para>n: overclock to level n</para>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetOverclockMax(int value)
        {
            // The level is forwarded unchanged; GetOverclockMax reads the highest level the driver
            // accepts.
            return toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_OVERCLOCK, value);
        }

        /// <summary>
        /// 获取最大倍频次数的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetOverclockMax(out int value)
        {
            //包括0
            return toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_OVERCLOCK_MAX, out value);
        }



        /// <summary>
        /// Packs the record into StructBrireToInf, serializes it with ToBytes and writes it to
        /// EEPROM offset 0, where GetBrireToInf reads it.
        /// </summary>
        public bool SetBrireToInf(BrireToInf inf)
        {
            // The struct field takes 300 entries; a FixedCount above 300 would throw
            // IndexOutOfRangeException in the loop, and unused entries stay 0.
            ushort[] fixedWavelengths = new ushort[300];
            for (int i = 0; i < inf.FixedCount; i++)
            {
                // Wavelengths are stored as tenths in a ushort, truncated: 532.56 becomes 5325.
                fixedWavelengths[i] = (ushort)(inf.FixedWavelengths[i] * 10);
            }
            // Bit 0 marks a prototype and bit 1 a neutral unit; GetBrireToInf decodes the same
            // bits.
            ulong flag = (inf.IsNeutral ? 0x02ul : 0x00ul) | (inf.IsPrototype ? 0x01ul : 0x00ul);

            // Flag 0xBB is the marker GetBrireToInf checks; band start and count are stored for
            // the record's own Binning value.
            StructBrireToInf spec = new StructBrireToInf
            {
                Flag = 0xBB,/**< usually 0xBB is used to identidy a valide one. */
                Properties = flag,/**< reservation for properties, currently only support (0x01: is a prototype; 0x02: is a Neutral). */
                DeviceCode = inf.DeviceCode,/**< the model code of the device. */
                DisplayModel = inf.DisplayModel.String2Bytes(60, "utf-8"),/**< display model name, left for further. */
                InternalSN = inf.InternalSN.String2Bytes(60, "utf-8"),/**< internal serial number. */
                InstrumentSN = inf.InstrumentSN.String2Bytes(60, "utf-8"),/**< the instrument serial number, write from PC. */
                ReverseX = (byte)(inf.ReverseX ? 0x01 : 0x00),/**< 1 to reverse channel, 0 to use original one. */
                ReverseY = (byte)(inf.ReverseY ? 0x01 : 0x00),/**< 1 to reverse channel, 0 to use original one. */
                SoftwareVersion = inf.SoftwareVersion.String2Bytes(60, "utf-8"),/**< software version x.x.x. */
                HardwareVersion = inf.HardwareVersion.String2Bytes(60, "utf-8"),/**< hardware version x.x.x. */
                Description = inf.Description.String2Bytes(60, "utf-8"),/**< description of the instrument. */
                PixelSize = inf.PixelSize,/**< pixel size in mm. */
                Binning = inf.Binning,/**< binning, from 1 to 255. */
                Bands = inf.Bands,/**< maximum number of bands of instrument (on binning 1*1 mod). */
                BandStart = inf.GetBandStart(inf.Binning),/**< start pixel number on the sensor, from 0. */
                BandNumber = inf.GetBandNumber(inf.Binning),/**< band number on the sensor. */
                Coefficients = inf.Coefficients,/**< coefficients. */
                SensorType = (byte)inf.SensorType,/**< sensor type. */
                SensorSN = inf.SensorSN.String2Bytes(60, "utf-8"),/**< sensor serial number. */
                FixedCount = (ushort)inf.FixedCount,/**< fixed wavelength count*/
                FixedWavelengths = fixedWavelengths,/**< fixed wavelength*/
                CreateTime = CmdHelper.ConvertDateTimeInt(inf.CreateTime),/**< create time*/
                Reserve = new byte[40]/**< reserved*/
            };

            // Offset 0 must match the offset used by GetBrireToInf.
            uint index = 0;
            var bytes = spec.ToBytes();

            // Success means the driver reported writing exactly as many bytes as the serialized
            // record holds.
            return toupcam.write_EEPROM(index, bytes) == bytes.Length;
        }

        /// <summary>
        /// Reads as many bytes as Marshal.SizeOf reports for the struct, so this size and the bytes
        /// ToBytes writes must agree.
        /// </summary>
        public bool GetBrireToInf(out BrireToInf inf)
        {
            // inf stays null when the read fails or the marker is missing.
            inf = null;
            uint index = 0;
            var bufSize = Marshal.SizeOf(new StructBrireToInf());
            var buf = new byte[bufSize];
            var re = toupcam.read_EEPROM(index, buf) == buf.Length;
            if (re)
            {
                var oinf = buf.ToStruct<StructBrireToInf>();
                // The 0xBB marker written by SetBrireToInf marks a valid record. Without it the
                // method returns true with inf left null.
                if (oinf.Flag == 0xBB)
                {
                    // The array is sized by the stored count, and each value is divided back from
                    // tenths: 5325 becomes 532.5.
                    float[] fixedWavelengths = new float[oinf.FixedCount];
                    for (int i = 0; i < oinf.FixedCount; i++)
                    {
                        fixedWavelengths[i] = oinf.FixedWavelengths[i] / 10f;
                    }
                    inf = new BrireToInf
                    {
                        DeviceCode = oinf.DeviceCode,
                        DisplayModel = oinf.DisplayModel.Bytes2String(),
                        InternalSN = oinf.InternalSN.Bytes2String(),
                        InstrumentSN = oinf.InstrumentSN.Bytes2String(),
                        SensorType = (EnumSensorType)oinf.SensorType,
                        SensorSN = oinf.SensorSN.Bytes2String(),
                        Coefficients = oinf.Coefficients,
                        Binning = oinf.Binning,
                        Bands = oinf.Bands,
                        BandStart = oinf.BandStart,
                        BandNumber = oinf.BandNumber,
                        FixedWavelengths = fixedWavelengths,
                        PixelSize = oinf.PixelSize,
                        SoftwareVersion = oinf.SoftwareVersion.Bytes2String(),
                        HardwareVersion = oinf.HardwareVersion.Bytes2String(),
                        Description = oinf.Description.Bytes2String(),
                        ReverseX = oinf.ReverseX == 0x01,
                        ReverseY = oinf.ReverseY == 0x01,
                        CreateTime = CmdHelper.ConvertIntDateTime(oinf.CreateTime),
                        IsPrototype = (oinf.Properties & 0x01) == 0x01,
                        IsNeutral = (oinf.Properties & 0x02) == 0x02
                    };
                }
            }
            // Reports only whether the EEPROM read was complete, so callers must check inf for
            // null to know whether a record was found.
            return re;
        }

    }
}
