using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Tools
{
    /// <summary>
    /// 波长计算
    /// </summary>
    public static class WavelengthHandler
    {
        /// <summary>
        /// Evaluates the calibration polynomial (coefficients in rising powers of the pixel
        /// position) at number positions spread evenly over the file's bands.
        /// </summary>
        public static float[] GetWaveLength(uint bands, float[] coefficients, int number)
        {
            var result = new float[number];
            for (int i = 0; i < number; i++)
            {
                double position = (double)i * bands / number;
                double value = 0;
                for (int k = coefficients.Length - 1; k >= 0; k--)
                {
                    value = value * position + coefficients[k];
                }
                result[i] = (float)value;
            }
            return result;
        }

        /// <summary>
        /// Keeps the band nearest each fixed wavelength and returns the kept band indexes.
        /// </summary>
        public static int[] GetFixedWavelengths(ref float[] pixels, ref float[] wavelengths, float[] fixedWavelengths)
        {
            var all = wavelengths;
            var indexes = fixedWavelengths.Select(f => Enumerable.Range(0, all.Length).OrderBy(i => Math.Abs(all[i] - f)).First()).ToArray();
            var source = pixels;
            pixels = indexes.Select(i => source[i]).ToArray();
            wavelengths = indexes.Select(i => all[i]).ToArray();
            return indexes;
        }

        /// <summary>
        /// The fixed wavelengths start, start + step, ... (count of them).
        /// </summary>
        public static int[] GetFixedWavelengths(ref float[] pixels, ref float[] wavelengths, int count, float step, float start)
        {
            return GetFixedWavelengths(ref pixels, ref wavelengths, Enumerable.Range(0, count).Select(i => start + i * step).ToArray());
        }

        /// <summary>
        /// The wavelengths inside the enabled zones, in band order; all of them when no zone is
        /// enabled.
        /// </summary>
        public static float[] WaveLengthROI(float[] wavelengths, List<BandZone> zones)
        {
            var enabled = zones.Where(z => z.Enable).ToList();
            if (enabled.Count == 0)
            {
                return wavelengths;
            }
            return wavelengths.Where((w, i) => enabled.Exists(z => i >= z.Offset.Value && i < z.Offset.Value + z.Size.Value)).ToArray();
        }
    }
}
