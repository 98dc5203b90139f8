using Branelor.DataStream;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.FilterAnalyzerDisplay
{
    /// <summary>
    /// View model of the display of the offline filter: the last raw and filtered data packets in the overview,
    /// the focused channel in the zoom display.
    /// </summary>
    public class FilterOfflineDisplayViewModel : DataDisplayViewModel
    {
        private decimal filteredElectrodeSampleRate;

        /// <summary>
        /// Creates the view model.
        /// </summary>
        public FilterOfflineDisplayViewModel()
        {
            FilterOfflineOverviewDisplayViewModel = new OverviewDisplayViewModel();
            FilterOfflineZoomDisplayViewModel = new FilterOfflineZoomDisplayViewModel();
        }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel FilterOfflineOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public FilterOfflineZoomDisplayViewModel FilterOfflineZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the sample rate of the filtered data in Hz.
        /// </summary>
        public decimal FilteredElectrodeSampleRate
        {
            get { return filteredElectrodeSampleRate; }
            set
            {
                filteredElectrodeSampleRate = value;
                OnChanged(nameof(FilteredElectrodeSampleRate));
            }
        }

        /// <summary>
        /// Gets the raw data packet shown.
        /// </summary>
        public RawDataPacket<int> ElectrodeData { get; private set; }

        /// <summary>
        /// Gets the filtered data packet shown.
        /// </summary>
        public RawDataPacket<int> FilteredData { get; private set; }

        /// <summary>
        /// Shows a raw data packet and its filtered data.
        /// </summary>
        /// <param name="dataPacket">the raw data</param>
        /// <param name="filteredDataPacket">the filtered data</param>
        public void AddElectrodeData(RawDataPacket<int> dataPacket, RawDataPacket<int> filteredDataPacket)
        {
            ElectrodeData = dataPacket;
            if (FocusedDisplay != null && dataPacket.Data.TryGetValue(FocusedDisplay.HardwareID, out var chunk))
            {
                AppendSamples(FilterOfflineZoomDisplayViewModel.DataSeries, chunk.TimeStamp, chunk.Data, ElectrodeSampleRate);
            }

            OnChanged(nameof(ElectrodeData));
            AddFilterData(filteredDataPacket);
        }

        /// <summary>
        /// Shows filtered data, e.g. after the filter parameters changed.
        /// </summary>
        /// <param name="filteredDataPacket">the filtered data</param>
        public void AddFilterData(RawDataPacket<int> filteredDataPacket)
        {
            FilteredData = filteredDataPacket;
            if (FocusedDisplay != null && filteredDataPacket != null && filteredDataPacket.Data.TryGetValue(FocusedDisplay.HardwareID, out var chunk))
            {
                AppendSamples(FilterOfflineZoomDisplayViewModel.FilteredDataSeries, chunk.TimeStamp, chunk.Data, FilteredElectrodeSampleRate);
            }

            OnChanged(nameof(FilteredData));
        }

        /// <summary>
        /// Removes the filtered data shown.
        /// </summary>
        public void ClearFilterData()
        {
            FilteredData = null;
            FilterOfflineZoomDisplayViewModel.FilteredDataSeries.Clear();
            OnChanged(nameof(FilteredData));
        }

        /// <summary>
        /// Removes the raw and the filtered data shown.
        /// </summary>
        public void ClearAllData()
        {
            ElectrodeData = null;
            FilterOfflineZoomDisplayViewModel.ClearData();
            OnChanged(nameof(ElectrodeData));
            ClearFilterData();
        }

        /// <inheritdoc />
        protected override void OnFocusedChannelChanged()
        {
            FilterOfflineZoomDisplayViewModel.DisplayIdent = FocusedDisplay;
            FilterOfflineZoomDisplayViewModel.ClearAllData();
        }
    }
}
