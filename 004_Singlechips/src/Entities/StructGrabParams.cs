namespace Singlechips.Entities
{
    /// <summary>
    /// 抓取参数结构体,波长不需要设置系统自己读取
    /// </summary>
    public struct StructGrabParams
    {
        /// <summary>
        /// 采集帧频
        /// </summary>
        public float AcquisitionFrameRate;
        /// <summary>
        /// 视场
        /// </summary>
        public int SpatialPixel;
        /// <summary>
        /// 合并行
        /// </summary>
        public byte SpatialBinning;
    }
}
