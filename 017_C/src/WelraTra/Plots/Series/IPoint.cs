namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Indicates some kind of Point in 2D or 3D Space
    /// </summary>
    public interface IPoint
    {
        /// <summary>
        /// Coordinates are double, while the render context draws with int pixels.
        /// </summary>
        double X { get; }
        double Y { get; }
    }
}
