/*
 * Pairs a tick with a y minimum and maximum, readable through public mutable fields or the
 * read-only properties that return them.
 */
namespace WelraTra.Plots.Series
{
    public struct ResamplePoint : IResamplePoint
    {
        public long tick;
        public double yMin;
        public double yMax;

        public ResamplePoint(long tick, double ymin, double ymax)
        {
            this.tick = tick;
            this.yMin = ymin;
            this.yMax = ymax;
        }

        public override string ToString()
        {
            // Formats as (tick,yMin,yMax); the doubles use the current culture.
            return string.Format("({0},{1},{2})", tick, yMin, yMax);
        }

        public long Tick => this.tick;
        public double Ymin => this.yMin;
        public double Ymax => this.yMax;
    }
}
