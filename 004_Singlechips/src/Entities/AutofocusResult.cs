using System;

namespace Singlechips.Entities
{
    /// <summary>
    /// 自动对焦结果
    /// </summary>
    public class AutofocusResult
    {
        /// <summary>
        /// 是否由强度最大值点找到了最佳拟合点
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// 激光测距距离
        /// </summary>
        public float LaserRangingDistance { get; set; }
        /// <summary>
        /// 推镜物镜结果
        /// </summary>
        public Int16 LensPosition { get; set; }
    }
}
