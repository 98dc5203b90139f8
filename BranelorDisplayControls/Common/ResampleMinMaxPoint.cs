namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// One point of resampled data: the minimum and the maximum of the samples from a tick on
    /// (the generic form of WelraTra.Plots.Series.ResamplePoint).
    /// </summary>
    /// <typeparam name="T">The sample type.</typeparam>
    public struct ResampleMinMaxPoint<T> where T : struct
    {
        public long tick;
        public T min;
        public T max;

        public ResampleMinMaxPoint(long tick, T min, T max)
        {
            this.tick = tick;
            this.min = min;
            this.max = max;
        }

        public long Tick => this.tick;
        public T Min => this.min;
        public T Max => this.max;

        public override string ToString()
        {
            return string.Format("({0},{1},{2})", tick, min, max);
        }
    }
}
