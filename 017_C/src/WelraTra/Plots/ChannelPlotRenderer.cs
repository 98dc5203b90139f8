/*
 * Runs one render pass of the channel plot in a fixed order. The layout is re-arranged only when
 * the plot is dirty, and the X range follows the data. Each renderable series is resampled for its
 * tick range, and auto-ranging Y axes then fit the resampled points. Every series with a Y
 * converter is drawn before the axes are invalidated and Rendered is raised. The arrays of the
 * RenderPassContext run parallel to the renderable series, so slot i of each array belongs to
 * series i.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WelraTra.Plots.Axes;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;

namespace WelraTra.Plots
{
    /// <summary>
    /// The render pass of a <see cref="ChannelPlot"/>: fits the channel layout to the render plot, moves the axes'
    /// visible ranges along the data (AutoRange, MovingRange), resamples each channel series for the visible
    /// ticks, draws the renderable series into the render plot and the ticks of the axes.
    /// </summary>
    internal class ChannelPlotRenderer : IChannelPlotRenderer
    {
        private readonly ChannelPlot channelPlot;

        public ChannelPlotRenderer(ChannelPlot channelPlot)
        {
            this.channelPlot = channelPlot;
        }

        public void RenderLoop()
        {
            var renderPlot = this.channelPlot.RenderPlot;
            var channelSeriesSet = this.channelPlot.ChannelSeriesSet;
            var xAxis = this.channelPlot.XAxis;
            // Nothing is drawn until a plot, a series set and an X axis exist and the render plot
            // has a size it can draw in.
            if (renderPlot == null || channelSeriesSet == null || xAxis == null || !renderPlot.IsSizeValidForDrawing)
            {
                return;
            }

            var channelLayout = channelSeriesSet.ChannelLayout;
            if (this.channelPlot.IsDirty)
            {
                // The flag is cleared before arranging, so a change that marks the plot dirty
                // again during arranging is handled in the next pass.
                this.channelPlot.IsDirty = false;
                var viewport = this.channelPlot.OnArrangeChannelPlot();
                channelLayout.MapToViewport(viewport);
                if (this.channelPlot.GridPanel != null)
                {
                    this.channelPlot.GridPanel.ChannelLayout = channelLayout;
                }
            }

            UpdateXRange(xAxis, channelSeriesSet);
            // Without a valid X range no tick range or converter can be built, so the whole pass
            // is skipped.
            if (!xAxis.HasValidVisibleRange)
            {
                return;
            }
            xAxis.OnBeginRenderPass();

            var renderableSeries = this.channelPlot.RenderableChannelSeries.Where(renderPlot.ContainsSeries).ToArray();
            var context = new RenderPassContext
            {
                ViewportSize = channelLayout.ChannelViewport,
                RenderableChannelSeries = renderableSeries,
                ChannelSeries = new IChannelSeries[renderableSeries.Length],
                ChannelPointSeries = new IChannelPointSeries[renderableSeries.Length],
                TickRanges = new Int64Range[renderableSeries.Length],
                ChannelLayout = channelLayout,
                XCoordinateConverter = xAxis.GetCurrentChannelCoordinateConverter(),
                YCoordinateCalculators = new Dictionary<string, ICoordinateConverter<double>>()
            };

            for (int i = 0; i < renderableSeries.Length; ++i)
            {
                var series = renderableSeries[i];
                // A series that has only an index is bound to the set's series at that index; an
                // index out of range leaves it unbound, and it is skipped.
                if (series.ChannelSeries == null && series.ChannelSeriesIndex >= 0 && series.ChannelSeriesIndex < channelSeriesSet.Count)
                {
                    series.ChannelSeries = channelSeriesSet.Get(series.ChannelSeriesIndex);
                }
                var channelSeries = series.ChannelSeries;
                if (channelSeries == null)
                {
                    continue;
                }
                context.ChannelSeries[i] = channelSeries;
                context.TickRanges[i] = channelSeries.GetTickRange(xAxis.VisibleRange);
                context.ChannelPointSeries[i] = channelSeries.ToChannelPointSeries(series.ResamplingMode, context.TickRanges[i], (int)channelLayout.ChannelViewport.Width, false);
            }

            foreach (var yAxis in this.channelPlot.YAxes)
            {
                if (yAxis.RangeMode == AxisRangeMode.AutoRange)
                {
                    var yRange = yAxis.CalculateYRange(context);
                    // A zero range is rejected because the linear converter divides the axis width
                    // by the range's length; the axis then keeps its previous range.
                    if (yRange != null && yAxis.IsValidRange(yRange) && !yRange.IsZero)
                    {
                        yAxis.VisibleRange = yRange;
                    }
                }
                if (yAxis.HasValidVisibleRange)
                {
                    yAxis.OnBeginRenderPass();
                    // Converters are keyed by axis ID. Series whose Y axis has no valid range find
                    // no converter and are not drawn.
                    context.YCoordinateCalculators[yAxis.ID] = yAxis.GetCurrentChannelCoordinateConverter();
                }
            }

            using (var renderContext = renderPlot.GetRenderContext())
            {
                // The context is cleared so that only this pass's series are visible, and the
                // using block disposes it after all series are drawn.
                renderContext.Clear();
                for (int i = 0; i < renderableSeries.Length; ++i)
                {
                    ICoordinateConverter<double> yCoordinateConverter;
                    if (context.ChannelPointSeries[i] == null ||
                        !context.YCoordinateCalculators.TryGetValue(renderableSeries[i].YAxisId, out yCoordinateConverter))
                    {
                        continue;
                    }
                    // The data is stored on the series before OnDraw and stays there after the
                    // pass.
                    renderableSeries[i].CurrentRenderData = new RenderPassData(context.TickRanges[i], context.ChannelPointSeries[i],
                        channelLayout, context.XCoordinateConverter, yCoordinateConverter);
                    renderableSeries[i].OnDraw(renderContext, renderableSeries[i].CurrentRenderData);
                }
            }

            // The axes are invalidated after drawing, so their ticks come from the ranges and
            // converters of this pass.
            xAxis.Invalidate();
            foreach (var yAxis in this.channelPlot.YAxes)
            {
                yAxis.Invalidate();
            }
            this.channelPlot.RaiseRendered();
        }

        /// <summary>
        /// AutoRange: the X axis shows all data of the set; MovingRange: it keeps its length and ends at the newest data.
        /// </summary>
        private static void UpdateXRange(IAxis xAxis, IChannelSeriesSet channelSeriesSet)
        {
            var axis = xAxis as AxisBase;
            // Only AxisBase axes can compute the data range. A static range, or a set without
            // defined X data, leaves the axis as it is.
            if (axis == null || xAxis.RangeMode == AxisRangeMode.StaticRange || !channelSeriesSet.XRange.IsDefined)
            {
                return;
            }
            var dataRange = axis.CalculateXRange();
            if (xAxis.RangeMode == AxisRangeMode.AutoRange || !xAxis.HasValidVisibleRange)
            {
                xAxis.VisibleRange = dataRange;
                return;
            }
            // MovingRange keeps the current length and ends at the newest data; e.g. visible
            // 10..20 with data up to 35 becomes 25..35.
            var length = xAxis.VisibleRange.AsDoubleRange().Difference;
            var upper = dataRange.AsDoubleRange().UpperBound;
            xAxis.VisibleRange = new DoubleRange(upper - length, upper);
        }
    }
}
