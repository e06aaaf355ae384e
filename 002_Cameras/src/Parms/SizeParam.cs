/*
 * Integer sizes with a step. SizeParam holds unsigned Inc, Max, Min and Value for the Samples
 * (spatial) and Bands (spectral) dimensions, and each subclass adds only its EnumParamType.
 * Integer is a separate signed holder with the same four fields. It is not an IBaseParam, and
 * BandZone uses it for offset and size.
 */
namespace Cameras.Parms
{
    /// <summary>
    /// 尺寸参数：步长、最大、最小、当前值
    /// </summary>
    public abstract class SizeParam : IBaseParam
    {
        /// <summary>
        /// The order is inc, max, min, value, unlike Integer's max, min, inc, value. Mixing the two
        /// up stores wrong limits without any error.
        /// </summary>
        protected SizeParam(uint inc, uint max, uint min, uint value)
        {
            Inc = inc;
            Max = max;
            Min = min;
            Value = value;
        }

        public uint Inc { get; set; }

        public uint Max { get; set; }

        public uint Min { get; set; }

        public uint Value { get; set; }

        public abstract EnumParamType ParamType { get; }
    }

    /// <summary>
    /// 空间维度
    /// </summary>
    public class Samples : SizeParam
    {
        public Samples(uint inc, uint max, uint min, uint value) : base(inc, max, min, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.Samples;
    }

    /// <summary>
    /// 光谱维度
    /// </summary>
    public class Bands : SizeParam
    {
        public Bands(uint inc, uint max, uint min, uint value) : base(inc, max, min, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.Bands;
    }

    /// <summary>
    /// 整数：最大、最小、步长、当前值
    /// </summary>
    public class Integer
    {
        public Integer(int max, int min, int inc, int value)
        {
            Max = max;
            Min = min;
            Inc = inc;
            Value = value;
        }

        public int Max { get; set; }

        public int Min { get; set; }

        public int Inc { get; set; }

        public int Value { get; set; }
    }
}
