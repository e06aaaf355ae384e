/*
 * Float parameters that have a range. RangeParam stores Max, Min and Value, and each subclass
 * (frame rate, exposure time, gain) adds only its EnumParamType. Nothing clamps Value into the
 * range.
 */
namespace Cameras.Parms
{
    /// <summary>
    /// 有范围的数值参数
    /// </summary>
    public abstract class RangeParam : IBaseParam
    {
        /// <summary>
        /// Arguments come in the order max, min, value. ToupcamCamera passes the maximum first, so
        /// swapping arguments would silently invert the range.
        /// </summary>
        protected RangeParam(float max, float min, float value)
        {
            Max = max;
            Min = min;
            Value = value;
        }

        public float Max { get; set; }

        public float Min { get; set; }

        public float Value { get; set; }

        public abstract EnumParamType ParamType { get; }
    }

    /// <summary>
    /// 采集帧率
    /// </summary>
    public class AcquisitionFrameRate : RangeParam
    {
        public AcquisitionFrameRate(float max, float min, float value) : base(max, min, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.AcquisitionFrameRate;
    }

    /// <summary>
    /// 积分时间
    /// </summary>
    public class ExposureTime : RangeParam
    {
        public ExposureTime(float max, float min, float value) : base(max, min, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.ExposureTime;
    }

    /// <summary>
    /// 增益
    /// </summary>
    public class Gain : RangeParam
    {
        public Gain(float max, float min, float value) : base(max, min, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.Gain;
    }
}
