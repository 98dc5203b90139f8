namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Value object which holds XAxis (Tick) value and the resampled YMin / YMax which has to drawn in this phase for the Tick
    /// </summary>
    public interface IResamplePoint
    {
        long Tick { get; }
        /// <summary>
        /// Ymin and Ymax give a vertical span per tick, so one point can draw a min-max bar.
        /// </summary>
        double Ymin { get; }
        double Ymax { get; }
    }
}
