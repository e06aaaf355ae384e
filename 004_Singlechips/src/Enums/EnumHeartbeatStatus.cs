namespace Singlechips.Enums
{
    /// <summary>
    /// 心跳状态
    /// </summary>
    public enum EnumHeartbeatStatus
    {
        /// <summary>
        /// 不可切换
        /// </summary>
        NotSwitchable,
        /// <summary>
        /// 可切换
        /// </summary>
        Switchable,
    }
}
