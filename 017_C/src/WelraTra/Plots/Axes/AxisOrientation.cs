/*
 * Direction an axis runs in, along X or along Y.
 */
namespace WelraTra.Plots.Axes
{   
    public enum AxisOrientation
    {
        XDirection, 
        YDirection
    }
}
