/*
 * Converts between the fixed-layout StructDeviceInfo exchanged with the device and an object with
 * plain strings and booleans. Parse(StructDeviceInfo) decodes byte fields to strings and flags to
 * booleans, and Parse(DeviceInfo) encodes them back. Both directions use EnumProperties as the bit
 * layout, with motor and wavelength stored inverted as disable bits. A round trip writes
 * ModelDisplayFlag, LimitTimes and any other Properties bits back as zero.
 */
using Singlechips.Enums;
using Singlechips.Structs;

namespace Singlechips
{
    public class DeviceInfo
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceCode { get; set; }
        /// <summary>
        /// 机器厂家编号
        /// </summary>
        public string InternalNumber { get; set; }
        /// <summary>
        /// 显示的型号名称
        /// </summary>
        public string DisplayModel { get; set; }
        /// <summary>
        /// 机器SN
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// 硬件版本
        /// </summary>
        public string HardwareVersion { get; set; }
        /// <summary>
        /// 样机标志
        /// </summary>
        public bool IsPrototype { get; set; }
        /// <summary>
        /// 中性机器标志
        /// </summary>
        public bool IsNeutral { get; set; }
        /// <summary>
        /// 快门
        /// </summary>
        public bool BlackCalibrationShutter { get; set; }
        /// <summary>
        /// 波长
        /// </summary>
        public bool EnableWavelength { get; set; }
        /// <summary>
        /// 马达
        /// </summary>
        public bool EnableMotor { get; set; }

        /// <summary>
        /// A flag byte counts as set only when it equals 1, so 2 or 0xFF read as false. Each
        /// Properties test masks one bit: with only DisableMotor set, EnableMotor becomes false
        /// while EnableWavelength stays true and BlackCalibrationShutter false.
        /// </summary>
        public static DeviceInfo Parse(StructDeviceInfo info)
        {
            return new DeviceInfo
            {
                DeviceCode = info.DeviceCode,
                InternalNumber = CmdHelper.Bytes2String(info.InternalNumber),
                DisplayModel = CmdHelper.Bytes2String(info.DisplayModel),
                SerialNumber = CmdHelper.Bytes2String(info.SerialNumber),
                SoftwareVersion = CmdHelper.Bytes2String(info.SoftwareVersion),
                HardwareVersion = CmdHelper.Bytes2String(info.HardwareVersion),
                IsPrototype = info.PrototypeFlag == 1,
                IsNeutral = info.NeutralFlag == 1,
                BlackCalibrationShutter = (info.Properties & (uint)EnumProperties.BlackCalibrationShutter) == (uint)EnumProperties.BlackCalibrationShutter,
                EnableMotor = !((info.Properties & (uint)EnumProperties.DisableMotor) == (uint)EnumProperties.DisableMotor),
                EnableWavelength = !((info.Properties & (uint)EnumProperties.DisableWavelength) == (uint)EnumProperties.DisableWavelength),
            };
        }

        public static StructDeviceInfo Parse(DeviceInfo info)
        {
            // Builds the bitmask from the three booleans only, and the inverted ones add their
            // disable bit when false: shutter on, wavelength off and motor on give
            // BlackCalibrationShutter | DisableWavelength.
            uint props =(((info.BlackCalibrationShutter? (uint)EnumProperties.BlackCalibrationShutter:0u) |
                (info.EnableWavelength? 0u: (uint)EnumProperties.DisableWavelength) |
                (info.EnableMotor? 0u: (uint)EnumProperties.DisableMotor)));
            // Flag gets the fixed value 0x56, and DeviceCode is narrowed to ushort, so codes above
            // 65535 keep only their low 16 bits; each string goes to String2Bytes with 30 and the
            // utf-8 encoding name.
            return new StructDeviceInfo
            {
                Flag = 0x56,
                DeviceCode = (ushort)info.DeviceCode,
                InternalNumber = CmdHelper.String2Bytes(info.InternalNumber, 30, "utf-8"),
                DisplayModel = CmdHelper.String2Bytes(info.DisplayModel, 30, "utf-8"),
                SerialNumber = CmdHelper.String2Bytes(info.SerialNumber, 30, "utf-8"),
                SoftwareVersion = CmdHelper.String2Bytes(info.SoftwareVersion, 30, "utf-8"),
                HardwareVersion = CmdHelper.String2Bytes(info.HardwareVersion, 30, "utf-8"),
                ModelDisplayFlag = 0,
                PrototypeFlag = (byte)(info.IsPrototype ? 1 : 0),
                NeutralFlag = (byte)(info.IsNeutral ? 1 : 0),
                LimitTimes = 0,
                Properties = props,
            };
        }
    }


}
