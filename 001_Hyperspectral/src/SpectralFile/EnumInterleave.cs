/*
 * bsq, bil and bip stand for band sequential, band interleaved by line and band interleaved by
 * pixel.
 */
namespace Hyperspectral.SpectralFile
{
    /// <summary>
    /// 数据排列方式，按名称保存与解析
    /// </summary>
    public enum EnumInterleave
    {
        bsq,

        bil,

        bip
    }
}
