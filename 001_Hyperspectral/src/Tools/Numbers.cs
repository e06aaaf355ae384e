/*
 * Computes the element-wise mean of float arrays that share one length.
 */
namespace Hyperspectral.Tools
{
    public static class Numbers
    {
        /// <summary>
        /// 多个等长数组按元素求平均
        /// </summary>
        public static float[] ToAverage(float[][] arrays)
        {
            // The first array sets the length, so an empty input throws and a shorter later array
            // throws IndexOutOfRangeException; for example, [1,2] and [3,6] give [2,4].
            var result = new float[arrays[0].Length];
            for (int i = 0; i < result.Length; i++)
            {
                double sum = 0;
                foreach (var array in arrays)
                {
                    sum += array[i];
                }
                result[i] = (float)(sum / arrays.Length);
            }
            return result;
        }
    }
}
