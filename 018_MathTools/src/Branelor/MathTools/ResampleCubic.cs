namespace Branelor.MathTools
{
    internal class ResampleCubic
    {
        /// <summary>
        /// Cubic interpolation between y1 and y2.
        /// </summary>
        /// <param name="y0"></param>
        /// <param name="y1"></param>
        /// <param name="y2"></param>
        /// <param name="y3"></param>
        /// <param name="mu">normalized distance</param>
        /// <returns></returns>
        private double InterpolateCubic(double y0, double y1, double y2, double y3, double mu)
        {
            double a, b, c, d;
            double mu2 = mu*mu;
            a = y3 - y2 - y0 + y1;
            b = y0 - y1 - a;
            c = y2 - y0;
            d = y1;
            // At mu 0 this returns y1 and at mu 1 returns y2; mu outside that range extrapolates
            // the cubic.
            return a*mu*mu2 + b*mu2 + c*mu + d;
        }
    }
}
