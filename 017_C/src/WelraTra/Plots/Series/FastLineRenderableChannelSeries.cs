/*
 * Draws each channel's resampled points as a line, once in every grid slot the channel occupies,
 * shifted by that slot's pixel offset from the render pass's channel layout. Each point adds a
 * vertical stroke from its Ymin pixel to its Ymax pixel. From the second point on, a line also
 * joins the end of the previous point's stroke to the current point's Ymin, so consecutive min/max
 * bands stay connected.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WelraTra.Plots.Rendering;

namespace WelraTra.Plots.Series
{
    public sealed class FastLineRenderableChannelSeries : BaseRenderableChannelSeries
    {
        /// <summary>
        /// Allows the automatic drawing mode setting based on data character to be overloaded by the user.
        /// </summary>
        public static readonly DependencyProperty GapHandlingProperty = DependencyProperty.Register("GapHandling",
            typeof(CurveDrawMode), typeof(FastLineRenderableChannelSeries), new PropertyMetadata(CurveDrawMode.Gaps, OnInvalidateParentSurface));
        
        public FastLineRenderableChannelSeries()
        {
            // Lets WPF pick the default style keyed to this type.
            this.DefaultStyleKey = typeof(FastLineRenderableChannelSeries);
        }

        /// <summary>
        /// Allows the automatic drawing mode setting based on data character to be overloaded by the user.
        /// </summary>
        public CurveDrawMode GapHandling
        {
            get { return (CurveDrawMode)GetValue(GapHandlingProperty); }
            set { SetValue(GapHandlingProperty, value); }
        }

        /// <summary>
        /// Nothing needs rebuilding when the colour changes, because InternalDraw reads SeriesColor
        /// and creates its pen on each draw.
        /// </summary>
        protected override void OnSeriesColorChanged()
        {
        }

        internal override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            var pointSeries = this.CurrentRenderData.ChannelPointSeries;
            // The pen is disposed when drawing ends, including on the early return below.
            using (var pen = renderContext.CreatePen(this.SeriesColor, this.AntiAliasing, this.StrokeThickness, Opacity))
            {
                // A fully transparent colour draws nothing.
                if (this.SeriesColor.A == 0)
                {
                    return;
                }

                if (pointSeries != null)
                {
                    foreach (var channel in pointSeries.Channels)
                    {
                        foreach (var channelViewportOffset in renderPassData.ChannelLayout.GetOffsetOfChannelInViewport(channel))
                        {
                            // State is reset for each slot, so the copies of one channel are never
                            // joined to each other; int.MinValue marks that no point has been
                            // placed yet.
                            int previousX = int.MinValue;
                            int lastDrawnY = int.MinValue;
                            int currentX = int.MinValue;
                            int currentY = int.MinValue;
                            for (int i = 0; i < pointSeries.GetCount(channel); ++i)
                            {
                                var point = pointSeries[channel, i];
                                if (previousX == int.MinValue)
                                {
                                    // First point: pixel coordinates are truncated to int, and
                                    // only its vertical Ymin-to-Ymax stroke is drawn, skipped when
                                    // both ends map to the same pixel.
                                    previousX = (int)renderPassData.XCoordinateConverter.GetCoordinate(point.Tick);
                                    lastDrawnY = (int) renderPassData.YCoordinateConverter.GetCoordinate(point.Ymin);
                                    currentY = (int) renderPassData.YCoordinateConverter.GetCoordinate(point.Ymax);
                                    if (lastDrawnY != currentY)
                                    {
                                        renderContext.DrawLine(pen, previousX + (int)channelViewportOffset.Item1, lastDrawnY + (int)channelViewportOffset.Item2,
                                            previousX + (int) channelViewportOffset.Item1, currentY + (int) channelViewportOffset.Item2);
                                        lastDrawnY = currentY;
                                    }
                                    continue;
                                }
                                // E.g. the previous stroke ended at (10, 40) and this point maps
                                // to x 11, Ymin 50, Ymax 45: the line (10, 40)-(11, 50) is drawn,
                                // then (11, 50)-(11, 45), leaving lastDrawnY at 45.
                                currentX = (int) renderPassData.XCoordinateConverter.GetCoordinate(point.Tick);
                                currentY = (int) renderPassData.YCoordinateConverter.GetCoordinate(point.Ymin);
                                renderContext.DrawLine(pen, previousX+(int)channelViewportOffset.Item1, lastDrawnY+(int)channelViewportOffset.Item2,
                                    currentX + (int)channelViewportOffset.Item1, currentY+(int) channelViewportOffset.Item2);
                                previousX = currentX;
                                lastDrawnY = currentY;
                                currentY = (int)renderPassData.YCoordinateConverter.GetCoordinate(point.Ymax);
                                if (lastDrawnY != currentY)
                                {
                                    renderContext.DrawLine(pen, previousX + (int) channelViewportOffset.Item1, lastDrawnY + (int) channelViewportOffset.Item2,
                                        previousX + (int) channelViewportOffset.Item1, currentY + (int) channelViewportOffset.Item2);
                                    lastDrawnY = currentY;
                                }                                                               
                            }
                        }
                    }
                }
                else
                {
                    // A missing point series draws nothing and only writes a trace message.
                    Trace.WriteLineIf(true, "FastLineRenderableChannelSeries: ChannelPointSeries is null");
                }
            }
        }
    }
}
