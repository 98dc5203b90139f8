using Branelor.DataStream;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.DataDisplayAnalyzer
{
    /// <summary>
    /// View model of the data display of an offline instrument: the last data packet in the overview, the
    /// focused channel in the zoom display.
    /// </summary>
    public class OfflineDataDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public OfflineDataDisplayViewModel(OfflineDataDisplaySettings settings)
        {
            Settings = settings;
            OfflineDataOverviewDisplayViewModel = new OverviewDisplayViewModel();
            OfflineDataZoomDisplayViewModel = new ZoomDisplayViewModel();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public OfflineDataDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel OfflineDataOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public ZoomDisplayViewModel OfflineDataZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the data packet shown.
        /// </summary>
        public RawDataPacket<int> ElectrodeData { get; private set; }

        /// <summary>
        /// Shows a data packet; the data of the focused channel also goes to the zoom display.
        /// </summary>
        /// <param name="dataPacket">the data packet</param>
        public void AddElectrodeData(RawDataPacket<int> dataPacket)
        {
            ElectrodeData = dataPacket;
            if (FocusedDisplay != null && dataPacket.Data.TryGetValue(FocusedDisplay.HardwareID, out var chunk))
            {
                AppendSamples(OfflineDataZoomDisplayViewModel.DataSeries, chunk.TimeStamp, chunk.Data, ElectrodeSampleRate);
            }

            OnChanged(nameof(ElectrodeData));
        }

        /// <inheritdoc />
        protected override void OnFocusedChannelChanged()
        {
            OfflineDataZoomDisplayViewModel.DisplayIdent = FocusedDisplay;
            OfflineDataZoomDisplayViewModel.ClearData();
        }
    }
}
