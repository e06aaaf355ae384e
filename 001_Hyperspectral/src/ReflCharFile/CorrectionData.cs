/*
 * Wraps a flat float array of reference lines and reads it one line at a time or one pixel's
 * spectrum at a time, with all sizes taken from the header.
 */
using System;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// 内存中的白/黑参考数据：Lines行，每行Samples x Bands，BIL排列(index = band * Samples + sample)
    /// </summary>
    public class CorrectionData
    {
        public readonly CorrectionHeader Header;

        private readonly float[] _data;

        public int Lines => Header.Lines;

        public int Samples => Header.Samples;

        public int Bands => Header.Bands;

        public CorrectionData(CorrectionHeader header, float[] data)
        {
            Header = header;
            _data = data;
        }

        public float[] GetLineData(int line)
        {
            var result = new float[Samples * Bands];
            // The copy starts at line * Samples * Bands; the long cast keeps that offset from
            // overflowing int on large captures.
            Array.Copy(_data, (long)line * result.Length, result, 0, result.Length);
            return result;
        }

        public float[] GetPointData(int sample, int line)
        {
            var result = new float[Bands];
            for (int band = 0; band < Bands; band++)
            {
                result[band] = _data[((long)line * Bands + band) * Samples + sample];
            }
            return result;
        }
    }
}
