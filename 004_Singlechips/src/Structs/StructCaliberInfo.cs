/*
 * Describes a fixed-size record of region and position settings. It holds a flag, type and count,
 * then five 40-byte region names with start and end X, Y and Z arrays of five floats each.
 * Preview, black, white, calibration, verify and internal-white positions follow, then pixel
 * pitch, screw pitch, motor settings and 19 reserved shorts. No StructLayout attribute is given,
 * so default sequential layout applies and alignment can insert padding bytes. For example,
 * Motor_DIR is a char marshaled as one byte under the default ANSI character set, and a padding
 * byte follows it before the two-byte Motor_Subdivision.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 区域信息
    /// </summary>
    public struct StructCaliberInfo
    {
        /// <summary>
        /// Flag, Type and Num are single bytes at the start of the record, before the region names.
        /// </summary>
        public byte Flag;
        public byte Type;
        public byte Num;
        /// <summary>
        /// 最多存5个测量坐标内插调用区域
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public AreaName[] AreaName;
        /// <summary>
        /// StartX through EndZ are six parallel arrays, each sized 5 like AreaName.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartX;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartZ;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndX;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndZ;
        /// <summary>
        /// 预览位置
        /// </summary>
        public float PreviewX;
        /// <summary>
        /// The preview position is a single point of three floats, with no end point.
        /// </summary>
        public float PreviewY;
        public float PreviewZ;
        /// <summary>
        /// 黑白标定位置
        /// </summary>
        public float BlackStartX;
        /// <summary>
        /// Black, White, Cal and Verify follow the same pattern: a start point and an end point in
        /// X, Y and Z, six floats per group.
        /// </summary>
        public float BlackStartY;
        public float BlackStartZ;
        public float BlackEndX;
        public float BlackEndY;
        public float BlackEndZ;
        public float WhiteStartX;
        public float WhiteStartY;
        public float WhiteStartZ;
        public float WhiteEndX;
        public float WhiteEndY;
        public float WhiteEndZ;
        /// <summary>
        /// 校准测试位置
        /// </summary>
        public float CalStartX;
        public float CalStartY;
        public float CalStartZ;
        public float CalEndX;
        public float CalEndY;
        public float CalEndZ;
        /// <summary>
        /// 设备自校验位置
        /// </summary>
        public float VerifyStartX;
        public float VerifyStartY;
        public float VerifyStartZ;
        public float VerifyEndX;
        public float VerifyEndY;
        public float VerifyEndZ;
        /// <summary>
        /// 设备内部白参考调用区域四通道
        /// </summary>
        public float InternalWhite_StartX;
        /// <summary>
        /// Only the start and end X are stored for the internal white region, two floats instead of
        /// six.
        /// </summary>
        public float InternalWhite_EndX;
        /// <summary>
        /// 像素物理像元(um) 3.45
        /// </summary>
        public float PixelPitch;
        /// <summary>
        /// 螺距4.23
        /// </summary>
        public float Pitch;
        /// <summary>
        /// 固定延时:系统默认20
        /// </summary>
        public short Motor_Delay;
        /// <summary>
        /// 步进电机方向设置
        /// </summary>
        public char Motor_DIR;
        /// <summary>
        /// 脉冲细分系数
        /// </summary>
        public short Motor_Subdivision;
        /// <summary>
        /// 设置马达测量速度
        /// </summary>
        public short Motor_MeasuringSpeed;
        /// <summary>
        /// 设置马达复位速度
        /// </summary>
        public short Motor_ResetSpeed;
        /// <summary>
        /// 设置马达排零速度
        /// </summary>
        public short Motor_ZeroSpeed;
        /// <summary>
        /// 设置马达排出通过系统使用的零点速度
        /// </summary>
        public short Motor_OutZeroSpeed;
        /// <summary>
        /// 马达加速度 100
        /// </summary>
        public short Motor_Acceleration;
        /// <summary>
        /// 马达减速度: 100
        /// </summary>
        public short Motor_Deceleration;
        /// <summary>
        /// 马达最大速度: 1666
        /// </summary>
        public short Motor_MaxSpeed;
        /// <summary>
        /// 保留19
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
        public short[] Reserve;
    }
}
