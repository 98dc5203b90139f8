namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// IViewportManager.OnVisibleRangeChanged reads this mode to decide how VisibleRange follows
    /// DataRange.
    /// </summary>
    public enum AxisRangeMode
    {
        StaticRange, //No range calculations are performed/ standard rendering
        MovingRange, //Xmin is set to Xmax - (Xmax/Xmin) -> shift range relative to incoming data
        AutoRange
    }
}
