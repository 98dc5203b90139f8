namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// A range of indices into the data points of a channel series, both bounds included.
    /// </summary>
    public class IndexRange : IntegerRange
    {
        public IndexRange()
        {
        }

        public IndexRange(int lowerBound, int upperBound) : base(lowerBound, upperBound)
        {
        }

        protected override Range<int> Create(int lowerBound, int upperBound)
        {
            return new IndexRange(lowerBound, upperBound);
        }
    }
}
