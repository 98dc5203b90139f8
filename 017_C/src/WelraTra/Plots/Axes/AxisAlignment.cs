/*
 * Sides on which an axis can be placed: right or left.
 */
namespace WelraTra.Plots.Axes
{
    public enum AxisAlignment
    {
        Right,
        Left
    }
}
