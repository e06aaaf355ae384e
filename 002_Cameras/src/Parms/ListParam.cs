/*
 * Parameters chosen from a list of options. ListParam<T> pairs the allowed List with the current
 * Value, and each subclass fixes T to an enum and reports its own EnumParamType, so a caller can
 * tell which camera setting an object describes. The constructors store list and value as given,
 * with no check that Value appears in List. Of the subclasses, only SampleDirection and
 * BandDirection also have a parameterless constructor.
 */
using System.Collections.Generic;

namespace Cameras.Parms
{
    /// <summary>
    /// 从可选列表中选择的参数
    /// </summary>
    public abstract class ListParam<T> : IBaseParam
    {
        /// <summary>
        /// Leaves List null and Value at the default of T, which for an enum is its zero value.
        /// </summary>
        protected ListParam()
        {
        }

        protected ListParam(List<T> list, T value)
        {
            List = list;
            Value = value;
        }

        public List<T> List { get; set; }

        public T Value { get; set; }

        /// <summary>
        /// Abstract, so each subclass names the setting it stands for.
        /// </summary>
        public abstract EnumParamType ParamType { get; }
    }

    public class PixelFormat : ListParam<EnumPixelFormat>
    {
        public PixelFormat(List<EnumPixelFormat> list, EnumPixelFormat value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.PixelFormat;
    }

    /// <summary>
    /// SampleBinning and BandBinning share the EnumBinning option type and differ only in
    /// ParamType.
    /// </summary>
    public class SampleBinning : ListParam<EnumBinning>
    {
        public SampleBinning(List<EnumBinning> list, EnumBinning value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.SampleBinning;
    }

    public class BandBinning : ListParam<EnumBinning>
    {
        public BandBinning(List<EnumBinning> list, EnumBinning value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.BandBinning;
    }

    public class TriggerMode : ListParam<EnumTriggerMode>
    {
        public TriggerMode(List<EnumTriggerMode> list, EnumTriggerMode value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.TriggerMode;
    }

    public class TriggerActivation : ListParam<EnumTriggerActivation>
    {
        public TriggerActivation(List<EnumTriggerActivation> list, EnumTriggerActivation value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.TriggerActivation;
    }

    public class ExposureMode : ListParam<EnumExposureMode>
    {
        public ExposureMode(List<EnumExposureMode> list, EnumExposureMode value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.ExposureMode;
    }

    /// <summary>
    /// SampleDirection and BandDirection both use EnumDirection; ParamType is what distinguishes
    /// them.
    /// </summary>
    public class SampleDirection : ListParam<EnumDirection>
    {
        public SampleDirection()
        {
        }

        public SampleDirection(List<EnumDirection> list, EnumDirection value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.SampleDirection;
    }

    public class BandDirection : ListParam<EnumDirection>
    {
        public BandDirection()
        {
        }

        public BandDirection(List<EnumDirection> list, EnumDirection value) : base(list, value)
        {
        }

        public override EnumParamType ParamType => EnumParamType.BandDirection;
    }
}
