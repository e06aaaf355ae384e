using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// No Pack is set, so default alignment inserts padding; for example, a byte at offset 0 is
    /// followed by a ushort at offset 2. Changing the field order changes the binary layout.
    /// </summary>
    public struct StructDeviceInfo
    {
        /// <summary>
        /// 标记，禁止更改该标记值，用于判定板卡的当前参数是否被初始化过，如果被初始化过就不会再更改。驱动程序和相关软件同不允许再修改该值。客户侧也不允许修改该值，设备出厂前初始化一次即可。
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 设备代号 80 82 84 86
        /// </summary>
        public ushort DeviceCode;
        /// <summary>
        /// 内部型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] InternalNumber;
        /// <summary>
        /// 显示型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] DisplayModel;
        /// <summary>
        /// 产品序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SerialNumber;
        /// <summary>
        /// 软件版本
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SoftwareVersion;
        /// <summary>
        /// 硬件版本
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] HardwareVersion;
        /// <summary>
        /// 模型显示
        /// </summary>
        public byte ModelDisplayFlag;
        /// <summary>
        /// 试制标志
        /// </summary>
        public byte PrototypeFlag;
        /// <summary>
        /// 中性标志
        /// </summary>
        public byte NeutralFlag;
        /// <summary>
        /// 限制次数
        /// </summary>
        public ushort LimitTimes;
        /// <summary>
        /// 相机X轴起始位置
        /// </summary>
        public ushort CameraXStart;
        /// <summary>
        /// 相机Y轴起始位置
        /// </summary>
        public ushort CameraYStart;
        /// <summary>
        /// 设备属性
        /// </summary>
        public uint Properties;
    }
}
