/*
 * Subclasses supply a spectral index's wavelength parameters and its English and Chinese
 * descriptions; nothing is implemented here.
 */
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 光谱指数：计算所需的波长参数及其说明
    /// </summary>
    public abstract class Index
    {
        public abstract List<IndexParam> GetIndexParams();

        public abstract string DescriptionEN();

        public abstract string DescriptionZH();
    }
}
