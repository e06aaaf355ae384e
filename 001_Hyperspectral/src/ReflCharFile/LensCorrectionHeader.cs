/*
 * Calibration metadata for a lens correction file, stored through CorrectionProtocol as a list of
 * id-tagged declarations. The reading constructor pulls declarations 0 to 15 from a mapped file
 * and records the protocol header size as Offset, where the correction rows begin. Save builds the
 * same sixteen declarations in the same id order and writes them to a file. Integers and floats
 * travel as BitConverter bytes in machine byte order, strings as UTF-8, and both enums by their
 * member names, so the id assignments in the two methods must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;
using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;

namespace Hyperspectral.ReflCharFile
{
    public class LensCorrectionHeader
    {
        public int VersionCode { get; set; } = 1;

        public int Lines { get; set; }

        public int SamplesBinning { get; set; } = 1;

        public int Samples { get; set; }

        public int BandsBinning { get; set; } = 1;

        public int Bands { get; set; }

        public string SensorSn { get; set; } = "";

        public string LensModel { get; set; } = "";

        public float Aperture { get; set; }

        public float FocalLength { get; set; }

        public string Description { get; set; } = "";

        public float CaliberStart { get; set; }

        public float CaliberEnd { get; set; }

        public EnumInterleave SaveType { get; set; } = EnumInterleave.bil;

        public CorrectionType Type { get; set; } = CorrectionType.Line;

        public string MD5 { get; set; }

        /// <summary>
        /// Set only when reading a file; a header built in code keeps 0, which matches the writable
        /// data map, whose rows start at byte 0.
        /// </summary>
        public long Offset { get; private set; }

        /// <summary>
        /// Members are saved by name and parsed back with Enum.Parse, so renaming one makes
        /// existing files unreadable.
        /// </summary>
        public enum CorrectionType
        {
            Line,

            Suface
        }

        public LensCorrectionHeader(MemoryMappedFile mappedFile)
        {
            var protocolHeader = CorrectionProtocol.ProtocolHeader.Read(mappedFile);
            Offset = protocolHeader.Size;
            using (mappedFile.CreateViewAccessor())
            {
                var descVcode = protocolHeader.GetFunctionDeclaration(0);
                // BitConverter reads the first four bytes of each value, so a declaration shorter
                // than that throws.
                VersionCode = BitConverter.ToInt32(descVcode.Value, 0);

                var descLines = protocolHeader.GetFunctionDeclaration(1);
                Lines = BitConverter.ToInt32(descLines.Value, 0);

                var descSamplesBinning = protocolHeader.GetFunctionDeclaration(2);
                SamplesBinning = BitConverter.ToInt32(descSamplesBinning.Value, 0);

                var descSamples = protocolHeader.GetFunctionDeclaration(3);
                Samples = BitConverter.ToInt32(descSamples.Value, 0);

                var descBandsBinning = protocolHeader.GetFunctionDeclaration(4);
                BandsBinning = BitConverter.ToInt32(descBandsBinning.Value, 0);

                var descBands = protocolHeader.GetFunctionDeclaration(5);
                Bands = BitConverter.ToInt32(descBands.Value, 0);

                var descSensorSn = protocolHeader.GetFunctionDeclaration(6);
                SensorSn = Encoding.UTF8.GetString(descSensorSn.Value);

                var descLensModel = protocolHeader.GetFunctionDeclaration(7);
                LensModel = Encoding.UTF8.GetString(descLensModel.Value);

                var descAperture = protocolHeader.GetFunctionDeclaration(8);
                Aperture = BitConverter.ToSingle(descAperture.Value, 0);

                var descFocalLength = protocolHeader.GetFunctionDeclaration(9);
                FocalLength = BitConverter.ToSingle(descFocalLength.Value, 0);

                var descDesc = protocolHeader.GetFunctionDeclaration(10);
                Description = Encoding.UTF8.GetString(descDesc.Value);

                var descCaliberStart = protocolHeader.GetFunctionDeclaration(11);
                CaliberStart = BitConverter.ToSingle(descCaliberStart.Value, 0);

                var descCaliberEnd = protocolHeader.GetFunctionDeclaration(12);
                CaliberEnd = BitConverter.ToSingle(descCaliberEnd.Value, 0);

                var descSaveType = protocolHeader.GetFunctionDeclaration(13);
                var saveType = Encoding.UTF8.GetString(descSaveType.Value);
                // Enum.Parse throws if the stored text names no member.
                SaveType = (EnumInterleave) Enum.Parse(typeof(EnumInterleave), saveType);

                var descType = protocolHeader.GetFunctionDeclaration(14);
                var type = Encoding.UTF8.GetString(descType.Value);
                Type = (CorrectionType) Enum.Parse(typeof(CorrectionType), type);

                var descMD5 = protocolHeader.GetFunctionDeclaration(15);
                var md5 = Encoding.UTF8.GetString(descMD5.Value);
                // Kept as read; LensCorrectionData compares it with a freshly computed digest
                // string.
                MD5 = md5;
            }
        }

        public LensCorrectionHeader()
        {
        }

        public void Save(string filename)
        {
            // A null string would fail in Encoding.UTF8.GetBytes below; SensorSn and MD5 are
            // checked explicitly, while the other string properties rely on their empty defaults.
            if (SensorSn == null)
            {
                throw new ArgumentNullException("CameraSN is null");
            }

            if (MD5 == null)
            {
                throw new ArgumentNullException("MD5 is null");
            }

            var list = new List<CorrectionProtocol.FunctionDeclaration>();
            // Each value is tagged with the id the reading constructor looks it up by, so a new
            // field needs the same id on both sides.
            var desc = BitConverter.GetBytes(VersionCode);
            list.Add(new CorrectionProtocol.FunctionDeclaration(0, desc.Length, desc));

            desc = BitConverter.GetBytes(Lines);
            list.Add(new CorrectionProtocol.FunctionDeclaration(1, desc.Length, desc));


            desc = BitConverter.GetBytes(SamplesBinning);
            list.Add(new CorrectionProtocol.FunctionDeclaration(2, desc.Length, desc));

            desc = BitConverter.GetBytes(Samples);
            list.Add(new CorrectionProtocol.FunctionDeclaration(3, desc.Length, desc));


            desc = BitConverter.GetBytes(BandsBinning);
            list.Add(new CorrectionProtocol.FunctionDeclaration(4, desc.Length, desc));

            desc = BitConverter.GetBytes(Bands);
            list.Add(new CorrectionProtocol.FunctionDeclaration(5, desc.Length, desc));


            desc = Encoding.UTF8.GetBytes(SensorSn);
            list.Add(new CorrectionProtocol.FunctionDeclaration(6, desc.Length, desc));


            desc = Encoding.UTF8.GetBytes(LensModel);
            list.Add(new CorrectionProtocol.FunctionDeclaration(7, desc.Length, desc));

            desc = BitConverter.GetBytes(Aperture);
            list.Add(new CorrectionProtocol.FunctionDeclaration(8, desc.Length, desc));

            desc = BitConverter.GetBytes(FocalLength);
            list.Add(new CorrectionProtocol.FunctionDeclaration(9, desc.Length, desc));

            desc = Encoding.UTF8.GetBytes(Description);
            list.Add(new CorrectionProtocol.FunctionDeclaration(10, desc.Length, desc));


            desc = BitConverter.GetBytes(CaliberStart);
            list.Add(new CorrectionProtocol.FunctionDeclaration(11, desc.Length, desc));

            desc = BitConverter.GetBytes(CaliberEnd);
            list.Add(new CorrectionProtocol.FunctionDeclaration(12, desc.Length, desc));

            // Enums are stored as names rather than numbers, e.g. "bil" and "Line" for the
            // defaults.
            desc = Encoding.UTF8.GetBytes(SaveType.ToString());
            list.Add(new CorrectionProtocol.FunctionDeclaration(13, desc.Length, desc));

            desc = Encoding.UTF8.GetBytes(Type.ToString());
            list.Add(new CorrectionProtocol.FunctionDeclaration(14, desc.Length, desc));

            desc = Encoding.UTF8.GetBytes(MD5);
            list.Add(new CorrectionProtocol.FunctionDeclaration(15, desc.Length, desc));

            // The list holds sixteen declarations; only the header is written here, and
            // LensCorrectionData.Save appends the rows afterwards.
            var protocolHeader = new CorrectionProtocol.ProtocolHeader(1, (ushort) list.Count, list);
            CorrectionProtocol.ProtocolHeader.Write(filename, protocolHeader);
        }
    }
}
