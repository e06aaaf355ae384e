/*
 * Plain data holder that ReadBattery.Handle fills from a battery reply frame.
 */
using Singlechips.Enums;

namespace Singlechips.Entities
{
    /// <summary>
    /// 电池的状态
    /// </summary>
    public class Battery
    {
        /// <summary>
        /// 当前工作状态
        /// </summary>
        public EnumBatteryState State { get; set; }
        /// <summary>
        /// 当前的电量
        /// </summary>
        public float ElectricityLevel { get; set; }
        /// <summary>
        /// True when reply byte 25 is 0x55; the next flag uses byte 26 the same way.
        /// </summary>
        public bool ChargingLearningCompletion { get; set; }
        public bool DischargeLearningCompletion { get; set; }
    }
}
