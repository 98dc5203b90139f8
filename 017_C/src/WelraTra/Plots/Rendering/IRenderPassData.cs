/*
 * Bundles what one series needs to draw in a pass: the tick range, resampled points, channel
 * layout and both coordinate converters.
 */
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Series;

namespace WelraTra.Plots.Rendering
{
    public interface IRenderPassData
    {
        Int64Range TickRange { get; }
        IChannelPointSeries ChannelPointSeries { get; }
        IChannelLayout ChannelLayout { get; }
        ICoordinateConverter<double> YCoordinateConverter { get; }
        ICoordinateConverter<double> XCoordinateConverter { get; }
    }
}
