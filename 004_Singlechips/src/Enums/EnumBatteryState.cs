namespace Singlechips.Enums
{
    /// <summary>
    /// 电池状态
    /// </summary>
    public enum EnumBatteryState
    {
        /// <summary>
        /// The values are implicit 0, 1 and 2, so reordering changes them.
        /// </summary>
        Normal,//正常
        Charging,//充电
        Discharge,//放电
    }
}
