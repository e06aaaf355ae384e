namespace Singlechips.Enums
{
    /// <summary>
    /// 激光精度
    /// </summary>
    public enum EnumLaserAccuracy
    {
        /// <summary>
        /// The value is sent as a byte in the laser accuracy packet, so 0 is 0.1mm and 1 is 1mm.
        /// </summary>
        零点一毫米,//0.1mm
        一毫米,//1mm
    }
}
