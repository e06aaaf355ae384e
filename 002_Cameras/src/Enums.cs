/*
 * Shared enumerations for sensor identity, acquisition settings, change notifications and error
 * reporting. FeatureCamera parses several of them from camera feature text by name or by number,
 * so member names and values must match what the cameras report.
 */
namespace Cameras
{
    /// <summary>
    /// 传感器类型；参数文件按数值保存
    /// </summary>
    public enum EnumSensorType
    {
        /// <summary>
        /// Values are stored, so new members belong at the end; inserting one earlier shifts every
        /// saved type.
        /// </summary>
        None,
        CamB,
        CamH,
        CamT,
        CamTCL,
        CamHam,
        CamMV,
        CamTH,
        CamTHCL,
        CamR,
        CamTG,
    }

    /// <summary>
    /// 相机连接方式
    /// </summary>
    public enum EnumConnectionMethod
    {
        UsbBase,
        Usb30,
        USB2,
        USB3,
        USB2_USB3,
        GigE,
        CameraLink,
    }

    /// <summary>
    /// 像素合并，数值为合并倍数
    /// </summary>
    public enum EnumBinning
    {
        /// <summary>
        /// FeatureCamera casts int.Parse of the binning text straight to this type.
        /// </summary>
        Binning1 = 1,
        Binning2 = 2,
        Binning4 = 4,
        Binning8 = 8,
    }

    /// <summary>
    /// 像素格式
    /// </summary>
    public enum EnumPixelFormat
    {
        /// <summary>
        /// FeatureCamera parses the PixelFormat entries into these names with Enum.Parse, which
        /// throws on an entry not listed here.
        /// </summary>
        Mono8,
        Mono10,
        Mono12,
        Mono14,
        Mono16,
    }

    /// <summary>
    /// 曝光模式
    /// </summary>
    public enum EnumExposureMode
    {
        /// <summary>
        /// Parsed by name from the ExposureAuto entries in the same way.
        /// </summary>
        Off,
        Once,
        Continuous,
        Gradient,
    }

    /// <summary>
    /// 触发模式
    /// </summary>
    public enum EnumTriggerMode
    {
        /// <summary>
        /// FeatureCamera maps the camera text Off to Off and any other text to Line1.
        /// </summary>
        Off,
        Line1,
    }

    /// <summary>
    /// 触发激活方式
    /// </summary>
    public enum EnumTriggerActivation
    {
        RisingEdge,
        FallingEdge,
        LevelHigh,
        LevelLow,
    }

    /// <summary>
    /// 方向；Forward与Original是同一状态
    /// </summary>
    public enum EnumDirection
    {
        Original,
        Reverse,
        Forward = Original,
    }

    /// <summary>
    /// 参数类型；OpenCamera按此顺序设置参数（合并在ROI之前）
    /// </summary>
    public enum EnumParamType
    {
        TriggerMode,
        TriggerActivation,
        PixelFormat,
        SampleBinning,
        BandBinning,
        Samples,
        Bands,
        BandROI,
        ExposureMode,
        ExposureTime,
        Gain,
        AcquisitionFrameRate,
        SampleDirection,
        BandDirection,
        Wavelength,
    }

    /// <summary>
    /// 错误代码；其名称即错误信息
    /// </summary>
    public enum EnumResultErrorCode
    {
        /// <summary>
        /// FeatureCamera passes these codes to ResultErrorMessage when it throws.
        /// </summary>
        未找到相机参数文件,
        未找到采集卡配置文件,
        初始化相机失败,
        开启相机失败,
        开始采集失败,
        停止采集失败,
        获取相机参数失败,
    }
}
