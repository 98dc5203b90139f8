using System;
using System.Windows;
using System.Windows.Media;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// An <see cref="IRenderableChannelSeries"/> represents just one channel and could be further splitted into separate <see cref="IChannelSeries{TX,TY}"/>
    /// </summary>
    public interface IRenderableChannelSeries : IDrawable
    {
        event EventHandler SelectionChanged;
        bool IsVisible { get; set; }
        bool AntiAliasing { get; set; }
        Numerics.ResamplingType ResamplingMode { get; set; }
        IChannelSeries ChannelSeries { get; set; }
        int ChannelSeriesIndex { get; set; }
        IAxis XAxis { get; set; }
        Color SeriesColor { get; set; }
        Style SelectedSeriesStyle { get; set; }
        bool IsSelected { get; set; }
        /// <summary>
        /// Names the Y axis whose converter draws this series, the same key RenderPassContext uses.
        /// </summary>
        string YAxisId { get; set; }
        int StrokeThickness { get; set; }

        /// <summary>
        /// Set on each pass; holds that pass's converters and point series.
        /// </summary>
        Rendering.IRenderPassData CurrentRenderData { get; set; }
    }
}
