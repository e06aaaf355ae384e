namespace Cameras.Zenlano.Entitys
{
    /// <summary>
    /// Offset and size of one ROI axis.
    /// </summary>
    internal class ROIEntity
    {
        /// <summary>
        /// ROI偏移量
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// ROI大小
        /// </summary>
        public int Size { get; set; }
    }
}
