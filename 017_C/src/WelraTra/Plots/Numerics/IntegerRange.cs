namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// A range of int values, e.g. a range of data point indices.
    /// </summary>
    public class IntegerRange : Range<int>
    {
        public IntegerRange()
        {
        }

        public IntegerRange(int lowerBound, int upperBound) : base(lowerBound, upperBound)
        {
        }

        protected override Range<int> Create(int lowerBound, int upperBound)
        {
            return new IntegerRange(lowerBound, upperBound);
        }
    }
}
