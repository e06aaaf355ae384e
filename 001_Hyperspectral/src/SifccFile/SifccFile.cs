/*
 * Stores device identity and a list of coefficient blocks as "key = value" text lines, encrypted
 * as a whole. ToString assembles the text and returns it already encrypted, Save writes that
 * string as UTF-8 without a byte order mark, and FromFile reads it back, decrypts it and hands the
 * plain text to FromText. FromText skips missing or malformed lines. Each coefficient.samples line
 * opens a new coefficient, and the coefficient keys that follow apply to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Hyperspectral.Tools;

namespace Hyperspectral.SifccFile
{
    class SampleWavelengths
    {
        public SampleWavelengths(double sample, float[] waveLengths)
        {
            Sample = sample;
            WaveLengths = waveLengths;
        }

        public double Sample { get; set; }

        public float[] WaveLengths { get; set; }
    }

    public class Coefficient
    {
        public int Samples { get; set; }

        public int SampleBinning { get; set; }
        public int Bands { get; set; }

        public int BandBinning { get; set; }
        public bool IsStandard { get; set; } = false;
        public int Index { get; set; }
        public List<float> Values { get; set; }
    }

    public class BrireToSifcc
    {
        public int Version { get; set; } = 1;

        public string DisplayModel { get; set; }

        public int DeviceCode { get; set; }

        public string InternalSN { get; set; }

        public string InstrumentSN { get; set; }

        public string SensorSN { get; set; }

        /// <summary>
        /// Initialized empty so parsing can append blocks directly.
        /// </summary>
        public List<Coefficient> Coefficients = new List<Coefficient>();

        public static BrireToSifcc FromText(string text)
        {
            var sifcc = new BrireToSifcc();
            // Splits on the current platform's newline, the same one AppendLine uses in ToString;
            // blank lines are dropped.
            var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Coefficient currentCoefficient = null;

            foreach (var line in lines)
            {
                // Lines without '=', such as the leading "BrireTo" line, are skipped.
                if (string.IsNullOrEmpty(line) || !line.Contains("="))
                    continue;

                // The line is split at every '=' and only the first two parts are used, so
                // "display model = A=B" yields "A".
                var parts = line.Split('=');
                if (parts.Length < 2)
                    continue;

                // Keys are trimmed and lowercased, so "Sensor SN" matches too; unknown keys,
                // including "description", fall through the switch unused.
                var key = parts[0].Trim().ToLower();
                var value = parts[1].Trim();

                switch (key)
                {
                    case "version":
                        // A value that fails to parse leaves the default, e.g. Version stays 1.
                        if (int.TryParse(value, out int version))
                            sifcc.Version = version;
                        break;
                    case "device code":
                        if (int.TryParse(value, out int deviceCode))
                            sifcc.DeviceCode = deviceCode;
                        break;
                    case "display model":
                        sifcc.DisplayModel = value;
                        break;
                    case "internal sn":
                        sifcc.InternalSN = value;
                        break;
                    case "instrument sn":
                        sifcc.InstrumentSN = value;
                        break;
                    case "sensor sn":
                        sifcc.SensorSN = value;
                        break;
                    // This key starts a block, so each coefficient must list samples first;
                    // coefficient keys seen before any samples line are discarded. An unparseable
                    // samples value opens no block, and the keys after it then update the previous
                    // block.
                    case "coefficient.samples":
                        if (int.TryParse(value, out int samples))
                        {
                            currentCoefficient = new Coefficient { Samples = samples };
                            sifcc.Coefficients.Add(currentCoefficient);
                        }

                        break;
                    case "coefficient.samplebinning":
                        if (currentCoefficient != null && int.TryParse(value, out int sampleBinning))
                            currentCoefficient.SampleBinning = sampleBinning;
                        break;
                    case "coefficient.bands":
                        if (currentCoefficient != null && int.TryParse(value, out int bands))
                            currentCoefficient.Bands = bands;
                        break;
                    case "coefficient.bandbinning":
                        if (currentCoefficient != null && int.TryParse(value, out int bandBinning))
                            currentCoefficient.BandBinning = bandBinning;
                        break;
                    case "coefficient.index":
                        if (currentCoefficient != null && int.TryParse(value, out int index))
                            currentCoefficient.Index = index;
                        break;
                    case "coefficient.isstandard":
                        // bool.TryParse accepts "True" and "False", which is how ToString writes
                        // the flag.
                        if (currentCoefficient != null && bool.TryParse(value, out bool isStandard))
                            currentCoefficient.IsStandard = isStandard;
                        break;
                    case "coefficient.values":
                        if (currentCoefficient != null)
                        {
                            // Values are comma-separated and parsed with the invariant culture;
                            // entries that fail to parse are dropped silently, so the list may be
                            // shorter than the one written.
                            var valueStrings = value.Split(',');
                            currentCoefficient.Values = new List<float>();
                            foreach (var valStr in valueStrings)
                            {
                                if (float.TryParse(valStr, System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out float val))
                                    currentCoefficient.Values.Add(val);
                            }
                        }

                        break;
                }
            }

            return sifcc;
        }

        public static BrireToSifcc FromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("文件不存在");

            // Path.GetExtension keeps the dot and the comparison is case-sensitive, so
            // "data.BRIRETOSIFCC" is rejected.
            if (Path.GetExtension(fileName) != ".briretosifcc")
                throw new FormatException("文档格式错误");

            var text = File.ReadAllText(fileName);
            // The file holds the encrypted form produced by ToString, so decryption must come
            // before parsing.
            text = EncryptTool.Decrypt(text);
            return FromText(text);
        }

        public static void Save(string fileName, BrireToSifcc sifcc)
        {
            try
            {
                // Example: "calib" becomes "calib.briretosifcc" and "calib.txt" becomes
                // "calib.txt.briretosifcc".
                if (Path.GetExtension(fileName) != ".briretosifcc")
                {
                    fileName = fileName + ".briretosifcc";
                }

                // With append set to false, any existing file is replaced.
                using (StreamWriter sw = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    sw.Write(sifcc.ToString());
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("BrireTo");
            // This line is written for human readers only; FromText ignores the description key.
            builder.AppendLine($"description = File Imported into BrireTo.");
            builder.AppendLine($"version = {Version}");
            builder.AppendLine($"device code = {DeviceCode}");
            builder.AppendLine("display model = " + DisplayModel);
            builder.AppendLine("internal sn = " + InternalSN);
            builder.AppendLine("instrument sn = " + InstrumentSN);
            builder.AppendLine("sensor sn = " + SensorSN);
            if (Coefficients != null && Coefficients.Count > 0)
            {
                foreach (var coefficient in Coefficients)
                {
                    // Samples is written first in each block because FromText opens a new
                    // coefficient on it.
                    builder.AppendLine($"coefficient.samples = {coefficient.Samples}");
                    builder.AppendLine($"coefficient.samplebinning = {coefficient.SampleBinning}");
                    builder.AppendLine($"coefficient.bands = {coefficient.Bands}");
                    builder.AppendLine($"coefficient.bandbinning = {coefficient.BandBinning}");
                    builder.AppendLine($"coefficient.index = {coefficient.Index}");
                    builder.AppendLine($"coefficient.isstandard = {coefficient.IsStandard}");
                    // A null or empty value list writes no values line, so the reloaded
                    // coefficient has Values null.
                    if (coefficient.Values != null && coefficient.Values.Count > 0)
                    {
                        var values = coefficient.Values.JoinInvariant();
                        builder.AppendLine("coefficient.values = " + values);
                    }
                }
            }

            // The returned string is ciphertext, not readable text; it is what Save writes and
            // what FromFile decrypts.
            var text = EncryptTool.Encrypt(builder.ToString(), "<ENCRYPTION_KEY>");
            return text;
        }
    }
}
