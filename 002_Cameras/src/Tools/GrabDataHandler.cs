using System;

namespace Cameras.Tools
{
    /// <summary>
    /// 采集数据处理
    /// </summary>
    public static class GrabDataHandler
    {
        /// <summary>
        /// Keeps only the given band rows of a frame, in the given order, and sets Bands.
        /// </summary>
        public static void KeepBands(GrabData grabData, int[] indexes)
        {
            var row = grabData.Values.Length / grabData.Bands;
            var values = new byte[indexes.Length * row];
            for (int i = 0; i < indexes.Length; i++)
            {
                Array.Copy(grabData.Values, indexes[i] * row, values, i * row, row);
            }
            grabData.Values = values;
            grabData.Bands = indexes.Length;
        }
    }
}
