using System.Collections.Generic;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using GalteLio.Parameter;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// View model of a spike analyzer display: the parameter values the analyzer found per channel over time,
    /// either per spike or per bin.
    /// </summary>
    public class SpikeAnalyzerOfflineDisplayViewModel : DisplayViewModelBase
    {
        private long maxTimestamp;

        /// <summary>
        /// Creates the view model without settings (to preview the control).
        /// </summary>
        /// <param name="perSpike">true for the values per spike, false for the values per bin</param>
        public SpikeAnalyzerOfflineDisplayViewModel(bool perSpike)
            : this(new List<EnAllSpikeAnalyzerParameter>(), new SpikeAnalyzerDisplaySettings(), perSpike)
        {
        }

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="availableParameters">the parameters the display can show</param>
        /// <param name="settings">the display settings</param>
        /// <param name="perSpike">true for the values per spike, false for the values per bin</param>
        public SpikeAnalyzerOfflineDisplayViewModel(List<EnAllSpikeAnalyzerParameter> availableParameters, SpikeAnalyzerDisplaySettings settings, bool perSpike)
        {
            AvailableParameters = availableParameters;
            Settings = settings;
            PerSpike = perSpike;
            AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter>();
            SpikeAnalyzerOfflineOverviewDisplayViewModel = new SpikeAnalyzerOfflineOverviewDisplayViewModel();
            TotalSpikeCounts = new Dictionary<int, int>();
        }

        /// <summary>
        /// Gets the parameters the display can show.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AvailableParameters { get; private set; }

        /// <summary>
        /// Gets or sets the parameters shown.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParameters { get; set; }

        /// <summary>
        /// Gets whether the display shows the values per spike (else per bin).
        /// </summary>
        public bool PerSpike { get; private set; }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public SpikeAnalyzerDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public SpikeAnalyzerOfflineOverviewDisplayViewModel SpikeAnalyzerOfflineOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the number of spikes of each channel over the whole analysis.
        /// </summary>
        public Dictionary<int, int> TotalSpikeCounts { get; private set; }

        /// <summary>
        /// Gets or sets the end of the time axis in µs.
        /// </summary>
        public long MaxTimestamp
        {
            get { return maxTimestamp; }
            set
            {
                maxTimestamp = value;
                OnChanged(nameof(MaxTimestamp));
            }
        }

        /// <summary>
        /// Takes the settings of the display.
        /// </summary>
        /// <param name="settings">the settings</param>
        public void SetDisplaySettings(SpikeAnalyzerDisplaySettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array, with empty series per channel.
        /// </summary>
        /// <param name="reinitialize">true to start anew with the layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="meaLayout">the MEA layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            if (!reinitialize || meaLayout == null)
            {
                return;
            }

            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            SpikeAnalyzerOfflineOverviewDisplayViewModel.RemoveTraceViewModels();
            foreach (var channel in SpikeAnalyzerOfflineOverviewDisplayViewModel.ChannelLayout.Channels)
            {
                SpikeAnalyzerOfflineOverviewDisplayViewModel.GetOrAddTraceViewModel(channel);
            }
        }

        /// <summary>
        /// Adds the parameter values the analyzer found for a channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="analyzerData">the values; time stamps in µs</param>
        public void AddParameterData(int hardwareID, List<SpikeAnalyzerData> analyzerData)
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.GetOrAddTraceViewModel(hardwareID).Append(analyzerData);
        }

        /// <summary>
        /// Takes the number of spikes of each channel over the whole analysis.
        /// </summary>
        /// <param name="totalSpikeCounts">the numbers by hardware ID</param>
        public void SetTotalSpikeCounts(Dictionary<int, int> totalSpikeCounts)
        {
            TotalSpikeCounts = new Dictionary<int, int>(totalSpikeCounts);
            OnChanged(nameof(TotalSpikeCounts));
        }

        /// <summary>
        /// Removes the numbers of spikes.
        /// </summary>
        public void ClearTotalSpikeCounts()
        {
            TotalSpikeCounts.Clear();
            OnChanged(nameof(TotalSpikeCounts));
        }

        /// <summary>
        /// Removes the values of all channels.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var traceViewModel in SpikeAnalyzerOfflineOverviewDisplayViewModel.TraceViewModels)
            {
                traceViewModel.Clear();
            }
        }

        /// <summary>
        /// Removes the series of all channels, e.g. when other channels were selected.
        /// </summary>
        public void ResetDisplays()
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.RemoveTraceViewModels();
        }
    }
}
