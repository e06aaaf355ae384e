/*
 * Holds a calibration as two parallel arrays: the pixel position and the wavelength of each output
 * band.
 */
namespace Cameras
{
    /// <summary>
    /// 波长对象：每个输出波段的像素位置与波长
    /// </summary>
    public class Wavelength
    {
        public Wavelength(float[] pixels, float[] wavelengths)
        {
            Pixels = pixels;
            Wavelengths = wavelengths;
        }

        public float[] Pixels { get; }

        public float[] Wavelengths { get; }
    }
}
