using BranelorDisplayControls.Common;
using SciChart.Charting.Model.DataSeries;

namespace BranelorDisplayControls.FilterAnalyzerDisplay
{
    /// <summary>
    /// View model of the zoom display of the offline filter: the raw and the filtered data of one channel.
    /// </summary>
    public class FilterOfflineZoomDisplayViewModel : ZoomDisplayViewModel
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        public FilterOfflineZoomDisplayViewModel()
        {
            FilteredDataSeries = new XyDataSeries<double, double>();
        }

        /// <summary>
        /// Gets the filtered data shown: time in s, voltage.
        /// </summary>
        public XyDataSeries<double, double> FilteredDataSeries { get; private set; }

        /// <summary>
        /// Removes the raw and the filtered data shown.
        /// </summary>
        public void ClearAllData()
        {
            ClearData();
            FilteredDataSeries.Clear();
        }
    }
}
