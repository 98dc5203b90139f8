using System.Windows;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots.Rendering
{
    /// <summary>
    /// Defines the approach how to compute YAxisRanges with respect to the XAxis viewport size 
    /// </summary>
    public interface IViewportManager : ISuspendable
    {
        /// <summary>
        /// Modfifies <see cref="IAxis.VisibleRange"/> for <see cref="axis"/>
        /// depending on <see cref="IAxis.DataRange"/> and <see cref="IAxis.RangeMode"/>.
        /// </summary>
        /// <param name="axis">Axis which to calculate <see cref="IAxis.VisibleRange"/> for</param>
        void OnVisibleRangeChanged(IAxis axis);

        /// <summary>
        /// Calculates confined data ranges for each of the channel series in the <see cref="ChannelSeriesSet"/>
        /// that are mapped into range of the associated XAxis.
        /// </summary>
        /// <returns>New yAxis</returns>
        IRange CalculateNewYAxisRange(IAxis yAxis, RenderPassContext renderPassContext);

        /// <summary>
        /// Calculate new X range.
        /// </summary>
        /// <param name="xAxis"></param>
        /// <returns></returns>
        IRange CalculateNewXAxisRange(IAxis xAxis);

        /// <summary>
        /// This will update the <see cref="IAxis.VisibleRange"/> of the <see cref="IAxis"/> depending on its current <see cref="IAxis.RangeMode"/> by calling <see cref="OnVisibleRangeChanged"/>.
        /// </summary>
        /// <param name="channelPlot">The <see cref="IChannelPlot"/> of interest.</param>
        void OnParentSurfaceRendered(IChannelPlot channelPlot);
    }
}
