namespace Singlechips.Enums
{
    /// <summary>
    /// 设备属性
    /// </summary>
    public enum EnumProperties
    {
        /// <summary>
        /// 黑标定快门
        /// </summary>
        BlackCalibrationShutter = 0x01,
        /// <summary>
        /// 禁止波长
        /// </summary>
        DisableWavelength = 0x02,
        /// <summary>
        /// 禁止马达
        /// </summary>
        DisableMotor = 0x04
    }
}
