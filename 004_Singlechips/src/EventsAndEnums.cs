using Singlechips.Enums;

namespace Singlechips
{
    /// <summary>
    /// 点击事件
    /// </summary>
    public delegate void ClickEvent();

    /// <summary>
    /// 连接状态变化事件
    /// </summary>
    /// <param name="connectName">连接名称</param>
    /// <param name="isConnected">连接状态</param>
    public delegate void ConnectChangeEvent(string connectName, bool isConnected);

    /// <summary>
    /// 连接类型
    /// </summary>
    public enum EnumConnectionType
    {
        /// <summary>
        /// The numeric values are part of the interface; keep them stable.
        /// </summary>
        PC_IN = 0,
        PC_OUT = 1,
    }

    /// <summary>
    /// 马达模式
    /// </summary>
    public enum EnumMotorMode
    {
        Image = 0,
        Line = 1,
        /// <summary>
        /// Value 2 is unused; Preview is explicitly 3.
        /// </summary>
        Preview = 3,
    }

    /// <summary>
    /// 测量完成事件
    /// </summary>
    /// <param name="completeStatus">完成状态</param>
    public delegate void MeasureCompleteEvent(EnumGrabCompleteStatus completeStatus);
}
