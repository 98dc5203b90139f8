// Stand-in for SciChart's renderable series (SciChart.Charting.Visuals.RenderableSeries), written from this
// project's callers; it is not the vendor's code. A renderable series holds its data series and visibility;
// nothing draws.

using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// Base of the series shown on a <see cref="SciChartSurface"/>.
    /// </summary>
    public abstract class BaseRenderableSeries : Control
    {
        /// <summary>
        /// Identifies the <see cref="DataSeries"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register(nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));

        /// <summary>
        /// Identifies the <see cref="IsVisible"/> dependency property.
        /// </summary>
        public static new readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the data shown by the series.
        /// </summary>
        public IDataSeries DataSeries
        {
            get { return (IDataSeries)this.GetValue(DataSeriesProperty); }
            set { this.SetValue(DataSeriesProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the series is shown.
        /// </summary>
        public new bool IsVisible
        {
            get { return (bool)this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }
    }

    /// <summary>
    /// A line through the points.
    /// </summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A band between the Y and Y1 values.
    /// </summary>
    public class FastBandRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// An area filled below the line through the points.
    /// </summary>
    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A marker at each point.
    /// </summary>
    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
        /// <summary>
        /// Gets or sets the marker drawn at each point.
        /// </summary>
        public BasePointMarker PointMarker { get; set; }
    }
}
