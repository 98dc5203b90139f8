using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelraTra.Plots.Axes;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Base of the series drawn by the <see cref="ChannelPlot"/>: which channel series of the set it shows,
    /// on which axes, in which colour; the derived series draws the resampled points of a render pass.
    /// </summary>
    public abstract class BaseRenderableChannelSeries : Control, IRenderableChannelSeries
    {
        public static readonly DependencyProperty SeriesColorProperty = DependencyProperty.Register("SeriesColor",
            typeof(Color), typeof(BaseRenderableChannelSeries), new PropertyMetadata(Colors.White, OnSeriesColorChanged));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
            typeof(int), typeof(BaseRenderableChannelSeries), new PropertyMetadata(1, OnInvalidateParentSurface));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(BaseRenderableChannelSeries), new PropertyMetadata(false, OnIsSelectedChanged));

        private bool isVisible = true;

        protected BaseRenderableChannelSeries()
        {
            this.ChannelSeriesIndex = -1;
            this.ResamplingMode = ResamplingType.MinMax;
            this.YAxisId = AxisBase.DefaultAxisID;
        }

        /// <summary>
        /// Occurs when <see cref="IsSelected"/> changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Whether the series is drawn.
        /// </summary>
        public new bool IsVisible
        {
            get { return this.isVisible; }
            set { this.isVisible = value; }
        }

        public bool AntiAliasing { get; set; }

        public ResamplingType ResamplingMode { get; set; }

        public IChannelSeries ChannelSeries { get; set; }

        /// <summary>
        /// Index of the shown channel series in the plot's channel series set; -1 while not placed.
        /// </summary>
        public int ChannelSeriesIndex { get; set; }

        public IAxis XAxis { get; set; }

        public Color SeriesColor
        {
            get { return (Color)GetValue(SeriesColorProperty); }
            set { SetValue(SeriesColorProperty, value); }
        }

        public Style SelectedSeriesStyle { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string YAxisId { get; set; }

        public int StrokeThickness
        {
            get { return (int)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public IRenderPassData CurrentRenderData { get; set; }

        /// <summary>
        /// Draws the series, if it is visible.
        /// </summary>
        public void OnDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            if (this.isVisible)
            {
                this.InternalDraw(renderContext, renderPassData);
            }
        }

        protected abstract void OnSeriesColorChanged();

        internal abstract void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData);

        /// <summary>
        /// Asks the plot of the series' X axis to draw anew.
        /// </summary>
        protected static void OnInvalidateParentSurface(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (BaseRenderableChannelSeries)d;
            if (series.XAxis != null && series.XAxis.AssociatedPlot != null)
            {
                series.XAxis.AssociatedPlot.InvalidateElement();
            }
        }

        private static void OnSeriesColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseRenderableChannelSeries)d).OnSeriesColorChanged();
            OnInvalidateParentSurface(d, e);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (BaseRenderableChannelSeries)d;
            series.SelectionChanged?.Invoke(series, EventArgs.Empty);
            OnInvalidateParentSurface(d, e);
        }
    }
}
