// Stand-in for SciChart's annotation and renderable series view models (SciChart.Charting.Model.ChartSeries),
// written from this project's callers; it is not the vendor's code.

using System;
using System.ComponentModel;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// Base of the view models that stand behind an annotation; ViewType names the annotation's view.
    /// </summary>
    public abstract class BaseAnnotationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the type of the annotation that shows this view model.
        /// </summary>
        public abstract Type ViewType { get; }

        /// <summary>
        /// Raises PropertyChanged for the property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The view model behind a renderable series: the data series it shows.
    /// </summary>
    public interface IRenderableSeriesViewModel
    {
        /// <summary>
        /// Gets or sets the data series shown.
        /// </summary>
        IDataSeries DataSeries { get; set; }
    }

    /// <summary>
    /// The view model behind a line series.
    /// </summary>
    public class LineRenderableSeriesViewModel : IRenderableSeriesViewModel
    {
        /// <summary>
        /// Gets or sets the data series shown.
        /// </summary>
        public IDataSeries DataSeries { get; set; }
    }
}
