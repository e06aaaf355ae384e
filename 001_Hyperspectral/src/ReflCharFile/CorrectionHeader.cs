/*
 * Holds the dimensions, correction type, save layout and per-band panel reflectance of a reference
 * capture; a new header defaults to a Line correction saved as bil.
 */
using Hyperspectral.SpectralFile;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// 白/黑参考采集的文件头
    /// </summary>
    public class CorrectionHeader
    {
        /// <summary>
        /// 按此顺序比较大小
        /// </summary>
        public enum CorrectionType
        {
            /// <summary>
            /// Reordering these members changes how types compare, because comparison follows
            /// declaration order.
            /// </summary>
            None,

            Point,

            Line,

            Suface
        }

        public int Lines { get; set; }

        public int Samples { get; set; }

        public int Bands { get; set; }

        public CorrectionType Type { get; set; } = CorrectionType.Line;

        public EnumInterleave SaveType { get; set; } = EnumInterleave.bil;

        /// <summary>
        /// 参考板每个波段的反射率
        /// </summary>
        public float[] ReflexCoefficient { get; set; }
    }
}
