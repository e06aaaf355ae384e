/*
 * Holds one device's calibration and configuration and converts it to and from text made of "key =
 * value" lines. FromFile checks that the file exists and ends in .briretoinf, decrypts the file
 * text through EncryptTool and passes it to FromText. FromText fills a new instance key by key and
 * keeps lines whose keys it does not know. ToString builds the same line format and returns it
 * encrypted with the same key string, and Save writes that result to disk. Save and FromFile
 * therefore form the round trip, while FromText expects text that is already decrypted. The band
 * getters rescale the stored band values by the stored Binning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Cameras.Tools;
using Hyperspectral.Tools;

namespace Cameras
{
    /// <summary>
    /// Per-device calibration and configuration, stored as encrypted "key = value" lines in a
    /// .briretoinf file.
    /// </summary>
    public class BrireToInf
    {
        /// <summary>
        /// 定制化需要波长数据.每30个一个数组
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Wavelengths;

        /// <summary>
        /// 定制化需要像素数据.每30个一个数组
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Pixels;

        /// <summary>
        /// 设备型号代码
        /// </summary>
        public int DeviceCode { get; set; }

        /// <summary>
        /// 设备显示型号
        /// </summary>
        public string DisplayModel { get; set; }

        /// <summary>
        /// 内部序列号
        /// </summary>
        public string InternalSN { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public string InstrumentSN { get; set; }

        /// <summary>
        /// 传感器类型
        /// </summary>
        public EnumSensorType SensorType { get; set; }

        /// <summary>
        /// 传感器序列号
        /// </summary>
        public string SensorSN { get; set; }

        /// <summary>
        /// 光谱标定系数
        /// </summary>
        public float[] Coefficients { get; set; }

        /// <summary>
        ///  总波段
        /// </summary>
        public uint Bands { get; set; }

        /// <summary>
        /// Band start as stored at the stored Binning; other code can only read it through
        /// GetBandStart, which rescales it.
        /// </summary>
        public int BandStart { private get; set; }

        /// <summary>
        /// Band count as stored at the stored Binning; other code can only read it through
        /// GetBandNumber.
        /// </summary>
        public int BandNumber { private get; set; }

        /// <summary>
        /// Moves the stored start to another binning factor by multiplying by Binning and dividing
        /// by the requested factor with integer division. For example, BandStart 100 at Binning 2
        /// gives 100*2/1 = 200 for binning 1 and 100*2/4 = 50 for binning 4. A binning of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int GetBandStart(int binning = 1)
        {
            return BandStart * Binning / binning;
        }

        /// <summary>
        /// Uses the same rescaling as GetBandStart for the band count. For example, BandNumber 300
        /// at Binning 1 gives 300*1/2 = 150 for binning 2, and 301 also gives 150 because the
        /// division truncates.
        /// </summary>
        public int GetBandNumber(int binning = 1)
        {
            return BandNumber * Binning / binning;
        }


        /// <summary>
        /// 固定水果分选机波长数据
        /// </summary>
        public float[] FixedWavelengths { get; set; }

        /// <summary>
        /// Number of fixed output wavelengths: the length of FixedWavelengths when that list has
        /// entries, otherwise a count tied to a few device codes, and 0 for any other code.
        /// Camera.OpenCamera treats 0 as a device that accepts band binning changes, and
        /// Camera.GetWavelength switches on the same device codes with matching counts.
        /// </summary>
        public int FixedCount
        {
            get
            {
                var count = 0;
                // A non-empty list read from the file takes precedence over the device code.
                if (FixedWavelengths != null && FixedWavelengths.Length > 0)
                {
                    count = FixedWavelengths.Length;
                }
                else
                {
                    // Each listed code maps to its own band count, for example 5060 gives 60; any
                    // other code leaves count at 0.
                    switch (DeviceCode)
                    {
                        case 5030:
                            count = 30;
                            break;
                        case 5060:
                            count = 60;
                            break;
                        case 5090:
                            count = 90;
                            break;
                        case 50120:
                            count = 120;
                            break;
                        case 50150:
                            count = 150;
                            break;
                        case 50180:
                            count = 180;
                            break;
                    }
                }

                return count;
            }
        }


        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// 硬件版本
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// 是否原型机
        /// </summary>
        public bool IsPrototype { get; set; }

        /// <summary>
        /// 中性样品
        /// </summary>
        public bool IsNeutral { get; set; }

        /// <summary>
        /// 介绍
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 像素合并
        /// </summary>
        public byte Binning { get; set; } = 1;

        /// <summary>
        /// 像素大小
        /// </summary>
        public float PixelSize { get; set; } = 5.86f;

        /// <summary>
        /// X是否反转
        /// </summary>
        public bool ReverseX { get; set; }

        /// <summary>
        /// Y是否反转
        /// </summary>
        public bool ReverseY { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 是否需要波长数据
        /// </summary>
        public bool EnableWavelength { get; set; } = true;
        public bool EnableMotor { get; set; }
        public bool BlackCalibrationShutter { get; set; }


        /// <summary>
        /// Whole original lines whose key matched no case in FromText, kept in reading order so
        /// that ToString can write them back unchanged.
        /// </summary>
        List<string> UnknownFields { get; set; } = new List<string>();

        /// <summary>
        /// 从文本转为BrireToInf
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static BrireToInf FromText(string text)
        {
            // Properties not named in the text keep their initial values, such as Binning 1,
            // PixelSize 5.86 and CreateTime set to the moment of construction.
            var brireToInf = new BrireToInf();
            // Lines are separated by the running platform's Environment.NewLine, and empty lines
            // are dropped.
            var fields = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var field in fields)
            {
                // Lines without '=' are ignored, which also skips the bare header line that
                // ToString writes first.
                if (string.IsNullOrEmpty(field) ||
                    !field.Contains("=")) continue;

                // The key is the part before the first '=', and the value is only the part between
                // the first and any second '='; anything after a second '=' is not kept.
                var value = field.Split('=');
                if (value.Length < 2) continue;

                // Keys are trimmed and lower-cased, so "Device Code" and "device code" reach the
                // same case.
                var key = value[0].Trim().ToLower();
                var fieldValue = value[1].Trim();

                switch (key)
                {
                    case "device code":
                        // Inside the switch, continue moves on to the next line of the text, so a
                        // value that fails to parse leaves the property at its current value.
                        if (!int.TryParse(fieldValue, out var temp)) continue;
                        brireToInf.DeviceCode = temp;
                        break;
                    case "display model":
                        brireToInf.DisplayModel = fieldValue;
                        break;
                    case "internal sn":
                        brireToInf.InternalSN = fieldValue;
                        break;
                    case "instrument sn":
                        brireToInf.InstrumentSN = fieldValue;
                        break;
                    case "sensor sn":
                        brireToInf.SensorSN = fieldValue;
                        break;
                    case "sensor type":
                        // Enum.TryParse with ignoreCase accepts either a member name or its
                        // number; ToString writes the number.
                        if (!Enum.TryParse(fieldValue, true, out EnumSensorType sensorType)) continue;
                        brireToInf.SensorType = sensorType;
                        break;
                    case "coefficients":
                        var coefficients = fieldValue.Split(',');
                        // The array gets one slot per comma-separated part. A part that does not
                        // parse leaves 0 in its slot, so "1.5,x,2" gives {1.5, 0, 2}. Here
                        // continue belongs to the for loop and moves on to the next part.
                        brireToInf.Coefficients = new float[coefficients.Length];
                        for (var i = 0; i < coefficients.Length; i++)
                        {
                            if (!float.TryParse(coefficients[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var c)) continue;
                            brireToInf.Coefficients[i] = c;
                        }

                        break;
                    case "binning":
                        // The value must fit in a byte (0 to 255). It is the factor GetBandStart
                        // and GetBandNumber multiply by, so 0 makes both return 0.
                        if (!byte.TryParse(fieldValue, out var binning)) continue;
                        brireToInf.Binning = binning;
                        break;
                    case "bands":
                        // Camera.GetWavelength scales this count by Binning to size its wavelength
                        // arrays.
                        if (!uint.TryParse(fieldValue, out var bands)) continue;
                        brireToInf.Bands = bands;
                        break;
                    case "band start":
                        if (!int.TryParse(fieldValue, out var bandStart)) continue;
                        brireToInf.BandStart = bandStart;
                        break;
                    case "band number":
                        if (!int.TryParse(fieldValue, out var bandNumber)) continue;
                        brireToInf.BandNumber = bandNumber;
                        break;
                    case "fixed wavelengths":
                        var fixedValues = fieldValue.Split(',');
                        // Uses the same per-part parsing as the coefficients. A non-empty list
                        // here overrides the device-code count in FixedCount and the built-in
                        // grids in Camera.GetWavelength.
                        brireToInf.FixedWavelengths = new float[fixedValues.Length];
                        for (int i = 0; i < fixedValues.Length; i++)
                        {
                            if (float.TryParse(fixedValues[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var c))
                            {
                                brireToInf.FixedWavelengths[i] = c;
                            }
                        }

                        break;
                    case "pixel size":
                        // Parsed with the current culture, unlike the list values, which matches
                        // ToString because it also writes this value with the current culture.
                        if (!float.TryParse(fieldValue, out var pixelSize)) continue;
                        brireToInf.PixelSize = pixelSize;
                        break;
                    case "wavelengths":
                        var wavelengths = fieldValue.Split(',');
                        // Uses the same per-slot parsing as the coefficients: a part that does not
                        // parse leaves 0 in its slot.
                        brireToInf.Wavelengths = new float[wavelengths.Length];
                        for (var i = 0; i < wavelengths.Length; i++)
                        {
                            if (!float.TryParse(wavelengths[i], NumberStyles.Float,
                                CultureInfo.InvariantCulture, out var c)) continue;
                            brireToInf.Wavelengths[i] = c;
                        }

                        break;
                    case "pixels":
                        var pixels = fieldValue.Split(',');
                        // Uses the same per-slot parsing: a part that does not parse leaves 0.
                        brireToInf.Pixels = new float[pixels.Length];
                        for (var i = 0; i < pixels.Length; i++)
                        {
                            if (!float.TryParse(pixels[i], NumberStyles.Float,
                                CultureInfo.InvariantCulture, out var c)) continue;
                            brireToInf.Pixels[i] = c;
                        }

                        break;
                    case "software version":
                        brireToInf.SoftwareVersion = fieldValue;
                        break;
                    case "hardware version":
                        brireToInf.HardwareVersion = fieldValue;
                        break;
                    case "description":
                        brireToInf.Description = fieldValue;
                        break;
                    case "create time":
                        // Read with the invariant culture that ToString writes it with;
                        // AdjustToUniversal converts the parsed time to UTC.
                        if (!DateTime.TryParse(fieldValue, CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal, out var date)) continue;
                        brireToInf.CreateTime = date;
                        break;
                    case "prototype":
                        // bool.TryParse accepts "True" or "False" in any letter case, which
                        // matches what ToString writes.
                        if (!bool.TryParse(fieldValue, out var prototype)) continue;
                        brireToInf.IsPrototype = prototype;
                        break;
                    case "neutral":
                        if (!bool.TryParse(fieldValue, out var neutral)) continue;
                        brireToInf.IsNeutral = neutral;
                        break;
                    case "reverse x":
                        if (!bool.TryParse(fieldValue, out var reverseX)) continue;
                        brireToInf.ReverseX = reverseX;
                        break;
                    case "reverse y":
                        if (!bool.TryParse(fieldValue, out var reverseY)) continue;
                        brireToInf.ReverseY = reverseY;
                        break;
                    default:
                        // The whole untrimmed line is kept, not just its key and value.
                        brireToInf.UnknownFields.Add(field);
                        break;
                }
            }

            return brireToInf;
        }

        /// <summary>
        /// 从文件转为brireToInf
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static BrireToInf FromFile(string fileName)
        {
            // Existence is checked first, so a missing file with the wrong extension reports
            // FileNotFoundException.
            if (!System.IO.File.Exists(fileName))
            {
                throw new System.IO.FileNotFoundException("文件不存在");
            }

            // The extension comparison is exact and case-sensitive, so a name ending in
            // ".BrireToInf" is rejected.
            if (System.IO.Path.GetExtension(fileName) != ".briretoinf")
            {
                throw new FormatException("文档格式错误");
            }

            // Before parsing, the file text is decrypted with the same key string that ToString
            // encrypts with.
            return FromText(EncryptTool.Decrypt(System.IO.File.ReadAllText(fileName), "ENCRYPTION_KEY_PLACEHOLDER"));
        }

        /// <summary>
        ///  保存brireToInf到文件
        ///  path 路径名
        ///  brireToInf
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="brireToInf"></param>
        public static void Save(string fileName, BrireToInf brireToInf)
        {
            try
            {
                // Appends the extension when it is missing, so "cam1" is saved as
                // "cam1.briretoinf" and "cam1.txt" as "cam1.txt.briretoinf".
                if (System.IO.Path.GetExtension(fileName) != ".briretoinf")
                {
                    fileName += ".briretoinf";
                }

                // The file is overwritten rather than appended to, and it is written as UTF-8
                // without a byte order mark.
                using (var writer = new System.IO.StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    // ToString already returns the encrypted text, so ciphertext is what gets
                    // written.
                    writer.Write(brireToInf.ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// brireToInF对象转换为字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var text = new StringBuilder();
            // This header line has no '=', so FromText skips it when reading the text back.
            text.AppendLine("BrireTo");
            text.AppendLine("description = File Imported into BrireTo.");
            text.AppendLine(string.Format("device code = {0}", DeviceCode));
            text.AppendLine("display model = " + DisplayModel);
            text.AppendLine("internal sn = " + InternalSN);
            text.AppendLine("instrument sn = " + InstrumentSN);
            text.AppendLine("sensor sn = " + SensorSN);
            // The float lists and the create time are written with the invariant culture they are
            // read back with.
            text.AppendLine(string.Format("sensor type = {0}", (int)SensorType));
            // Lists are written only when they have entries, so a list that is absent stays null
            // after reading back.
            if (Coefficients != null && Coefficients.Length > 0)
            {
                text.AppendLine("coefficients = " + Coefficients.JoinInvariant());
            }
            // BandStart and BandNumber are written raw, at the current Binning. FromText restores
            // Binning along with them, so the getters rescale the same way after reloading.
            text.AppendLine(string.Format("binning = {0}", Binning));
            text.AppendLine(string.Format("bands = {0}", Bands));
            text.AppendLine(string.Format("band start = {0}", BandStart));
            text.AppendLine(string.Format("band number = {0}", BandNumber));
            if (FixedWavelengths != null && FixedWavelengths.Length > 0)
            {
                text.AppendLine("fixed wavelengths = " + FixedWavelengths.JoinInvariant());
            }
            text.AppendLine(string.Format("pixel size = {0}", PixelSize));
            if (Wavelengths != null && Wavelengths.Length > 0)
            {
                text.AppendLine("wavelengths = " + Wavelengths.JoinInvariant());
            }
            if (Pixels != null && Pixels.Length > 0)
            {
                text.AppendLine("pixels = " + Pixels.JoinInvariant());
            }
            text.AppendLine("software version = " + SoftwareVersion);
            text.AppendLine("hardware version = " + HardwareVersion);
            // Booleans format as "True" or "False", which bool.TryParse reads back.
            text.AppendLine(string.Format("prototype = {0}", IsPrototype));
            text.AppendLine(string.Format("neutral = {0}", IsNeutral));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "create time = {0}", CreateTime));
            text.AppendLine(string.Format("reverse x = {0}", ReverseX));
            text.AppendLine(string.Format("reverse y = {0}", ReverseY));
            // Unknown lines go last, in the order they were read.
            foreach (var field in UnknownFields)
            {
                text.AppendLine(field);
            }

            // The assembled plain text is encrypted before it is returned, so FromText cannot read
            // this result directly; FromFile does the decryption.
            return EncryptTool.Encrypt(text.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
        }
    }
}
