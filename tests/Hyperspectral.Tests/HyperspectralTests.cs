/*
 * Tests the hyperspectral library's calculations and file formats. It covers spectral indices,
 * line and surface lens correction files with their verification code, and the coefficient file.
 * It also covers reflectance calibration, the linear equations built from white and black
 * references, and the refusal of mismatched references. The rest checks spectral similarity
 * measures, erosion and dilation, and wavelength interpolation. The file tests write a file,
 * reopen it, flip one byte and reopen it again, disposing each LensCorrectionData before the file
 * is rewritten or deleted.
 */
using Hyperspectral.Expections;
using Hyperspectral.Index;
using Hyperspectral.ReflCharFile;
using Hyperspectral.SifccFile;
using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Hyperspectral.Tests
{
    public class HyperspectralTests
    {
        /// <summary>
        /// A GUID name keeps parallel tests from sharing a file; the extension is appended as
        /// given.
        /// </summary>
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// Every reference has 2 samples and 2 bands, with data in BIL order: per line, band 0's
        /// samples, then band 1's. ReflexCoefficient holds one value per band.
        /// </summary>
        private static CorrectionData Reference(CorrectionHeader.CorrectionType type, int lines, float[] coefficient, params float[] data)
        {
            var header = new CorrectionHeader { Type = type, Lines = lines, Samples = 2, Bands = 2, ReflexCoefficient = coefficient };
            return new CorrectionData(header, data);
        }

        [Fact]
        public void SpectralIndices()
        {
            var ph = new SoilPHIndex();
            Assert.Equal(7.896f, ph.Calculate(0.2f, 0.3f), 4);
            // Each index parameter has a name and a default wavelength.
            Assert.Equal(new[] { "Blue:480", "Infrared:1600" }, ph.GetIndexParams().Select(p => p.Name + ":" + p.Value));
            Assert.StartsWith("Soil acidity", ph.DescriptionEN());
            Assert.StartsWith("土壤酸碱度", ph.DescriptionZH());

            var organic = new SoilOrganicMatterIndex();
            // x = (-11 + 36 - 27 + 8) / 60 = 0.1 per group of four; two groups and a leftover value.
            Assert.Equal(-20.6f * 0.2f + 30.8f, organic.Calculate(10f, new[] { 1f, 2f, 3f, 4f, 1f, 2f, 3f, 4f, 9f }), 4);
            // Fewer than four values form no group and give 0.
            Assert.Equal(0f, organic.Calculate(10f, new[] { 1f, 2f }));
            Assert.Equal(new[] { "Start", "End" }, organic.GetIndexParams().Select(p => p.Name));

            var ammonia = new AmmoniaNitrogenIndex();
            // Worked example: 0.139 × 2 − 0.508 × ln 0.5 + 0.672 ≈ 0.278 + 0.352 + 0.672 = 1.302.
            Assert.Equal((float)(0.139 * 2 - 0.508 * Math.Log(0.5) + 0.672), ammonia.Calculate(0.2f, 0.4f, 0.4f), 5);
            Assert.Equal(new[] { 500f, 600f, 850f }, ammonia.GetIndexParams().Select(p => p.Value));
            Assert.Contains("ammonia nitrogen", ammonia.DescriptionEN());
            Assert.NotEmpty(organic.DescriptionZH() + organic.DescriptionEN() + ammonia.DescriptionZH());
        }

        [Fact]
        public void LineLensCorrectionFile()
        {
            var file = TempFile(LensCorrectionData.FILE_EXTENSION);
            var header = new LensCorrectionHeader { Lines = 1, Samples = 4, Bands = 3, SensorSn = "CAM-1", LensModel = "L25", Aperture = 2.8f, FocalLength = 25f, Description = "bench", CaliberStart = 400f, CaliberEnd = 1000f };
            // 12 values fill 1 line × 4 samples × 3 bands.
            var line = Enumerable.Range(1, 12).Select(i => i * 0.5f).ToArray();
            var data = new LensCorrectionData(header);
            data.SetLineData(line);
            // The verification code is created before Save, so the saved header carries the MD5
            // that is compared after reading.
            data.CreateVerificationCode();
            data.Save(file);
            data.Dispose();

            var read = new LensCorrectionData(file);
            Assert.Equal(("CAM-1", "L25", 2.8f, 25f, "bench", 400f, 1000f), (read.Header.SensorSn, read.Header.LensModel, read.Header.Aperture, read.Header.FocalLength, read.Header.Description, read.Header.CaliberStart, read.Header.CaliberEnd));
            // SaveType and Type were not set and read back as bil and Line.
            Assert.Equal((1, 4, 3, EnumInterleave.bil, LensCorrectionHeader.CorrectionType.Line), (read.Lines, read.Samples, read.Bands, read.Header.SaveType, read.Header.Type));
            Assert.Equal(header.MD5, read.Header.MD5);
            Assert.Equal(line, read.GetLineData());
            // Worked example: in BIL each band of the line is 4 values, so band 2 is items 8 to 11
            // and band 0 is items 0 to 3, returned in the requested order.
            Assert.Equal(line.Skip(8).Concat(line.Take(4)), read.GetLineData(new[] { 2, 0 }));
            Assert.True(read.VerifCorrectionData());
            read.Dispose();

            // The verification code covers every byte of the line, the last one too.
            var bytes = File.ReadAllBytes(file);
            // Offset is where the data starts. The line is 12 floats × 4 bytes = 48 bytes, so
            // Offset + 47 is its last byte, and XOR with 0xff flips all its bits.
            bytes[read.Offset + 47] ^= 0xff;
            File.WriteAllBytes(file, bytes);
            read = new LensCorrectionData(file);
            Assert.False(read.VerifCorrectionData());
            read.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void SurfaceLensCorrectionFile()
        {
            var file = TempFile(LensCorrectionData.FILE_EXTENSION);
            var header = new LensCorrectionHeader { Lines = 2, Samples = 2, Bands = 2, SensorSn = "CAM-2", Type = LensCorrectionHeader.CorrectionType.Suface };
            // Each face holds 2 samples × 2 bands = 4 floats, and Lines = 2 gives two faces.
            var face0 = new[] { 1f, 2f, 3f, 4f };
            var face1 = new[] { 5f, 6f, 7f, 8f };
            var line = new[] { 9f, 10f, 11f, 12f };
            var data = new LensCorrectionData(header);
            data.SetFaceData(0, face0);
            // Face 1 goes in as bytes, so both SetFaceData overloads are used.
            data.SetFaceData(1, face1.ToByteArray());
            // The line data is not set yet, so creating the code throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => data.CreateVerificationCode());
            data.SetLineData(line);
            var steps = new List<bool>();
            data.CreateVerificationCode((done, total, finished) => steps.Add(finished));
            // The callback runs three times, and only the last call reports finished.
            Assert.Equal(new[] { false, false, true }, steps);
            data.Save(file);
            data.Dispose();

            var read = new LensCorrectionData(file);
            Assert.Equal(LensCorrectionHeader.CorrectionType.Suface, read.Header.Type);
            Assert.Equal(face0, read.GetFaceData(0));
            // Worked example: band 1 of face 1 is its second pair of values, 7 and 8.
            Assert.Equal(new[] { 7f, 8f }, read.GetFaceData(1, new[] { 1 }));
            Assert.Equal(line, read.GetLineData());
            Assert.True(read.VerifCorrectionData());
            // Face index 2 is out of range for two lines, and band 2 is out of range for two
            // bands.
            Assert.Throws<ArgumentOutOfRangeException>(() => read.GetFaceData(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => read.GetLineData(new[] { 2 }));
            read.Dispose();

            // The verification code covers the faces too: the last byte of face 0.
            var bytes = File.ReadAllBytes(file);
            // Worked example: face 0 is 4 floats × 4 bytes = 16 bytes from Offset, so Offset + 15
            // is its last byte; only the lowest bit is flipped.
            bytes[read.Offset + 15] ^= 0x01;
            File.WriteAllBytes(file, bytes);
            read = new LensCorrectionData(file);
            Assert.False(read.VerifCorrectionData());
            read.Dispose();
            File.Delete(file);

            // A .lens path that does not exist is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new LensCorrectionData(TempFile(".lens")));
        }

        [Fact]
        public void CoefficientFile()
        {
            // No extension is given because Save appends ".briretosifcc".
            var file = TempFile("");
            var sifcc = new BrireToSifcc { DisplayModel = "HS-1", DeviceCode = 82, InternalSN = "I-1", InstrumentSN = "N-2", SensorSN = "S-3" };
            sifcc.Coefficients.Add(new Coefficient { Samples = 640, SampleBinning = 1, Bands = 224, BandBinning = 2, Index = 3, IsStandard = true, Values = new List<float> { 0.5f, 1.25f } });
            // The second coefficient sets only Samples and Values, so the rest are saved with
            // their defaults.
            sifcc.Coefficients.Add(new Coefficient { Samples = 320, Values = new List<float> { 2f } });
            // A culture with decimal commas still saves the values apart.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            BrireToSifcc.Save(file, sifcc);
            CultureInfo.CurrentCulture = culture;
            // The raw saved text must not contain the plain "sensor sn" key, though the serial
            // number still reads back below.
            Assert.DoesNotContain("sensor sn", File.ReadAllText(file + ".briretosifcc"));

            var read = BrireToSifcc.FromFile(file + ".briretosifcc");
            // Version 1 was not set above and comes from the library.
            Assert.Equal((1, "HS-1", 82, "I-1", "N-2", "S-3"), (read.Version, read.DisplayModel, read.DeviceCode, read.InternalSN, read.InstrumentSN, read.SensorSN));
            Assert.Equal(2, read.Coefficients.Count);
            var c = read.Coefficients[0];
            Assert.Equal((640, 1, 224, 2, 3, true), (c.Samples, c.SampleBinning, c.Bands, c.BandBinning, c.Index, c.IsStandard));
            Assert.Equal(new List<float> { 0.5f, 1.25f }, c.Values);
            Assert.Equal(new List<float> { 2f }, read.Coefficients[1].Values);

            File.Copy(file + ".briretosifcc", file + ".txt");
            // The same bytes under a .txt name throw FormatException, and a missing file throws
            // FileNotFoundException.
            Assert.Throws<FormatException>(() => BrireToSifcc.FromFile(file + ".txt"));
            Assert.Throws<FileNotFoundException>(() => BrireToSifcc.FromFile(file + ".none.briretosifcc"));
            File.Delete(file + ".txt");
            File.Delete(file + ".briretosifcc");
        }

        [Fact]
        public void ReflectanceCalibration()
        {
            // Worked example: (600 − 100) / (1100 − 100) × 0.99 = 0.5 × 0.99 = 0.495.
            Assert.Equal(0.495f, Calculate.ReflexCalibration(600f, 100f, 1100f, 0.99f), 5);
            // Below the dark value, (50 − 100) / 1000 is negative and is clamped to 0.
            Assert.Equal(0f, Calculate.ReflexCalibration(50f, 100f, 1100f, 0.99f));
            // (9000 − 100) / 1000 × 0.99 = 8.81 is clamped to the upper limit of 2.
            Assert.Equal(2f, Calculate.ReflexCalibration(9000f, 100f, 1100f, 0.99f));
            Assert.Equal(0.505f, Calculate.ReflexCalibration(550f, 100f, 0.02f, 1000f, 0.99f), 4);
            // The three-argument form is k x + b: 300 × 0.002 + 0.1 = 0.7.
            Assert.Equal(0.7f, Calculate.ReflexCalibration(300f, 0.002f, 0.1f), 5);

            // White 2 lines x 2 samples x 2 bands, BIL; coefficients per band.
            var whiteCoefficient = new[] { 0.9f, 0.8f };
            var whiteSuface = Reference(CorrectionHeader.CorrectionType.Suface, 2, whiteCoefficient, 900, 450, 400, 800, 300, 600, 200, 100);
            var blackLine = Reference(CorrectionHeader.CorrectionType.Line, 1, new[] { 0f, 0f }, 0, 50, 0, 0);

            var (k, b) = Calculate.LinearEquationFromSuface(1, whiteSuface, null);
            // Worked example: k is in BIL order, coefficient over white: 0.9/300, 0.9/600, 0.8/200
            // and 0.8/100. With no black, b stays 0.
            Assert.Equal(new[] { 0.003f, 0.0015f, 0.004f, 0.008f }, k.Select(v => (float)Math.Round(v, 6)));
            Assert.Equal(new float[4], b);
            (k, b) = Calculate.LinearEquationFromSuface(0, whiteSuface, blackLine);
            Assert.Equal(0.9f / 900, k[0], 6);
            Assert.Equal(0.9f / 400, k[1], 6);
            Assert.Equal(0.9f - k[1] * 450, b[1], 5);
            // Lines past the references' last lines use their last lines; a line white serves every line.
            (k, _) = Calculate.LinearEquationFromSuface(5, whiteSuface, Reference(CorrectionHeader.CorrectionType.Suface, 1, new[] { 0f, 0f }, 0, 50, 0, 0));
            Assert.Equal(0.9f / 550, k[1], 6);
            (k, _) = Calculate.LinearEquationFromSuface(3, Reference(CorrectionHeader.CorrectionType.Line, 1, whiteCoefficient, 900, 450, 400, 800), null);
            Assert.Equal(new[] { 0.001f, 0.002f, 0.002f, 0.001f }, k.Select(v => (float)Math.Round(v, 6)));

            // Line from a surface averages its rows (line 0 twenty times below twenty lines).
            (k, b) = Calculate.LinearEquationFromLine(whiteSuface, blackLine);
            Assert.Equal(0.9f / 900, k[0], 6);
            (k, _) = Calculate.LinearEquationFromLine(Reference(CorrectionHeader.CorrectionType.Line, 1, whiteCoefficient, 900, 450, 400, 800), null);
            Assert.Equal(new[] { 0.001f, 0.002f, 0.002f, 0.001f }, k.Select(v => (float)Math.Round(v, 6)));

            // Point: each band's mean over the line's samples.
            (k, b) = Calculate.LinearEquationFromPoint(Reference(CorrectionHeader.CorrectionType.Line, 1, whiteCoefficient, 900, 300, 400, 400), null);
            // Worked example: band means over the line are (900 + 300) / 2 = 600 and 400, giving
            // 0.9/600 = 0.0015 and 0.8/400 = 0.002.
            Assert.Equal(new[] { 0.0015f, 0.002f }, k.Select(v => (float)Math.Round(v, 6)));
            var whitePoint = Reference(CorrectionHeader.CorrectionType.Point, 1, whiteCoefficient, 800, 0, 400, 0);
            (k, b) = Calculate.LinearEquationFromPoint(whitePoint, Reference(CorrectionHeader.CorrectionType.Point, 1, new[] { 0.1f, 0.1f }, 100, 0, 100, 0));
            // Worked example: Point-type references use the first sample of each band, so band 0
            // gives (0.9 − 0.1) / (800 − 100) and band 1 gives (0.8 − 0.1) / (400 − 100).
            Assert.Equal(0.8f / 700, k[0], 6);
            Assert.Equal(0.9f - k[0] * 800, b[0], 5);
            Assert.Equal(0.7f / 300, k[1], 6);
        }

        [Fact]
        public void ReferenceMismatchesAreRefused()
        {
            var white = Reference(CorrectionHeader.CorrectionType.Suface, 2, new[] { 0.9f, 0.8f }, new float[16]);
            var shortCoefficient = Reference(CorrectionHeader.CorrectionType.Line, 1, new[] { 0f }, new float[4]);
            var noneBlack = Reference(CorrectionHeader.CorrectionType.None, 1, new[] { 0f, 0f }, new float[4]);
            var pointWhite = Reference(CorrectionHeader.CorrectionType.Point, 1, new[] { 0.9f, 0.8f }, new float[4]);
            // The black has one coefficient for two bands.
            Assert.Throws<InvalidArgumentsException>(() => Calculate.LinearEquationFromSuface(0, white, shortCoefficient));
            // A black of type None is refused.
            Assert.Throws<InvalidArgumentsException>(() => Calculate.LinearEquationFromLine(white, noneBlack));
            // A Point-type white is refused by the surface equation.
            Assert.Throws<InvalidArgumentsException>(() => Calculate.LinearEquationFromSuface(0, pointWhite, null));
            var bands = Reference(CorrectionHeader.CorrectionType.Line, 1, new[] { 0f, 0f }, new float[4]);
            // The black reports 3 bands against the white's 2.
            bands.Header.Bands = 3;
            Assert.Throws<InvalidArgumentsException>(() => Calculate.LinearEquationFromPoint(white, bands));
            // A white saved as bsq is refused.
            white.Header.SaveType = EnumInterleave.bsq;
            Assert.Throws<InvalidArgumentsException>(() => Calculate.LinearEquationFromLine(white, Reference(CorrectionHeader.CorrectionType.Line, 1, new[] { 0f, 0f }, new float[4])));
            // A null black with the bsq white throws DataTypeExpection rather than
            // InvalidArgumentsException.
            Assert.Throws<DataTypeExpection>(() => Calculate.LinearEquationFromPoint(white, null));
        }

        [Fact]
        public void SpectralMatching()
        {
            // 1 / √2 ≈ 0.70711.
            Assert.Equal(0.70711f, Calculate.CosineSimularity(new[] { 1f, 0f }, new[] { 1f, 1f }), 5);
            Assert.Equal(5f, Calculate.EuclideanDistance(new[] { 0f, 0f }, new[] { 3f, 4f }));
            // The covariance of the two spectra alone puts any two different spectra sqrt(2) apart.
            Assert.Equal((float)Math.Sqrt(2), Calculate.MahalanobisDistance(new[] { 1f, 2f }, new[] { 3f, 5f }), 4);
            // Identical spectra are 0 apart.
            Assert.Equal(0f, Calculate.MahalanobisDistance(new[] { 1f, 2f }, new[] { 1f, 2f }));

            var covariance = Calculate.CovarianceMatrix(new float[,] { { 1, 2 }, { 3, 4 }, { 5, 0 } });
            // Worked example: the rows are observations with column means 3 and 2. Dividing by n −
            // 1 = 2 gives variances (4 + 0 + 4) / 2 = 4 and covariance (0 + 0 − 4) / 2 = −2.
            Assert.Equal(new float[,] { { 4, -2 }, { -2, 4 } }, covariance.ToArray());
            // With the identity covariance the distance is the Euclidean 5.
            Assert.Equal(5f, Calculate.MahalanobisDistance(new[] { 0f, 0f }, new[] { 3f, 4f }, Matrix<float>.Build.DenseIdentity(2)), 5);
            // With S = [[4,-2],[-2,4]], S^-1 = [[4,2],[2,4]] / 12; d = (2, 2) gives sqrt(48 / 12) = 2.
            Assert.Equal(2f, Calculate.MahalanobisDistance(new[] { 1f, 1f }, new[] { 3f, 3f }, covariance), 4);

            Assert.Equal(1f, Calculate.PearsonCorrelation(new[] { 1f, 2f, 3f }, new[] { 2f, 4f, 6f }), 5);
            Assert.Equal(-1f, Calculate.PearsonCorrelation(new[] { 1f, 2f, 3f }, new[] { 3f, 2f, 1f }), 5);
            // Worked example: the sum of both relative entropies, 0.1438 + 0.1308 ≈ 0.2747.
            Assert.Equal(0.274653f, Calculate.SpectralInfomationDivergence(new[] { 0.5f, 0.5f }, new[] { 0.25f, 0.75f }), 5);
            Assert.Equal(0.407651f, Calculate.MaximumLikelihoodEstimation(new[] { 1f, 2f, 3f }, new[] { 2f, 2f, 5f }), 5);
            // Orthogonal spectra are π / 2 apart.
            Assert.Equal((float)(Math.PI / 2), Calculate.SpectralAngle(new[] { 1f, 0f }, new[] { 0f, 1f }), 5);

            // Spectra of different lengths are refused.
            Assert.Throws<ArgumentException>(() => Calculate.EuclideanDistance(new[] { 1f }, new[] { 1f, 2f }));
            // One-value spectra do not fit a 2 × 2 covariance matrix.
            Assert.Throws<ArgumentException>(() => Calculate.MahalanobisDistance(new[] { 1f }, new[] { 1f }, covariance));
        }

        [Fact]
        public void ErodeAndDilate()
        {
            // A 3 x 3 block in a 5 x 5 image erodes to its centre, and the centre dilates back.
            var block = new byte[25];
            // Row-major with width 5, these indices are rows 1 to 3 and columns 1 to 3.
            foreach (var i in new[] { 6, 7, 8, 11, 12, 13, 16, 17, 18 })
            {
                block[i] = 1;
            }
            var centre = new byte[25];
            centre[12] = 1;
            Assert.Equal(centre, Calculate.Erode(block, 5, 5, 3));
            Assert.Equal(block, Calculate.Dilate(centre, 5, 5, 3));
            // Outside pixels are skipped, so a full image keeps its border.
            Assert.Equal(Enumerable.Repeat((byte)1, 6), Calculate.Erode(Enumerable.Repeat((byte)1, 6).ToArray(), 3, 2, 3));
            // Even kernel sizes, 2 and 4, are refused.
            Assert.Throws<InvalidArgumentsException>(() => Calculate.Erode(block, 5, 5, 2));
            Assert.Throws<InvalidArgumentsException>(() => Calculate.Dilate(block, 5, 5, 4));
        }

        [Fact]
        public void SignalByWavelengthAndLinearEquation()
        {
            // The keys are not sorted, so the lookup must not rely on insertion order.
            var spectrum = new Dictionary<float, float> { { 510f, 0.4f }, { 500f, 0.2f }, { 520f, 0.1f } };
            var signal = Calculate.GetSignalByAppointWavelength(spectrum, new[] { 505f, 515f, 490f, 530f, 510f });
            // Worked example: 505 lies between 0.2 and 0.4, giving 0.3, and 515 gives 0.25. 490
            // and 530 lie outside and take the end values 0.2 and 0.1, and 510 matches exactly.
            Assert.Equal(new[] { 0.3f, 0.25f, 0.2f, 0.1f, 0.4f }, signal.Select(v => (float)Math.Round(v, 5)));
            // An empty spectrum is refused.
            Assert.Throws<ArgumentException>(() => Calculate.GetSignalByAppointWavelength(new Dictionary<float, float>(), new[] { 1f }));

            // The line through (1, 2) and (3, 6) has slope 2 and intercept 0.
            Assert.Equal((2f, 0f, true), Calculate.CalcLinearEquation(1f, 2f, 3f, 6f));
            // Equal x values give a vertical line, reported as (0, 0, false).
            Assert.Equal((0f, 0f, false), Calculate.CalcLinearEquation(1f, 2f, 1f, 5f));
        }
    }
}
