using WelraTra.Plots.Numerics;
using WelraTra.Plots.Series;

namespace WelraTra.Plots.Rendering
{
    /// <summary>
    /// What one renderable channel series draws in a render pass: the resampled points of the tick range,
    /// the channel layout and the X and Y coordinate converters.
    /// </summary>
    internal class RenderPassData : IRenderPassData
    {
        public RenderPassData(Int64Range tickRange, IChannelPointSeries channelPointSeries, IChannelLayout channelLayout,
            ICoordinateConverter<double> xCoordinateConverter, ICoordinateConverter<double> yCoordinateConverter)
        {
            this.TickRange = tickRange;
            this.ChannelPointSeries = channelPointSeries;
            this.ChannelLayout = channelLayout;
            this.XCoordinateConverter = xCoordinateConverter;
            this.YCoordinateConverter = yCoordinateConverter;
        }

        public Int64Range TickRange { get; private set; }

        public IChannelPointSeries ChannelPointSeries { get; private set; }

        public IChannelLayout ChannelLayout { get; private set; }

        public ICoordinateConverter<double> YCoordinateConverter { get; private set; }

        public ICoordinateConverter<double> XCoordinateConverter { get; private set; }
    }
}
