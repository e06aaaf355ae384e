/*
 * Averages a single BIL line over its samples into one spectrum; the class holds no state.
 */
namespace Hyperspectral.SpectralProc.BIL
{
    /// <summary>
    /// 单行BIL数据处理：index = band * samples + sample
    /// </summary>
    public class LineBIL
    {
        /// <summary>
        /// 按波段对一行的所有像元求平均，得到一条光谱
        /// </summary>
        public float[] AverageToPoint(float[] data, int samples, int bands)
        {
            var result = new float[bands];
            for (int band = 0; band < bands; band++)
            {
                // Summing in double limits float rounding; for example, samples 2, bands 2 and
                // data [1,3,10,20] give [2,15].
                double sum = 0;
                for (int sample = 0; sample < samples; sample++)
                {
                    sum += data[band * samples + sample];
                }
                // With samples 0 this is 0/0, which gives NaN.
                result[band] = (float)(sum / samples);
            }
            return result;
        }
    }
}
