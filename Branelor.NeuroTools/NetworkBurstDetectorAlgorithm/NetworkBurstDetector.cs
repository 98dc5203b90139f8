using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.NeuroTools.BurstDetectorAlgorithm;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Detects the network bursts of one array (group) from the bursts that the burst detectors of its channels
    /// report (<see cref="CollectBurst"/>) and counts their spikes (<see cref="AddTimeStamps"/>) as
    /// <see cref="SpikeCountMode"/> says. A network burst is decided once no channel burst can change it any more:
    /// the burst detectors report a burst at most <see cref="MaxSpikeBurstDecisionDelay"/> after its start.
    /// All times are in µs.
    /// </summary>
    public class NetworkBurstDetector
    {
        /// <summary>
        /// Reported bursts of each channel that may still take part in a network burst
        /// </summary>
        private readonly Dictionary<int, List<Burst>> channelBursts = new Dictionary<int, List<Burst>>();

        /// <summary>
        /// Bursts reported since the last <see cref="AnalyzeCollectedBursts"/>
        /// </summary>
        private readonly List<Tuple<int, Burst>> collectedBursts = new List<Tuple<int, Burst>>();

        private BaseSpikeCountHelper spikeCountHelper;
        private NetworkBurstDetectorAlgorithm.enSpikeCountMode spikeCountMode;
        private int numberOfChannels;

        /// <summary>
        /// Network bursts before this time stamp have been decided
        /// </summary>
        private long decidedUntil;

        private long sumOfDurations;
        private long sumOfSpikesInBursts;
        private double sumOfSpikeRates;
        private long sumOfInterBurstIntervals;
        private long lastNetworkBurstEnd;

        /// <summary>
        /// ID of the array (group)
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Minimal number of channels that take part in a network burst
        /// </summary>
        public int MinChannelsActive { get; set; }

        /// <summary>
        /// Minimal number of channels that burst at the same time during a network burst
        /// </summary>
        public int MinSimultaneousChannels { get; set; }

        /// <summary>
        /// Longest time after its start at which a burst detector reports a burst
        /// </summary>
        public long MaxSpikeBurstDecisionDelay { get; set; }

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
        {
            get => spikeCountMode;
            set
            {
                if (spikeCountHelper != null && spikeCountMode == value)
                {
                    return;
                }

                spikeCountMode = value;
                switch (value)
                {
                    case NetworkBurstDetectorAlgorithm.enSpikeCountMode.Participating:
                        spikeCountHelper = new BurstSpikeCountHelper();
                        break;
                    case NetworkBurstDetectorAlgorithm.enSpikeCountMode.Complete_Duration:
                        spikeCountHelper = new TotalSpikeCountCacheHelper();
                        break;
                    default:
                        spikeCountHelper = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Number of spikes of the array
        /// </summary>
        public long NumberOfSpikes { get; private set; }

        /// <summary>
        /// Number of network bursts
        /// </summary>
        public long NumberOfBursts { get; private set; }

        /// <summary>
        /// Mean duration of the network bursts in µs
        /// </summary>
        public double MeanBurstDuration => NumberOfBursts > 0 ? (double)sumOfDurations / NumberOfBursts : 0;

        /// <summary>
        /// Mean number of spikes in a network burst
        /// </summary>
        public double MeanSpikesInBursts => NumberOfBursts > 0 ? (double)sumOfSpikesInBursts / NumberOfBursts : 0;

        /// <summary>
        /// Mean spike frequency in the network bursts in Hz
        /// </summary>
        public double MeanSpikeRate => NumberOfBursts > 0 ? sumOfSpikeRates / NumberOfBursts : 0;

        /// <summary>
        /// Mean interval in µs from the end of a network burst to the start of the next one
        /// </summary>
        public double MeanInterBurstInterval => NumberOfBursts > 1 ? (double)sumOfInterBurstIntervals / (NumberOfBursts - 1) : 0;

        /// <summary>
        /// Percentage of the spikes of the array that lie in network bursts
        /// </summary>
        public double PercentageSpikesInBursts => NumberOfSpikes > 0 ? 100.0 * sumOfSpikesInBursts / NumberOfSpikes : 0;

        public event EventHandler<NetworkBurstEventArgs> EvtNetworkBurstDetected;

        public NetworkBurstDetector(int groupID)
        {
            ID = groupID;
            SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.EventsCount;
            Reset();
        }

        /// <summary>
        /// Sets the number of channels of the array; no more channels than that are required for a network burst.
        /// </summary>
        public void SetNumberOfChannels(int channels)
        {
            numberOfChannels = channels;
        }

        /// <summary>
        /// Adds the next spikes of a channel of the array.
        /// </summary>
        public void AddTimeStamps(int channelID, TimeStamp[] timeStamps)
        {
            NumberOfSpikes += timeStamps.Length;
            spikeCountHelper?.AddTimestamps(channelID, timeStamps);
        }

        /// <summary>
        /// Collects a burst of a channel as its burst detector reports it (when it starts and when it ends).
        /// </summary>
        public void CollectBurst(int channelID, Burst burst)
        {
            collectedBursts.Add(Tuple.Create(channelID, burst));
        }

        /// <summary>
        /// Takes the collected bursts into the activity of the array.
        /// </summary>
        public void AnalyzeCollectedBursts()
        {
            foreach (var collected in collectedBursts)
            {
                if (!channelBursts.TryGetValue(collected.Item1, out var bursts))
                {
                    bursts = new List<Burst>();
                    channelBursts.Add(collected.Item1, bursts);
                }

                if (!bursts.Contains(collected.Item2))
                {
                    bursts.Add(collected.Item2);
                }
            }

            collectedBursts.Clear();
        }

        /// <summary>
        /// Decides the network bursts that can no longer change.
        /// </summary>
        /// <param name="timestamp">Start of the current packet: no spikes before it will come</param>
        /// <param name="packetDuration">Duration of a packet: the bursts of the last packet may be collected one packet late</param>
        public void SetCurrentTimestamp(long timestamp, long packetDuration)
        {
            DetectNetworkBursts(timestamp - packetDuration - MaxSpikeBurstDecisionDelay, false);
        }

        /// <summary>
        /// Decides all remaining network bursts: no more bursts will come.
        /// </summary>
        public void Flush()
        {
            DetectNetworkBursts(long.MaxValue, true);
        }

        public void Reset()
        {
            channelBursts.Clear();
            collectedBursts.Clear();
            spikeCountHelper?.Reset();
            decidedUntil = long.MinValue;

            NumberOfSpikes = 0;
            NumberOfBursts = 0;
            sumOfDurations = 0;
            sumOfSpikesInBursts = 0;
            sumOfSpikeRates = 0;
            sumOfInterBurstIntervals = 0;
        }

        private void DetectNetworkBursts(long horizon, bool flush)
        {
            spikeCountHelper?.UpdateSpikeCache();
            spikeCountHelper?.UpdateEndCount();

            // bursts over before the decided time take part in no more network bursts
            foreach (var bursts in channelBursts.Values)
            {
                bursts.RemoveAll(b => b.IsFinished && b.Timestamp + b.Duration < decidedUntil);
            }

            var activity = NetworkBurstDetectorAlgorithm.GetActivity(channelBursts, b => flush || b.IsFinished);
            if (activity.Count > 0)
            {
                spikeCountHelper?.RemoveTimestampsFromCache(activity[0].Timestamp);
            }

            spikeCountHelper?.UpdateSpikeCountsForPendingActivity(activity);

            // a burst still going on may end earlier than it seems and so end the network burst earlier
            long earliestUnfinishedStart = flush
                ? long.MaxValue
                : channelBursts.Values.SelectMany(e => e).Where(b => !b.IsFinished).Select(b => b.Timestamp).DefaultIfEmpty(long.MaxValue).Min();
            int minSimultaneousChannels = numberOfChannels > 0 ? Math.Min(MinSimultaneousChannels, numberOfChannels) : MinSimultaneousChannels;
            int minChannelsActive = numberOfChannels > 0 ? Math.Min(MinChannelsActive, numberOfChannels) : MinChannelsActive;

            long undecidedFrom = horizon;
            foreach (var networkBurst in NetworkBurstDetectorAlgorithm.FindNetworkBursts(activity, minSimultaneousChannels))
            {
                long start = activity[networkBurst.Item1].Timestamp;
                if (start < decidedUntil)
                {
                    continue;
                }

                if (networkBurst.Item2 < 0 || activity[networkBurst.Item2].Timestamp > Math.Min(horizon, earliestUnfinishedStart))
                {
                    undecidedFrom = Math.Min(horizon, start);
                    break;
                }

                long end = activity[networkBurst.Item2].Timestamp;
                if (NetworkBurstDetectorAlgorithm.CountParticipatingChannels(activity, networkBurst.Item1, networkBurst.Item2) >= minChannelsActive)
                {
                    int spikeCount = spikeCountHelper?.GetSpikeCount(start, end, activity.GetRange(networkBurst.Item1, networkBurst.Item2 - networkBurst.Item1 + 1)) ?? 0;
                    AddNetworkBurst(new Burst { Timestamp = start, Duration = end - 1 - start, SpikeCount = spikeCount, IsFinished = true });
                }

                decidedUntil = end;
            }

            decidedUntil = Math.Max(decidedUntil, undecidedFrom);
        }

        private void AddNetworkBurst(Burst networkBurst)
        {
            if (NumberOfBursts > 0)
            {
                sumOfInterBurstIntervals += networkBurst.Timestamp - lastNetworkBurstEnd;
            }

            NumberOfBursts++;
            sumOfDurations += networkBurst.Duration;
            sumOfSpikesInBursts += networkBurst.SpikeCount;
            sumOfSpikeRates += networkBurst.SpikeFrequency;
            lastNetworkBurstEnd = networkBurst.Timestamp + networkBurst.Duration;

            EvtNetworkBurstDetected?.Invoke(this, new NetworkBurstEventArgs(ID, networkBurst));
        }
    }
}
