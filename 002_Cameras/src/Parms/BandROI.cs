/*
 * Holds the band ROI parameters. BandZone is one numbered zone with an enable flag and an Integer
 * offset and size, each carrying max, min, step and value. BandROI wraps the list of zones, and
 * both classes report ParamType BandROI.
 */
using System.Collections.Generic;

namespace Cameras.Parms
{
    /// <summary>
    /// 波段ROI的一个区域：偏移与大小
    /// </summary>
    public class BandZone : IBaseParam
    {
        public BandZone(int index, bool enable, Integer offset, Integer size)
        {
            Index = index;
            Enable = enable;
            Offset = offset;
            Size = size;
        }

        /// <summary>
        /// The zone number. ToupcamCamera accepts only 0.
        /// </summary>
        public int Index { get; set; }

        public bool Enable { get; set; }

        public Integer Offset { get; set; }

        public Integer Size { get; set; }

        public EnumParamType ParamType => EnumParamType.BandROI;
    }

    /// <summary>
    /// 波段ROI区域
    /// </summary>
    public class BandROI : IBaseParam
    {
        public BandROI(List<BandZone> bandZones)
        {
            BandZones = bandZones;
        }

        public List<BandZone> BandZones { get; set; }

        public EnumParamType ParamType => EnumParamType.BandROI;
    }
}
