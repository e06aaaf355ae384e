using System;
using System.Linq;
using MathNet.Numerics;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// 最小二乘多项式拟合，系数按升幂排列
    /// </summary>
    public static class PolynomialFitter
    {
        /// <summary>
        /// The order is lowered to what the distinct x values can fix, so two equal points give
        /// their constant value.
        /// </summary>
        public static double[] Fit(double[] x, double[] y, int order)
        {
            return MathNet.Numerics.Fit.Polynomial(x, y, Math.Min(order, x.Distinct().Count() - 1));
        }

        public static double Predict(double[] coefficients, double x)
        {
            return Polynomial.Evaluate(x, coefficients);
        }
    }
}
