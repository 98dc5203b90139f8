using System.Collections.Generic;
using Branelor.DataStream;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using SciChart.Data.Model;

namespace BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// View model of the display of the offline spike detector: the raw data with the detected spikes and the
    /// thresholds of each channel, the focused channel in the zoom display.
    /// </summary>
    public class SpikeTsDisplayViewModel : DataDisplayViewModel, ISpikeDetectorDisplayViewModel
    {
        private bool risingThreshold;
        private bool fallingThreshold;
        private Dictionary<int, decimal> risingThresholdValues = new Dictionary<int, decimal>();
        private Dictionary<int, decimal> fallingThresholdValues = new Dictionary<int, decimal>();

        /// <summary>
        /// Creates the view model; the voltage range is ±100 µV.
        /// </summary>
        public SpikeTsDisplayViewModel()
        {
            SpikeTsOverviewDisplayViewModel = new SpikeTsOverviewDisplayViewModel();
            SpikeTsZoomDisplayViewModel = new SpikeTsZoomDisplayViewModel();
            VoltageRange = new DoubleRange(-100, 100);
            SpikeData = new Dictionary<int, List<long>>();
        }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public SpikeTsOverviewDisplayViewModel SpikeTsOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public SpikeTsZoomDisplayViewModel SpikeTsZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the voltage range of the displays.
        /// </summary>
        public DoubleRange VoltageRange { get; private set; }

        /// <summary>
        /// Gets the settings of the displays.
        /// </summary>
        public SpikeDetectorDisplaySettings SpikeDetectorDisplaySettings { get; private set; }

        /// <summary>
        /// Gets the hardware ID of the channel in the zoom display; null if none.
        /// </summary>
        public int? FocusedChannel
        {
            get { return FocusedDisplay?.HardwareID; }
        }

        /// <summary>
        /// Gets the raw data packet shown.
        /// </summary>
        public RawDataPacket<int> ElectrodeData { get; private set; }

        /// <summary>
        /// Gets the time stamps of the spikes shown, in µs, by channel.
        /// </summary>
        public Dictionary<int, List<long>> SpikeData { get; private set; }

        /// <summary>
        /// Takes the settings of the displays.
        /// </summary>
        /// <param name="settings">the settings</param>
        public void SetSpikeDetectorDisplaySettings(SpikeDetectorDisplaySettings settings)
        {
            SpikeDetectorDisplaySettings = settings;
        }

        /// <summary>
        /// Shows a raw data packet and the spikes detected in it.
        /// </summary>
        /// <param name="dataPacket">the raw data</param>
        /// <param name="spikes">the time stamps of the spikes in µs by channel</param>
        public void AddElectrodeData(RawDataPacket<int> dataPacket, Dictionary<int, List<long>> spikes)
        {
            ElectrodeData = dataPacket;
            if (FocusedDisplay != null && dataPacket.Data.TryGetValue(FocusedDisplay.HardwareID, out var chunk))
            {
                AppendSamples(SpikeTsZoomDisplayViewModel.DataSeries, chunk.TimeStamp, chunk.Data, ElectrodeSampleRate);
            }

            OnChanged(nameof(ElectrodeData));
            AppendSpikeData(spikes);
        }

        /// <summary>
        /// Adds the time stamps of detected spikes.
        /// </summary>
        /// <param name="spikes">the time stamps in µs by channel</param>
        public void AppendSpikeData(Dictionary<int, List<long>> spikes)
        {
            foreach (var channel in spikes)
            {
                if (!SpikeData.TryGetValue(channel.Key, out var timeStamps))
                {
                    timeStamps = new List<long>();
                    SpikeData[channel.Key] = timeStamps;
                }

                timeStamps.AddRange(channel.Value);
            }

            OnChanged(nameof(SpikeData));
        }

        /// <summary>
        /// Removes the spikes shown.
        /// </summary>
        public void ClearSpikeData()
        {
            SpikeData.Clear();
            OnChanged(nameof(SpikeData));
        }

        /// <summary>
        /// Removes the raw data and the spikes shown.
        /// </summary>
        public void ClearAllData()
        {
            ElectrodeData = null;
            SpikeTsZoomDisplayViewModel.ClearData();
            OnChanged(nameof(ElectrodeData));
            ClearSpikeData();
        }

        /// <summary>
        /// Shows the thresholds spikes are detected on; a threshold not detected on is not shown.
        /// </summary>
        /// <param name="risingThreshold">whether spikes are detected on the rising thresholds</param>
        /// <param name="fallingThreshold">whether spikes are detected on the falling thresholds</param>
        /// <param name="risingThresholdValues">the rising thresholds by hardware ID</param>
        /// <param name="fallingThresholdValues">the falling thresholds by hardware ID</param>
        public void SetThresholds(bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValues, Dictionary<int, decimal> fallingThresholdValues)
        {
            this.risingThreshold = risingThreshold;
            this.fallingThreshold = fallingThreshold;
            this.risingThresholdValues = risingThresholdValues;
            this.fallingThresholdValues = fallingThresholdValues;
            foreach (var trace in SpikeTsOverviewDisplayViewModel.TraceViewModels)
            {
                trace.RisingSpikeThreshold = ThresholdOf(risingThreshold, risingThresholdValues, trace.DisplayIdent.HardwareID);
                trace.FallingSpikeThreshold = ThresholdOf(fallingThreshold, fallingThresholdValues, trace.DisplayIdent.HardwareID);
            }

            ShowZoomThresholds();
        }

        /// <inheritdoc />
        public void ThresholdDetectionStatusChanged(bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValues, Dictionary<int, decimal> fallingThresholdValues)
        {
            SetThresholds(risingThreshold, fallingThreshold, risingThresholdValues, fallingThresholdValues);
        }

        /// <inheritdoc />
        public void NewEstimationOfSpikeThresholds()
        {
            SetThresholds(risingThreshold, fallingThreshold, risingThresholdValues, fallingThresholdValues);
        }

        /// <inheritdoc />
        protected override void OnFocusedChannelChanged()
        {
            SpikeTsZoomDisplayViewModel.DisplayIdent = FocusedDisplay;
            SpikeTsZoomDisplayViewModel.ClearData();
            ShowZoomThresholds();
            OnChanged(nameof(FocusedChannel));
        }

        private void ShowZoomThresholds()
        {
            var channel = FocusedChannel;
            SpikeTsZoomDisplayViewModel.ShowThresholds(
                channel.HasValue ? ThresholdOf(risingThreshold, risingThresholdValues, channel.Value) : double.NaN,
                channel.HasValue ? ThresholdOf(fallingThreshold, fallingThresholdValues, channel.Value) : double.NaN);
        }

        private static double ThresholdOf(bool detected, Dictionary<int, decimal> values, int hardwareID)
        {
            return detected && values != null && values.TryGetValue(hardwareID, out var value) ? (double)value : double.NaN;
        }
    }
}
