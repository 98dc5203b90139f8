namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// A range of double values, e.g. an axis range in seconds or in µV.
    /// </summary>
    public class DoubleRange : Range<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double lowerBound, double upperBound) : base(lowerBound, upperBound)
        {
        }

        protected override Range<double> Create(double lowerBound, double upperBound)
        {
            return new DoubleRange(lowerBound, upperBound);
        }
    }
}
