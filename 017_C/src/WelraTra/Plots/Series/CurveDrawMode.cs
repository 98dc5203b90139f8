/*
 * How curves are drawn; Closed is 0, so it is the default value.
 */
namespace WelraTra.Plots.Series
{
    public enum CurveDrawMode
    {
        Closed = 0,
        Gaps = 1
    }
}
