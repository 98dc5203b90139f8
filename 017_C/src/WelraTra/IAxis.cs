/*
 * Declares what an axis of a channel plot provides: visible and data ranges, tick and label
 * settings, layout alignment, and coordinate converters used while rendering. It also inherits
 * invalidation and update suspension, and links to a plot, a channel series set and a label
 * formatter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelraTra.Plots;
using WelraTra.Plots.Annotations;
using WelraTra.Plots.Axes;
using WelraTra.Plots.Events;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;
using WelraTra.Plots.Utilities;

namespace WelraTra
{
    /// <summary>
    /// Through IInvalidatable and ISuspendable every axis also offers Invalidate, SuspendUpdates,
    /// ResumeUpdates and DecrementSuspend.
    /// </summary>
    public interface IAxis : IInvalidatable, ISuspendable
    {
        event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;
        string ID { get; set; }
        /// <summary>
        /// VisibleRange can be set from outside, while DataRange is read-only.
        /// </summary>
        IRange VisibleRange { get; set; }
        IRange DataRange { get; }
        double Width { get; }
        double Height { get; }
        IChannelSeriesSet ChannelSet { get; }
        bool IsXAxis { get; }

        bool IsDefiningAxis { get; set; }
        string AxisTitle { get; set; }
        IChannelPlot AssociatedPlot { get; set; }
        IAxis Clone();
        Orientation Orientation { get; set; }
        /// <summary>
        /// Tick spacing is typed IComparable, so it can hold a double or another comparable value.
        /// </summary>
        IComparable MinorDelta { get; set; }
        IComparable MajorDelta { get; set; }
        Brush TickTextBrush { get; set; }
        string TextFormatting { get; set; }
        ILabelFormatter LabelFormatter { get; set; }
        bool DrawMinorTicks { get; set; }
        bool DrawMajorTicks { get; set; }
        Style MajorTickLineStyle { get; set; }
        Style MinorTickLineStyle { get; set; }
        AxisAlignment AxisAlignment { get; set; }
        AxisRangeMode RangeMode { get; set; }
        bool HasValidVisibleRange { get; }
        IRange<double> ExtendBy { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        Visibility Visibility { get; set; }
        /// <summary>
        /// Both return converters that map double data values to pixel coordinates and back through
        /// ICoordinateConverter.
        /// </summary>
        ICoordinateConverter<double> GetCurrentCoordinateConverter();
        ICoordinateConverter<double> GetCurrentChannelCoordinateConverter();
        IRange CalculateYRange(RenderPassContext renderPassContext);
        IRange GetMaximumRange();

        /// <summary>
        /// Signals the axis to start a rendering pass:
        ///     -   Clear internal state
        ///     -   Initiate calculation of tick values, etc.
        /// </summary>
        void OnBeginRenderPass();

        bool IsValidRange(IRange range);
        Size OnArrangeAxis();
    }
}
