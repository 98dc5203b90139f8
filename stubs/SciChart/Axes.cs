// Stand-in for SciChart's axes (SciChart.Charting.Visuals.Axes), written from this project's callers; it is
// not the vendor's code. An axis holds its label provider, visible range, title and alignment; nothing draws.

using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// Where an axis is placed beside the chart.
    /// </summary>
    public enum AxisAlignment
    {
        /// <summary>
        /// The surface chooses (X below, Y beside).
        /// </summary>
        Default,

        /// <summary>
        /// On the left.
        /// </summary>
        Left
    }

    /// <summary>
    /// Base of the axes of a <see cref="SciChartSurface"/>.
    /// </summary>
    public abstract class AxisBase : Control
    {
        /// <summary>
        /// Identifies the <see cref="LabelProvider"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelProviderProperty =
            DependencyProperty.Register(nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase));

        /// <summary>
        /// Identifies the <see cref="VisibleRange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase));

        /// <summary>
        /// Identifies the <see cref="AxisTitle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisTitleProperty =
            DependencyProperty.Register(nameof(AxisTitle), typeof(string), typeof(AxisBase));

        /// <summary>
        /// Identifies the <see cref="AxisAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisAlignmentProperty =
            DependencyProperty.Register(nameof(AxisAlignment), typeof(AxisAlignment), typeof(AxisBase), new PropertyMetadata(AxisAlignment.Default));

        /// <summary>
        /// Gets or sets the provider that formats the tick labels.
        /// </summary>
        public ILabelProvider LabelProvider
        {
            get { return (ILabelProvider)this.GetValue(LabelProviderProperty); }
            set { this.SetValue(LabelProviderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visible range of data values.
        /// </summary>
        public IRange VisibleRange
        {
            get { return (IRange)this.GetValue(VisibleRangeProperty); }
            set { this.SetValue(VisibleRangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the axis.
        /// </summary>
        public string AxisTitle
        {
            get { return (string)this.GetValue(AxisTitleProperty); }
            set { this.SetValue(AxisTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets where the axis is placed.
        /// </summary>
        public AxisAlignment AxisAlignment
        {
            get { return (AxisAlignment)this.GetValue(AxisAlignmentProperty); }
            set { this.SetValue(AxisAlignmentProperty, value); }
        }
    }

    /// <summary>
    /// An axis of numeric values.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }
}
