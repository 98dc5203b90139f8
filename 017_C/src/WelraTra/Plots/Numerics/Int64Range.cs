namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// A range of long values, e.g. a range of ticks (µs).
    /// </summary>
    public class Int64Range : Range<long>
    {
        public Int64Range()
        {
        }

        public Int64Range(long lowerBound, long upperBound) : base(lowerBound, upperBound)
        {
        }

        protected override Range<long> Create(long lowerBound, long upperBound)
        {
            return new Int64Range(lowerBound, upperBound);
        }
    }
}
