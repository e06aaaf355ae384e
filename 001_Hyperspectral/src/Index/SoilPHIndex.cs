/*
 * Three spectral indices, each a subclass of Index. In each class, Calculate turns reflectance
 * values into one index value by a fixed empirical formula, GetIndexParams lists the inputs the
 * caller must supply, and two methods return English and Chinese descriptions. Calculate is not an
 * override and its signature differs per class, so callers must hold the concrete type to call it.
 * By their own descriptions, each IndexParam Value is the wavelength in nanometres at which the
 * caller picks a reflectance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hyperspectral.Index
{
    public class SoilPHIndex : Index
    {
        public float Calculate(float blue, float infrared)
        {
            // Linear model evaluated in double and narrowed to float; for example blue 0.1 and
            // infrared 0.2 give 7.84 + 0.046 - 0.024 = 7.862.
            return (float)(7.84 + 0.46 * blue - 0.12 * infrared);
        }

        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>
            {
                new IndexParam { Name = "Blue", Value = 480f, DescriptionZH = "蓝光附近波长", DescriptionEN = "Reflectivity of the blue light band" },
                new IndexParam { Name = "Infrared", Value = 1600f, DescriptionZH = "短波红外2附近波长", DescriptionEN = "Reflectance in the short-wave infrared 2 band" },
            };
        }

        public override string DescriptionEN()
        {
            return "Soil acidity and alkalinity are indicators that measure the concentration of hydrogen ions (H⁺) in soil solutions. They are typically expressed as pH values and are one of the important basic properties of soil, directly influencing the availability of soil nutrients, microbial activity, crop growth, and the forms and migration of soil heavy metals. Soil pH is a key indicator reflecting soil fertility and health status, and its level directly affects agricultural production and the environment. By accurately measuring and scientifically regulating soil acidity and alkalinity, it is possible to optimize soil nutrient supply, increase crop yields, and is an important part of soil quality management.";
        }

        public override string DescriptionZH()
        {
            return "土壤酸碱度是衡量土壤溶液中氢离子（H⁺）浓度的指标，通常用pH 值表示，是土壤重要的基本性质之一，直接影响土壤养分的有效性、微生物活性、作物生长及土壤重金属的形态与迁移。土壤 pH 值是反映土壤肥力和健康状况的关键指标，其高低直接影响农业生产和生态环境。通过精准测定和科学调节土壤酸碱度，可优化土壤养分供应，提高作物产量，是土壤质量管理的重要环节。";
        }
    }

    public class SoilOrganicMatterIndex : Index
    {
        /// <summary>
        /// The reflectance array is read as consecutive groups of four evenly spaced samples, with
        /// interval as their spacing; each group yields one slope estimate, and the slopes are
        /// summed before the linear map.
        /// </summary>
        public float Calculate(float interval, float[] reflectances)
        {
            // Integer division drops a trailing partial group: 10 values give two groups and the
            // last two values are ignored; fewer than four values return 0 rather than the
            // intercept 30.8.
            var count = reflectances.Length / 4;
            if (count <= 0) return 0;
            float x = 0;
            for (int i = 0; i < count; i++)
            {
                // Skip and Take copy each group; taking four from a full group always yields four
                // values, so the length check in CalculateX does not trigger from here.
                x += CalculateX(interval, reflectances.Skip(i * 4).Take(4).ToArray());
            }
            // Example: a summed slope of 0.5 gives -10.3 + 30.8 = 20.5.
            return (float)(-20.6 * x + 30.8);
        }

        private float CalculateX(float interval, float[] reflectances)
        {
            if (reflectances.Length != 4) return 0;
            // Four-point forward difference for the first derivative at the group's first sample;
            // for 0.1, 0.2, 0.3, 0.4 at interval 10 it gives (-1.1 + 3.6 - 2.7 + 0.8) / 60 = 0.01,
            // the exact slope of that linear run. A zero interval divides by zero in float and
            // yields infinity or NaN, not an exception.
            return ((-11 * reflectances[0]) + (18 * reflectances[1]) - (9 * reflectances[2]) + (2 * reflectances[3])) / (6 * interval);
        }

        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>
            {
                new IndexParam { Name = "Start", Value = 400f, DescriptionZH = "开始波长", DescriptionEN = "The reflectivity at the starting wavelength" },
                new IndexParam { Name = "End", Value = 500f, DescriptionZH = "结束波长", DescriptionEN = "The reflectivity at the end wavelength" },
            };
        }

        public override string DescriptionEN()
        {
            return
                "The main components of soil organic matter (such as humus, carbohydrates, etc.) contain specific functional groups (such as -OH, -CH, -COOH, etc.), and these functional groups will exhibit characteristic absorption of light within specific wavelengths. The soil organic matter index is a quantitative indicator constructed based on spectral characteristics, used to characterize the content or relative abundance of soil organic matter.";
        }

        public override string DescriptionZH()
        {
            return
                "土壤有机质的主要成分（如腐殖质、碳水化合物等）含有特定官能团（如 - OH、-CH、-COOH 等），这些官能团会在特定波长范围内对光产生特征吸收,而土壤有机质指数则是基于光谱特征构建的、用于表征土壤有机质含量或相对丰度的量化指标。";
        }
    }
    
    public class AmmoniaNitrogenIndex : Index
    {
        public float Calculate(float r500, float r600, float r850)
        {
            // Uses the natural log of the 500/850 ratio; e.g. r500 0.2, r600 0.3 and r850 0.2 give
            // 0.139 × 1.5 - 0 + 0.672 = 0.8805. Zero or negative inputs produce infinity or NaN
            // rather than throwing, since the arithmetic is in float and double.
            return (float)(0.139 * (r600 / r500) - 0.508 * Math.Log(r500 / r850) + 0.672);
        }

        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>
            {
                new IndexParam { Name = "R500", Value = 500f, DescriptionZH = "500nm附近波长", DescriptionEN = "Reflectance at 500nm" },
                new IndexParam { Name = "R600", Value = 600f, DescriptionZH = "600nm附近波长", DescriptionEN = "Reflectance at 600nm" },
                new IndexParam { Name = "R850", Value = 850f, DescriptionZH = "850nm附近波长", DescriptionEN = "Reflectance at 850nm" },
            };
        }

        public override string DescriptionEN()
        {
            return
                "The ammonia nitrogen index is an important parameter in water quality monitoring, used to measure the concentration of nitrogen in the form of ammonia (NH3) and ammonium ions (NH ₄⁺) in water bodies. Ammonia nitrogen is a key component of the nitrogen cycle in water bodies and one of the main causes of eutrophication. It can come from various sources such as agricultural, industrial, and domestic wastewater discharge.";
        }

        public override string DescriptionZH()
        {
            return
                "氨氮指数是水质监测中的一个重要参数，用于衡量水体中以氨（NH₃）和铵离子（NH₄⁺）形式存在的氮的浓度。氨氮是水体中氮循环的一个关键组成部分，同时也是水体富营养化的主要原因之一，它可以来源于农业、工业、生活污水排放等多种途径。";
        }
    }
}
