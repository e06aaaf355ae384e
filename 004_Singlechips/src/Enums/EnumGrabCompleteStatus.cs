namespace Singlechips.Enums
{
    /// <summary>
    /// 抓取完成状态
    /// </summary>
    public enum EnumGrabCompleteStatus
    {
        /// <summary>
        /// The values are implicit 0 and 1; the order matters.
        /// </summary>
        DataCompletion,//数据完成
        DataAndMotorCompletion,//马达和数据都完成
    }
}
