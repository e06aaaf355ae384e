/*
 * A plain settable record with no checks; Value is a float, so wavelengths are held in single
 * precision.
 */
namespace Hyperspectral.Index
{
    /// <summary>
    /// 指数参数：名称、波长及其说明
    /// </summary>
    public class IndexParam
    {
        public string Name { get; set; }

        public float Value { get; set; }

        public string DescriptionZH { get; set; }

        public string DescriptionEN { get; set; }
    }
}
