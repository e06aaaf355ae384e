/*
 * Converts raw hyperspectral readings into reflectance and compares spectra with each other. The
 * three LinearEquationFrom methods read a white and an optional black reference from
 * CorrectionData and reduce them to one reference value per band (Point) or per band and sample
 * (Line, Suface). LinearKValue and LinearBValue turn each reference pair into a slope K and an
 * offset B. The third ReflexCalibration overload then applies one K/B pair to a raw value and
 * clamps the result to 0..2. The remaining static methods work independently: spectral similarity
 * and distance measures, covariance matrices, 0/1 image erosion and dilation, wavelength
 * interpolation and a two-point line.
 */
using Hyperspectral.Expections;
using Hyperspectral.ReflCharFile;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc.BIL;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using OpenCvSharp;
using OpenCvSharp.Flann;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// Holds no state of its own; every method is static and works only on its arguments.
    /// </summary>
    public class Calculate
    {
        /// <summary>
        /// Calibrates against two references: it takes the fraction of the way origin lies from
        /// black to white, scales it by the white coefficient and clamps it to 0..2. Both guards
        /// return 0 rather than dividing by a zero or negative span. Example: origin 300, black
        /// 100, white 500 and coefficient 0.99 give 200 / 400 × 0.99 = 0.495.
        /// </summary>
        public static float ReflexCalibration(float origin, float black, float white, float whiteCoefficient)
        {
            if (origin - black <= 0)
                return 0; // (origin-black)/(white-black)

            if (white - black <= 0)
                return 0;

            float t = (origin - black) / (white - black) * whiteCoefficient;
            return Math.Min(2, Math.Max(0, t));
        }

        /// <summary>
        /// Maps origin onto the straight line through (black, blackCoefficient) and (white,
        /// whiteCoefficient), so a raw black value yields the black coefficient and a raw white
        /// value the white one. Example: white 500 with 0.99 and black 100 with 0.02 give k = −0.97
        /// / −400 = 0.002425 and b = 0.99 − 1.2125 = −0.2225. Origin 300 then gives 0.7275 − 0.2225
        /// = 0.505. When black and white differ by less than 1e-6, k is 0 and the result is
        /// whiteCoefficient, clamped.
        /// </summary>
        public static float ReflexCalibration(float origin,float black,float blackCoefficient, float white, float whiteCoefficient)
        {
            float k = LinearKValue(white, whiteCoefficient, black, blackCoefficient);
            float b = LinearBValue(k, white, whiteCoefficient);


            float t = (k * origin + b);
            return Math.Min(2, Math.Max(0, t));
        }

        /// <summary>
        /// Applies a precomputed slope and offset, such as one element of the arrays from the
        /// LinearEquationFrom methods, and clamps to 0..2 like the other overloads. With the
        /// default b of 0 this matches the white-only case.
        /// </summary>
        public static float ReflexCalibration(float origin, float k, float b = 0f)
        {
            float t = k * origin + b;
            return Math.Min(2, Math.Max(0, t));
        }

        /// <summary>
        /// 计算线性方程
        /// </summary>
        /// <param name="currentLine"></param>
        /// <param name="white"></param>
        /// <param name="black"></param>
        /// <returns></returns>
        public static (float[] LinearK,float[] LinearB) LinearEquationFromSuface(int currentLine, CorrectionData white ,CorrectionData black )
        {
            // Builds K and B for one image line, using the reference row that matches currentLine.
            // Both outputs use the BIL line layout band * Samples + sample, so each element of a
            // raw BIL line lines up with its own coefficients. The checks in this block run only
            // when a black reference is given. It must then match white in coefficient count, band
            // count and interleave, and its type must order above None.
            if(black != null)
            {
                if (white.Header.ReflexCoefficient.Length != black.Header.ReflexCoefficient.Length)
                    throw new InvalidArgumentsException("The length of whiteCoefficient and blackCoefficient must be equal.");
                if (white.Bands != black.Header.Bands)
                    throw new InvalidArgumentsException("The Bands must be equal.");
                if (CorrectionHeader.CorrectionType.None >= black.Header.Type)
                    throw new InvalidArgumentsException("Inconsistent black calibration type.");
                if (white.Header.SaveType != black.Header.SaveType)
                    throw new InvalidArgumentsException("The SaveType must be equal.");

            }

            // The type checks compare enum order: white must order after Point, and only the Line
            // and Suface branches below fill whiteData. Requiring BIL fixes the band * Samples +
            // sample indexing used in the loop.
            if (CorrectionHeader.CorrectionType.Point >= white.Header.Type)
                throw new InvalidArgumentsException("Inconsistent white calibration type.");
            if (white.Header.SaveType != EnumInterleave.bil)
                throw new DataTypeExpection("The SaveType must be bil.");

            float[] linearK = new float[white.Bands * white.Samples];
            float[] linearB = new float[white.Bands* white.Samples];

            float[] whiteCoefficient = white.Header.ReflexCoefficient;
            float[] blackCoefficient = black != null ? black.Header.ReflexCoefficient : null;

            float[] whiteData = null;
            float[] blackData = null;
            // 获取原始数据
            if (white.Header.Type == CorrectionHeader.CorrectionType.Line)
            {
                // A Line reference has a single row, and that row serves every image line.
                whiteData = white.GetLineData(0);
            }
            else if (white.Header.Type == CorrectionHeader.CorrectionType.Suface)
            {
                var line = Math.Min(white.Lines - 1, currentLine);
                whiteData = white.GetLineData(line);
            }

            if (black != null)
            {
                if (black.Header.Type == CorrectionHeader.CorrectionType.Line)
                {
                    blackData = black.GetLineData(0);
                }
                else if(black.Header.Type == CorrectionHeader.CorrectionType.Suface)
                {
                    // The black surface row follows the current image line, capped at the black
                    // reference's last line.
                    var line = Math.Min(black.Lines - 1, currentLine);
                    blackData = black.GetLineData(line);
                }
            }

            // 按波段计算线性方程
            for (int sample = 0; sample < white.Samples; sample++)
            {
                for (int band = 0; band < white.Bands; band++)
                {
                    // With no black reference, blackData and the black coefficient are 0, so K
                    // becomes whiteCoefficient / white and B stays 0, which is the line through
                    // the origin and the white point. With a black reference, B = whiteCoefficient
                    // − K × white places the white point on the line.
                    int index = band * white.Samples + sample;
                    linearK[index] = LinearKValue(whiteData[index], whiteCoefficient[band], blackData == null ? 0f : blackData[index], blackCoefficient == null ? 0f : blackCoefficient[band]);
                    linearB[index] = black == null ? 0f : LinearBValue(linearK[index], whiteData[index], whiteCoefficient[band]);
                }
            }

            return (linearK, linearB);
        }


        /// <summary>
        /// Builds one set of K and B for all image lines, because each reference is reduced to a
        /// single row. Validation matches LinearEquationFromSuface, except that the white type only
        /// has to order above None.
        /// </summary>
        public static (float[] LinearK, float[] LinearB) LinearEquationFromLine(CorrectionData white, CorrectionData black)
        {
            if (black != null)
            {
                if (white.Header.ReflexCoefficient.Length != black.Header.ReflexCoefficient.Length)
                    throw new InvalidArgumentsException("The length of whiteCoefficient and blackCoefficient must be equal.");
                if (white.Bands != black.Header.Bands)
                    throw new InvalidArgumentsException("The Bands must be equal.");
                if (CorrectionHeader.CorrectionType.None >= black.Header.Type)
                    throw new InvalidArgumentsException("Inconsistent black calibration type.");
                if (white.Header.SaveType != black.Header.SaveType)
                    throw new InvalidArgumentsException("The SaveType must be equal.");

            }
            if (CorrectionHeader.CorrectionType.None >= white.Header.Type)
                throw new InvalidArgumentsException("Inconsistent white calibration type.");
            if (white.Header.SaveType != EnumInterleave.bil)
                throw new DataTypeExpection("The SaveType must be bil.");

            float[] linearK = new float[white.Bands * white.Samples];
            float[] linearB = new float[white.Bands * white.Samples];

            float[] whiteCoefficient = white.Header.ReflexCoefficient;
            float[] blackCoefficient = black != null ? black.Header.ReflexCoefficient : null;

            float[] whiteData = null;
            float[] blackData = null;
            // 获取原始数据
            if (white.Header.Type == CorrectionHeader.CorrectionType.Line)
            {
                // A Line reference contributes its only row directly.
                whiteData = white.GetLineData(0);
            }else if(white.Header.Type == CorrectionHeader.CorrectionType.Suface)
            {
                // A Suface reference is reduced to one row by reading 20 rows spaced Lines / 20
                // apart and passing them to Numbers.ToAverage. Example: 400 lines give a step of
                // 20 and rows 0, 20, …, 380. Integer division means fewer than 20 lines give a
                // step of 0, so all 20 reads come from row 0.
                var step = white.Lines / 20;
                var s = new float[20][];
                for (int l = 0; l < 20; l++)
                {
                    s[l] = white.GetLineData(l * step);
                }
                whiteData = Numbers.ToAverage(s);
            }

            if (black != null)
            {
                if (black.Header.Type == CorrectionHeader.CorrectionType.Line)
                {
                    blackData = black.GetLineData(0);
                }
                else if(black.Header.Type == CorrectionHeader.CorrectionType.Suface)
                {
                    // A black Suface reference is sampled the same way, using its own line count.
                    var step = black.Lines / 20;
                    var s = new float[20][];
                    for (int l = 0; l < 20; l++)
                    {
                        s[l] = black.GetLineData(l * step);
                    }
                    blackData = Numbers.ToAverage(s);
                }
            }

            // 按波段计算线性方程
            for (int sample = 0; sample < white.Samples; sample++)
            {
                for (int band = 0; band < white.Bands; band++)
                {
                    // Computes each element the same way as LinearEquationFromSuface. Because the
                    // reference rows no longer depend on a line index, the result applies to every
                    // image line.
                    int index = band * white.Samples + sample;
                    linearK[index] = LinearKValue(whiteData[index], whiteCoefficient[band], blackData == null ? 0f : blackData[index], blackCoefficient == null ? 0f : blackCoefficient[band]);
                    linearB[index] = black == null ? 0f : LinearBValue(linearK[index], whiteData[index], whiteCoefficient[band]);
                }
            }

            return (linearK, linearB);
        }


        /// <summary>
        /// Builds one K and B per band and ignores sample position, so each output has Bands
        /// elements instead of Bands × Samples. Unlike the other two builders it checks no
        /// calibration type. Each reference is reduced to a single per-band spectrum according to
        /// its type.
        /// </summary>
        public static (float[] LinearK, float[] LinearB) LinearEquationFromPoint(CorrectionData white, CorrectionData black)
        {
            if (black != null)
            {
                if (white.Header.ReflexCoefficient.Length != black.Header.ReflexCoefficient.Length)
                    throw new InvalidArgumentsException("The length of whiteCoefficient and blackCoefficient must be equal.");
                if (white.Bands != black.Header.Bands)
                    throw new InvalidArgumentsException("The Bands must be equal.");
                if (white.Header.SaveType != black.Header.SaveType)
                    throw new InvalidArgumentsException("The SaveType must be equal.");

            }
            
            if (white.Header.SaveType != EnumInterleave.bil)
                throw new DataTypeExpection("The SaveType must be bil.");
            // For Line and Suface references, LineBIL.AverageToPoint turns a BIL line of Samples ×
            // Bands values into the per-band array that the loop below indexes.
            var tool = new LineBIL();

            float[] linearK = new float[white.Bands];
            float[] linearB = new float[white.Bands];

            float[] whiteCoefficient = white.Header.ReflexCoefficient;
            float[] blackCoefficient = black != null ? black.Header.ReflexCoefficient : null;

            float[] whiteData = null;
            float[] blackData = null;
            // 获取原始数据
            if (white.Header.Type == CorrectionHeader.CorrectionType.Point)
            {
                // A Point reference is read at position (0, 0) and is indexed by band only.
                whiteData = white.GetPointData(0, 0);
            }
            else if (white.Header.Type == CorrectionHeader.CorrectionType.Line)
            {
                var sourceData = white.GetLineData(0);
                whiteData = tool.AverageToPoint(sourceData, white.Samples, white.Bands);
            }
            else if (white.Header.Type == CorrectionHeader.CorrectionType.Suface)
            {
                // A Suface reference uses only its middle row, Lines / 2, before the per-band
                // reduction: row 50 of 100, or row 0 of a single-line reference.
                var l = white.Lines / 2;
                var sourceData = white.GetLineData(l);
                whiteData = tool.AverageToPoint(sourceData, white.Samples, white.Bands);
            }

            if (black != null)
            {
                if (black.Header.Type == CorrectionHeader.CorrectionType.Point)
                {
                    blackData = black.GetPointData(0, 0);
                }else if(black.Header.Type == CorrectionHeader.CorrectionType.Line)
                {
                    var sourceData = black.GetLineData(0);
                    blackData = tool.AverageToPoint(sourceData, black.Samples, black.Bands);
                }
                else if (black.Header.Type == CorrectionHeader.CorrectionType.Suface)
                {
                    var l = black.Lines / 2;
                    var sourceData = black.GetLineData(l);
                    blackData = tool.AverageToPoint(sourceData, black.Samples, black.Bands);
                }
            }

            // 按波段计算线性方程
            for (int band = 0; band < white.Bands; band++)
            {
                // Indexes by band alone, so whiteData and blackData must hold at least Bands
                // values; the K and B rules match those of the per-sample builders.
                linearK[band] = LinearKValue(whiteData[band], whiteCoefficient[band], blackData == null ? 0f : blackData[band], blackCoefficient == null ? 0f : blackCoefficient[band]);
                linearB[band] = black == null ? 0f : LinearBValue(linearK[band], whiteData[band], whiteCoefficient[band]);
            }

            return (linearK, linearB);
        }

        /// <summary>
        /// Returns the slope of the line through (white, whiteCoefficient) and (black,
        /// blackCoefficient), with the raw value on x and the coefficient on y. A gap of less than
        /// 1e-6 between the raw values returns 0 instead of dividing, which makes the line flat.
        /// Example: white 400 with 1.0 and black 0 with 0 give (0 − 1.0) / (0 − 400) = 0.0025.
        /// </summary>
        private static float LinearKValue(float white,float whiteCoefficient,float black = 0f,float blackCoefficient = 0f)
        {
            float d = black - white;
            if (Math.Abs(d) < 1e-6f)
                return 0;
            float k = (blackCoefficient - whiteCoefficient) / d;
            return k;
        }

        /// <summary>
        /// Returns the offset that makes the line pass through the white point, so that
        /// whiteCoefficient = k × white + b. Example: k 0.0025, white 400 and coefficient 1.0 give
        /// b = 1.0 − 1.0 = 0.
        /// </summary>
        private static float LinearBValue(float k,float white, float whiteCoefficient)
        {
            float b = whiteCoefficient - k * white;
            return b;
        }

        /// <summary>
        /// 光谱余弦相似度计算
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float CosineSimularity(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }
            // Divides the dot product by the product of both Euclidean norms, giving a value from
            // −1 to 1, where 1 means the same shape at any scale. Example: [1, 2] and [2, 4] give
            // 10 / (√5 × √20) = 1. If either spectrum is all zeros, the denominator is 0 and the
            // result is NaN.
            float dotProduct = Enumerable.Sum(Enumerable.Range(0, spectrum.Length), i => spectrum[i] * _spectrum[i]);
            double normA = Math.Sqrt(Enumerable.Sum(spectrum, x => x * x));
            double normB = Math.Sqrt(Enumerable.Sum(_spectrum, x => x * x));
            return (float)(dotProduct / (normA * normB));
        }

        /// <summary>
        /// 光谱欧几里得距离法
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float EuclideanDistance(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }
            // Measures the straight-line distance between the spectra as points in band space.
            // Example: [1, 2] and [4, 6] give √(9 + 16) = 5. Unlike the angle-based measures, it
            // changes with overall brightness.
            return (float)Math.Sqrt(Enumerable.Sum(Enumerable.Range(0, spectrum.Length), i => Math.Pow(spectrum[i] - _spectrum[i],2)));
        }

        /// <summary>
        /// 马氏距离法
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float MahalanobisDistance(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }
          
            //计算光谱差
            float[] diff = Enumerable.Select(Enumerable.Range(0,spectrum.Length), x => spectrum[x]-_spectrum[x]).ToArray();
            // Identical spectra are 0 apart; their covariance is all zeros and has no pseudo-inverse.
            if (diff.All(d => d == 0))
                return 0;
            //计算协方差矩阵
            float[,] vectors = new float[2, spectrum.Length];
            // The two spectra become the two rows of a 2 × Bands array. CovarianceMatrix2
            // therefore treats each spectrum as a sample and each band as a variable, and divides
            // by 2 − 1 = 1.
            for (int i=0;i< spectrum.Length; i++)
            {
                vectors[0, i] = spectrum[i];
                vectors[1, i] = _spectrum[i];
            }

            // Two spectra give a singular covariance, so its pseudo-inverse is used.
            float[,] cov = Matrix<float>.Build.DenseOfArray(CovarianceMatrix2(vectors)).PseudoInverse().ToArray();

            // product is the pseudo-inverse times diff, and the return value is √(diffᵀ ×
            // product). The quadratic form is written out with loops instead of matrix types.
            float[] product = new float[cov.GetLength(0)];

            // 矩阵相乘
            for (int i = 0; i < cov.GetLength(0); i++)
            {
                for (int k = 0; k < cov.GetLength(1); k++)
                {
                    product[i] += cov[i, k] * diff[k];
                }
            }

            //计算马氏距离
            return (float)Math.Sqrt(Enumerable.Sum(Enumerable.Range(0, diff.Length), x => diff[x] * product[x]));
        }

        /// <summary>
        /// Computes the Mahalanobis distance against a Bands × Bands covariance supplied by the
        /// caller, for example one built by CovarianceMatrix from many samples. The matrix must be
        /// square with one row per band; otherwise an ArgumentException without a message is
        /// thrown. The pseudo-inverse is computed on every call and exists even for a singular
        /// matrix.
        /// </summary>
        public static float MahalanobisDistance(float[] spectrum,float[] _spectrum,Matrix<float> covarianceMatrix)
        {
            if (spectrum.Length != _spectrum.Length || spectrum.Length != covarianceMatrix.RowCount || covarianceMatrix.RowCount != covarianceMatrix.ColumnCount)
            {
                throw new ArgumentException();
            }

            var spectral = Vector<float>.Build.DenseOfArray(spectrum);
            var spectral_ = Vector<float>.Build.DenseOfArray(_spectrum);

            var inverseCovariance = covarianceMatrix.PseudoInverse();

            var diff = spectral - spectral_;
            // Multiplying 1 × Bands by Bands × Bands by Bands × 1 gives a 1 × 1 matrix that holds
            // diffᵀ Σ⁺ diff.
            var result = diff.ToRowMatrix() * inverseCovariance * diff.ToColumnMatrix();

            return (float)Math.Sqrt(result[0, 0]);

        }

        /// <summary>
        /// 协方差矩阵
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        public static Matrix<float> CovarianceMatrix(float[,] spectrum)
        {
            // Rows of spectrum are samples and columns are bands. The result is the Bands × Bands
            // sample covariance, divided by numSamples − 1. Example: samples [1, 2] and [3, 6]
            // have means 2 and 4, variances 2 and 8, and covariance 4. A single sample divides 0
            // by 0 and fills the matrix with NaN.
            var numSamples = spectrum.GetLength(0);
            var numBands = spectrum.GetLength(1);
            var covMatrix = Matrix<float>.Build.Dense(numBands, numBands, 0f);
            // Means are summed in double, so they are not rounded to float as each sample is
            // added.
            var mean = new double[numBands];

            // 计算每个波段的均值
            for (var i = 0; i < numBands; i++)
            {
                for (var j = 0; j < numSamples; j++)
                {
                    mean[i] += spectrum[j, i];
                }
                mean[i] /= numSamples;
            }

            // 计算协方差矩阵
            for (var i = 0; i < numBands; i++)
            {
                for (var j = 0; j < numBands; j++)
                {
                    double covSum = 0d;
                    for (var k = 0; k < numSamples; k++)
                    {
                        covSum += (spectrum[k, i] - mean[i]) * (spectrum[k, j] - mean[j]);
                    }
                    // Only the finished sum is narrowed to float when it is stored.
                    covMatrix[i, j] = (float)(covSum / (numSamples - 1));
                }
            }

            return covMatrix;
        }

        /// <summary>
        /// Produces the same estimate as CovarianceMatrix, but sums the means in float and returns
        /// a plain float[,] for the two-spectrum Mahalanobis overload.
        /// </summary>
        private static float[,] CovarianceMatrix2(float[,] spectrum)
        {
            var numSamples = spectrum.GetLength(0);
            var numBands = spectrum.GetLength(1);
            var mean = new float[numBands];
            // 计算每个波段的均值
            for (var i = 0; i < numBands; i++)
            {
                var sum = 0f;
                for (var j = 0; j < numSamples; j++)
                {
                    sum += spectrum[j, i];
                }
                mean[i] = sum/numSamples;
            }

            // 计算协方差矩阵
            float[,] cov = new float[numBands, numBands];
            for (int i = 0; i < numBands; i++)
            {
                for (int j = 0; j < numBands; j++)
                {
                    double covSum = 0;
                    for (int k = 0; k < numSamples; k++)
                    {
                        // 不偏估计
                        covSum += ((spectrum[k, i] - mean[i]) * (spectrum[k, j] - mean[j]));
                        
                    }
                    cov[i, j] = (float)(covSum / (numSamples - 1));
                }
            }
            return cov;
        }

        /// <summary>
        /// 皮尔逊光谱曲线相关性匹配
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float PearsonCorrelation(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }

            float meanSpectrum = Enumerable.Average(spectrum);
            float mean_Spectrum = Enumerable.Average(_spectrum);
            float r = 0f;
            float uSpectrum = 0f;
            float u_Spectrum = 0f;

            // Centres each spectrum on its own mean, so unlike cosine similarity it ignores a
            // constant offset as well as a scale. The result lies from −1 to 1. Example: [1, 2, 3]
            // and [10, 20, 30] give 1. A spectrum whose values are all equal has zero spread and
            // makes the result NaN.
            for (int i = 0; i < spectrum.Length; i++)
            {
                r += (spectrum[i] - meanSpectrum) * (_spectrum[i] - mean_Spectrum);
                uSpectrum += (spectrum[i] - meanSpectrum) * (spectrum[i] - meanSpectrum);
                u_Spectrum += (_spectrum[i] - mean_Spectrum) * (_spectrum[i] - mean_Spectrum);
            }

            return (float)(r / (Math.Sqrt(uSpectrum) * Math.Sqrt(u_Spectrum)));
        }

        /// <summary>
        /// 光谱信息散度法
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float SpectralInfomationDivergence(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }
            // Each band adds p ln(p/q) + q ln(q/p), which equals (p − q) ln(p/q), using the raw
            // values without scaling them to sum to 1. For positive values each term is zero or
            // more, and identical spectra give 0. A zero in either spectrum makes a term NaN, and
            // so do values of opposite sign.
            return (float)Enumerable.Sum(Enumerable.Range(0, spectrum.Length), i => spectrum[i] * Math.Log(spectrum[i] / _spectrum[i]) + _spectrum[i] * Math.Log(_spectrum[i] / spectrum[i]));
        }

        /// <summary>
        /// 光谱最大似然估计法
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="_spectrum"></param>
        /// <returns></returns>
        public static float MaximumLikelihoodEstimation(float[] spectrum, float[] _spectrum)
        {
            if (spectrum.Length != _spectrum.Length)
            {
                throw new ArgumentException("Input spectrum must have same length");
            }

            // u is the pooled mean of both spectra, sigma is the pooled standard deviation about
            // u, and rho is their Euclidean distance divided by n × sigma. The score is 1 − rho,
            // so identical spectra score 1 and larger differences fall below 0. Example: [1, 3]
            // and [3, 1] give u = 2, sigma = 1, distance √8 ≈ 2.83, rho ≈ 1.41 and a score of
            // about −0.41. If every value in both spectra is equal, the result is 0 / 0 and
            // therefore NaN.
            int n = spectrum.Length;
            double u = (spectrum.Sum() + _spectrum.Sum()) / (2 * n);
            double sigmaSquare = (spectrum.Select(xi => Math.Pow(xi - u, 2)).Sum() +
                                  _spectrum.Select(yi => Math.Pow(yi - u, 2)).Sum()) / (2 * n);
            double sigma = Math.Sqrt(sigmaSquare);
            double rho = Math.Sqrt(spectrum.Zip(_spectrum, (xi, yi) => Math.Pow(xi - yi, 2)).Sum()) / (n * sigma);
            return (float)(1 - rho);

        }

        /// <summary>
        /// 二值图像腐蚀
        /// </summary>
        /// <param name="data"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="size"></param>
        public static byte[] Erode(byte[] data,int imageWidth,int imageHeight,int size)
        {
            // Performs binary erosion with a size × size square of ones: a pixel becomes 1 only
            // when every neighbour inside the image equals 1. Only the byte value 1 counts as set,
            // so a mask must use 1 rather than 255. Neighbours outside the image are skipped, so
            // the image border does not erode edge pixels. The result is a new array holding only
            // 0 and 1, and data is only read.
            if (size  % 2 == 0)
                throw new InvalidArgumentsException("必须是单数");

            byte[] kernel = new byte[size*size];
            for(var h = 0; h < size; h++)
            {
                for(var w = 0; w < size; w++)
                {
                    kernel[h * size + w] = 1;
                }
            }

            int kernelHeight = size;
            int kernelWidth = size;

            byte[] result = new byte[imageHeight * imageWidth];
            // yr and xr are the kernel radius. Size 3 gives 1, so rows h − 1 to h + 1 and columns
            // w − 1 to w + 1 are checked.
            int yr = (kernelHeight - 1) / 2;
            int xr = (kernelWidth - 1) / 2;

            // Each output pixel is computed in parallel and independently of the others, and i is
            // split into column w and row h. Example: width 10 and i = 23 give w = 3 and h = 2.
            Parallel.For(0, result.Length, i =>
            {
                int w = i % imageWidth;
                int h = (i - w) / imageWidth;

                byte same = 1;
                for (int j = 0; j < kernelHeight; j++)
                {
                    int y = h - yr + j;
                    if (y < 0 || y >= imageHeight)
                        continue;

                    for (int k = 0; k < kernelWidth; k++)
                    {
                        int x = w - xr + k;
                        if (x < 0 || x >= imageWidth)
                            continue;

                        if (data[y * imageWidth + x] != kernel[j * kernelWidth + k])
                        {
                            same = 0;
                            // A single mismatch decides the pixel, and the two breaks leave both
                            // loops early.
                            break;
                        }
                    }

                    if (same == 0)
                    {
                        break;
                    }
                }

                result[h * imageWidth + w] = same;
            });

            return result;
        }

        /// <summary>
        /// Performs binary dilation with the same square kernel: a pixel becomes 1 when any
        /// neighbour inside the image equals 1, and 0 otherwise. As in Erode, only the value 1
        /// counts as set, neighbours outside the image are skipped and the result holds only 0 and
        /// 1.
        /// </summary>
        public static byte[] Dilate(byte[] data, int imageWidth, int imageHeight, int size)
        {
            if (size % 2 == 0)
                throw new InvalidArgumentsException("必须是单数");

            byte[] kernel = new byte[size * size];
            for (var h = 0; h < size; h++)
            {
                for (var w = 0; w < size; w++)
                {
                    kernel[h * size + w] = 1;
                }
            }

            int kernelHeight = size;
            int kernelWidth = size;

            if(kernelHeight % 2 == 0 || kernelWidth % 2 == 0)
            {
                throw new InvalidArgumentsException("kernal宽高必须是单数");
            }

            byte[] result = new byte[imageHeight * imageWidth];
            int yr = (kernelHeight - 1) / 2;
            int xr = (kernelWidth - 1) / 2;

            // Uses the same parallel per-pixel loop as Erode, but same starts at 0. The first
            // neighbour equal to 1 sets it and ends both loops.
            Parallel.For(0, result.Length, i =>
            {
                int w = i % imageWidth;
                int h = (i - w) / imageWidth;

                byte same = 0;
                for (int j = 0; j < kernelHeight; j++)
                {
                    int y = h - yr + j;
                    if (y < 0 || y >= imageHeight)
                        continue;

                    for (int k = 0; k < kernelWidth; k++)
                    {
                        int x = w - xr + k;
                        if (x < 0 || x >= imageWidth)
                            continue;

                        if (data[y * imageWidth + x] == kernel[j * kernelWidth + k])
                        {
                            same = 1;
                            break;
                        }
                    }

                    if (same == 1)
                    {
                        break;
                    }
                }

                result[h * imageWidth + w] = same;
            });

            return result;
        }

        /// <summary>
        /// 光谱角匹配法
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static float SpectralAngle(float[] vector1, float[] vector2)
        {
            if (vector1.Length != vector2.Length)
                throw new ArgumentException("Vectors must have the same length.");

            double dotProduct = 0.0;
            double magnitude1 = 0.0;
            double magnitude2 = 0.0;

            // Sums are kept in double. The result is the angle in radians from 0 to π, where 0
            // means the same direction at any scale. Example: [1, 0] and [0, 1] give cosθ = 0 and
            // an angle of π / 2 ≈ 1.571. An all-zero vector gives 0 / 0 and NaN.
            for (int i = 0; i < vector1.Length; i++)
            {
                dotProduct += vector1[i] * vector2[i];
                magnitude1 += Math.Pow(vector1[i], 2);
                magnitude2 += Math.Pow(vector2[i], 2);
            }

            magnitude1 = Math.Sqrt(magnitude1);
            magnitude2 = Math.Sqrt(magnitude2);

            double cosTheta = dotProduct / (magnitude1 * magnitude2);
            float angleRad = (float)Math.Acos(cosTheta);

            return angleRad;
        }

        /// <summary>
        /// 根据输入的波长计算信号
        /// </summary>
        public class CalculateWavelength
        {
            /// <summary>
            /// A plain pair of a wavelength and a signal value, with no logic of its own.
            /// </summary>
            public float Wavelength { get; set; }
            public float Signal { get; set; }
        }

        /// <summary>
        /// 根据波长查询光谱
        /// </summary>
        /// <param name="waveLength">波段数据</param>
        /// <param name="appointWavelength">输入值</param>
        public static float[] GetSignalByAppointWavelength(Dictionary<float,float> waveLength,float[] appointWavelength)
        {
            if (waveLength.Count == 0)
            {
                throw new ArgumentException("waveLength must contain at least two elements.");
            }

            // waveLength maps wavelength to signal. The keys are sorted once, then each requested
            // wavelength scans them linearly for the pair around it, so the work grows with keys ×
            // requests.
            float[] wavelengths = waveLength.Keys.OrderBy(k => k).ToArray();

            float[] result = new float[appointWavelength.Length];
            for(var h = 0; h < appointWavelength.Length; h++)
            {
                float wav = appointWavelength[h];

                // Below the first key or above the last, both bounds become that end key, so the
                // two fit points coincide.
                float lower = wavelengths.First();
                float upper = wavelengths.Last();
                if (wav < lower)
                    upper = lower;
                else if (wav > upper)
                    lower = upper;
                else
                {
                    // The first pair with l ≤ wav ≤ r wins, so a request equal to an inner key
                    // uses the pair on its left. With keys 500, 600 and 700, a request for 600
                    // uses 500 and 600.
                    for (int i = 0; i < wavelengths.Length - 1; i++)
                    {
                        var l = wavelengths[i];
                        var r = wavelengths[i + 1];

                        if (wav >= l && wav <= r)
                        {
                            lower = l;
                            upper = r;

                            break;
                        }
                    }
                }

                // Fits a degree-1 PolynomialFitter through the two bracketing points and evaluates
                // it at wav. Example: 500 → 0.2 and 600 → 0.6 with a request for 550; a straight
                // line through both points gives 0.4.
                var coefficients = PolynomialFitter.Fit(new double[] { lower,upper }, new double[] { waveLength[lower], waveLength[upper] }, 1);
                
                result[h] = (float)PolynomialFitter.Predict(coefficients, wav);
            }

            return result;
        }

        /// <summary>
        /// Returns the slope and intercept of the line through (x1, y1) and (x2, y2). Equal x
        /// values describe a vertical line with no slope, which is reported as isValid false with k
        /// and b of 0. Example: (1, 2) and (3, 6) give k = 2 and b = 0.
        /// </summary>
        public static (float k,float b,bool isValid) CalcLinearEquation(float x1,float y1, float x2, float y2)
        {
            if(x2 - x1 == 0)
            {
                return (0f,0f,false);
            }

            float k = (y2 - y1) / (x2 - x1);
            float b = y1 - k * x1;

            return (k, b, true);

        }

    }
}
