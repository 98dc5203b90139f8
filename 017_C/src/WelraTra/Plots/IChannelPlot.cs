using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WelraTra.Plots.Annotations;
using WelraTra.Plots.Axes;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots
{
    /// <summary>
    /// A plot can be suspended to batch changes and invalidated element-wise.
    /// </summary>
    public interface IChannelPlot : ISuspendable, IInvalidatableElement
    {        
        event EventHandler<EventArgs> Rendered;
        
        IChannelSeriesSet ChannelSeriesSet { get; set; }

        IRenderPlot RenderPlot { get; }
        AnnotationCollection Annotations { get; }
        IAxis XAxis { get; set; }
        IAxis YAxis { get; set; }
        /// <summary>
        /// YAxis is a single axis while YAxes holds every Y axis; RenderPassContext keys Y
        /// converters by YAxisID, so each axis needs a distinct ID.
        /// </summary>
        AxisCollection YAxes { get; }
        IGridPanel GridPanel { get; }
        ObservableCollection<IRenderableChannelSeries> RenderableChannelSeries { get; }
        ObservableCollection<IRenderableChannelSeries> SelectedRenderableChannelSeries { get; }
        MainGridForPlots RootGrid { get; }
        Canvas AnnotationOverlayPanel { get; }

        void ClearSeries();
        Size OnArrangeChannelPlot();

        /// <summary>
        /// Obtains the Range representing the outer bounds of any channel series items in the specified <paramref name="yAxis"/>, taking into account the X-Axis ViewportRange.
        /// </summary>
        /// <param name="yAxis">Axsis to get Dataranges for</param>
        /// <param name="xRange">XAxis.ViewportRange</param>
        /// <returns>Y-Data range of <see cref="ChannelSeriesSet"/></returns>
        IRange GetWindowedYRange(IAxis yAxis, IRange xRange);
    }
}
