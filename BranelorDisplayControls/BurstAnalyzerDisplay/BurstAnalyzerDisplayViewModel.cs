using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// View model of the burst display: per channel the spikes and the bursts found in them, and the network bursts.
    /// </summary>
    public class BurstAnalyzerDisplayViewModel : DisplayViewModelBase
    {
        private long maxTimestamp;

        /// <summary>
        /// Creates the view model without settings (to preview the control).
        /// </summary>
        public BurstAnalyzerDisplayViewModel() : this(new BurstAnalyzerDisplaySettings())
        {
        }

        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public BurstAnalyzerDisplayViewModel(BurstAnalyzerDisplaySettings settings)
        {
            Settings = settings;
            BurstAnalyzerOverviewDisplayViewModel = new OverviewDisplayViewModel();
            Bursts = new Dictionary<int, SortedDictionary<long, long>>();
            NetworkBursts = new SortedDictionary<long, long>();
            Spikes = new Dictionary<int, List<long>>();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public BurstAnalyzerDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel BurstAnalyzerOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the bursts by channel: the duration by the time stamp of the burst, in µs.
        /// </summary>
        public Dictionary<int, SortedDictionary<long, long>> Bursts { get; private set; }

        /// <summary>
        /// Gets the network bursts: the duration by the time stamp of the burst, in µs.
        /// </summary>
        public SortedDictionary<long, long> NetworkBursts { get; private set; }

        /// <summary>
        /// Gets the time stamps of the spikes by channel, in µs.
        /// </summary>
        public Dictionary<int, List<long>> Spikes { get; private set; }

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
        public void SetDisplaySettings(BurstAnalyzerDisplaySettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array.
        /// </summary>
        /// <param name="reinitialize">true to start anew with the layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="meaLayout">the MEA layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize && meaLayout != null)
            {
                BurstAnalyzerOverviewDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            }
        }

        /// <summary>
        /// Adds a burst of a channel, or updates its duration while it goes on.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="timestamp">time stamp of the burst in µs</param>
        /// <param name="duration">duration of the burst so far in µs</param>
        /// <param name="rememberBurst">true when the burst starts</param>
        public void AppendBurstData(int hardwareID, long timestamp, long duration, bool rememberBurst)
        {
            if (!Bursts.TryGetValue(hardwareID, out var bursts))
            {
                bursts = new SortedDictionary<long, long>();
                Bursts[hardwareID] = bursts;
            }

            bursts[timestamp] = duration;
            OnChanged(nameof(Bursts));
        }

        /// <summary>
        /// Adds a network burst.
        /// </summary>
        /// <param name="timestamp">time stamp of the burst in µs</param>
        /// <param name="duration">duration of the burst in µs</param>
        public void AppendNetworkBurstData(long timestamp, long duration)
        {
            NetworkBursts[timestamp] = duration;
            OnChanged(nameof(NetworkBursts));
        }

        /// <summary>
        /// Adds spikes of a channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="spikeTimeStamps">the spikes</param>
        public void AppendSpikeData(int hardwareID, TimeStamp[] spikeTimeStamps)
        {
            if (!Spikes.TryGetValue(hardwareID, out var spikes))
            {
                spikes = new List<long>();
                Spikes[hardwareID] = spikes;
            }

            spikes.AddRange(spikeTimeStamps.Select(spike => spike.Timestamp));
            OnChanged(nameof(Spikes));
        }

        /// <summary>
        /// Removes the bursts and spikes of a channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public void ClearData(int hardwareID)
        {
            Bursts.Remove(hardwareID);
            Spikes.Remove(hardwareID);
            OnChanged(nameof(Bursts));
            OnChanged(nameof(Spikes));
        }

        /// <summary>
        /// Removes all bursts, network bursts and spikes.
        /// </summary>
        public void ClearAllData()
        {
            Bursts.Clear();
            NetworkBursts.Clear();
            Spikes.Clear();
            OnChanged(nameof(Bursts));
            OnChanged(nameof(NetworkBursts));
            OnChanged(nameof(Spikes));
        }
    }
}
