/*
 * Exposes tick spacing as a double-valued axis delta.
 */
namespace WelraTra.Plots.Numerics
{
    internal interface INiceScale
    {
        DoubleAxisDelta TickSpacing { get; }
    }
}
