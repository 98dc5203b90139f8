// Stand-in for SciChart's chart surface (SciChart.Charting.Visuals), written from this project's callers; it
// is not the vendor's code. The surface holds its axes, renderable series and annotations as logical children
// (so that bindings in them see the surface's data context); nothing draws.

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// A chart: an X axis, a Y axis, the series and the annotations.
    /// </summary>
    public class SciChartSurface : Control
    {
        private readonly List<object> chartChildren = new List<object>();
        private AxisBase xAxis;
        private AxisBase yAxis;

        /// <summary>
        /// Initializes a new instance of the <see cref="SciChartSurface"/> class.
        /// </summary>
        public SciChartSurface()
        {
            this.RenderableSeries = new ObservableCollection<BaseRenderableSeries>();
            this.RenderableSeries.CollectionChanged += this.OnChildrenChanged;
            this.Annotations = new AnnotationCollection();
            this.Annotations.CollectionChanged += this.OnChildrenChanged;
        }

        /// <summary>
        /// Gets or sets the X axis.
        /// </summary>
        public AxisBase XAxis
        {
            get
            {
                return this.xAxis;
            }

            set
            {
                this.xAxis = value;
                this.RefreshLogicalChildren();
            }
        }

        /// <summary>
        /// Gets or sets the Y axis.
        /// </summary>
        public AxisBase YAxis
        {
            get
            {
                return this.yAxis;
            }

            set
            {
                this.yAxis = value;
                this.RefreshLogicalChildren();
            }
        }

        /// <summary>
        /// Gets the series shown on the chart.
        /// </summary>
        public ObservableCollection<BaseRenderableSeries> RenderableSeries { get; }

        /// <summary>
        /// Gets the annotations shown on the chart.
        /// </summary>
        public AnnotationCollection Annotations { get; }

        /// <summary>
        /// Asks for the chart to be drawn again.
        /// </summary>
        public void InvalidateElement()
        {
            this.InvalidateVisual();
        }

        /// <inheritdoc />
        protected override IEnumerator LogicalChildren
        {
            get { return new List<object>(this.chartChildren).GetEnumerator(); }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RefreshLogicalChildren();
        }

        private void RefreshLogicalChildren()
        {
            foreach (object child in this.chartChildren)
            {
                this.RemoveLogicalChild(child);
            }

            this.chartChildren.Clear();
            this.AddChartChild(this.xAxis);
            this.AddChartChild(this.yAxis);
            foreach (BaseRenderableSeries series in this.RenderableSeries)
            {
                this.AddChartChild(series);
            }

            foreach (AnnotationBase annotation in this.Annotations)
            {
                this.AddChartChild(annotation);
            }
        }

        private void AddChartChild(object child)
        {
            if (child != null)
            {
                this.chartChildren.Add(child);
                this.AddLogicalChild(child);
            }
        }
    }
}
