namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Implements required functions for range values for use as XAxis.XRange.MinValue / .MaxValue or YAxis YRangeXXX
    /// </summary>
    internal interface IMath<T>
    {
        /// <summary>
        /// MinValue and MaxValue give the extremes of T that a range bound may take.
        /// </summary>
        T MinValue { get; }
        T MaxValue { get; }
    }
}
