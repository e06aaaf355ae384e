/*
 * Carries grabbed data: sample and band counts, raw value bytes, pixel format and a time in
 * milliseconds.
 */
namespace Cameras
{
    public class GrabData
    {
        public int Samples { get; set; }

        public int Bands { get; set; }

        public byte[] Values { get; set; }

        public EnumPixelFormat PixelFormat { get; set; }

        public long Milliseconds { get; set; }
    }
}
