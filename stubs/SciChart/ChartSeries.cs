// Stand-in for SciChart's annotation view model base (SciChart.Charting.Model.ChartSeries), written from this
// project's callers; it is not the vendor's code.

using System;
using System.ComponentModel;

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
}
