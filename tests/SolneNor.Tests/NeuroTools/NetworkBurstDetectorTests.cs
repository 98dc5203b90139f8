using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.NeuroTools.BurstDetectorAlgorithm;
using CommonInstruments.CommonBurstAnalyzer;
using Xunit;

namespace SolneNor.Tests.NeuroTools
{
    public class NetworkBurstDetectorTests
    {
        /// <summary>
        /// Timestamps are in µs, so Ms is one millisecond in those units and Packet is 100 ms.
        /// </summary>
        private const long Ms = 1000;
        private const long Packet = 100 * Ms;

        /// <summary>
        /// Runs the detectors of one array as BurstAnalyzerBase does (DoContinuousWork, DoStopDataProcessing):
        /// a burst detector per channel whose start and end events are collected by the network burst detector.
        /// </summary>
        private class Array
        {
            private readonly Dictionary<int, BurstDetector> burstDetectors = new Dictionary<int, BurstDetector>();

            public NetworkBurstDetector NetworkBurstDetector { get; } = new NetworkBurstDetector(0);

            /// <summary>
            /// Found network bursts with the start of the packet in which each was reported (-1: at stop)
            /// </summary>
            public List<string> NetworkBursts { get; } = new List<string>();

            /// <summary>
            /// Start of the packet being fed when a network burst is raised; Run sets it to -1
            /// before the stop phase so bursts found while flushing can be told apart.
            /// </summary>
            private long currentPacket;

            public Array(int channels, int minChannelsActive, NetworkBurstDetectorAlgorithm.enSpikeCountMode mode)
            {
                for (int channel = 0; channel < channels; channel++)
                {
                    // the defaults of BurstDetectorSettings(true)
                    var detector = new BurstDetector(channel)
                    {
                        MaxIntervalStart = 50 * Ms,
                        MaxIntervalEnd = 50 * Ms,
                        MinIntervalBetween = 100 * Ms,
                        MinDuration = 50 * Ms,
                        MinSpikeCount = 4
                    };
                    // Both the start and the end event of every channel burst go to the network
                    // detector.
                    detector.EvtBurstStart += (s, e) => NetworkBurstDetector.CollectBurst(e.ChannelID, e.Burst);
                    detector.EvtBurstEnd += (s, e) => NetworkBurstDetector.CollectBurst(e.ChannelID, e.Burst);
                    burstDetectors.Add(channel, detector);
                }

                NetworkBurstDetector.SetNumberOfChannels(channels);
                NetworkBurstDetector.MinChannelsActive = minChannelsActive;
                NetworkBurstDetector.MinSimultaneousChannels = 3;
                NetworkBurstDetector.SpikeCountMode = mode;
                // NetworkBurstDetectorSettings.GetMaxSpikeBurstDecisionDelay: max(50 ms, 50 ms + (4 - 2) * 50 ms)
                NetworkBurstDetector.MaxSpikeBurstDecisionDelay = 150 * Ms;
                NetworkBurstDetector.EvtNetworkBurstDetected += (s, e) =>
                    NetworkBursts.Add($"{e.ID} {e.NetworkBurst.Timestamp} {e.NetworkBurst.Duration} {e.NetworkBurst.SpikeCount} at {currentPacket}");
            }

            /// <summary>
            /// Feeds the spikes in 100 ms packets from 0 up to end; spikes at or after end are
            /// never fed.
            /// </summary>
            public void Run(Dictionary<int, IEnumerable<long>> spikes, long end)
            {
                for (long from = 0; from < end; from += Packet)
                {
                    currentPacket = from;
                    // Analysing comes first, so channel bursts reported while the previous packet
                    // was fed are taken in only at the start of the next packet. This is why the
                    // expected results name a later packet than the burst's end.
                    NetworkBurstDetector.AnalyzeCollectedBursts();
                    NetworkBurstDetector.SetCurrentTimestamp(from, Packet);
                    foreach (var detector in burstDetectors.Values)
                    {
                        detector.SetCurrentTimestamp(from);
                    }

                    foreach (var channel in spikes)
                    {
                        // Half-open window [from, from + Packet), so every spike lands in exactly
                        // one packet; packets without spikes for a channel are skipped for it.
                        var timestamps = channel.Value.Where(t => t >= from && t < from + Packet).Select(t => new TimeStamp(t, 0)).ToArray();
                        if (timestamps.Length == 0)
                        {
                            continue;
                        }

                        // The network detector gets every spike of every channel, bursting or not,
                        // which is how channel 4's single spike enters the array spike counts.
                        NetworkBurstDetector.AddTimeStamps(channel.Key, timestamps);
                        burstDetectors[channel.Key].AddTimestamps(timestamps);
                    }
                }

                currentPacket = -1;
                // Channel detectors are flushed first so their last burst events reach the network
                // detector before it analyses and flushes.
                foreach (var detector in burstDetectors.Values)
                {
                    detector.SetCurrentTimestamp(end);
                    detector.Flush();
                }

                NetworkBurstDetector.AnalyzeCollectedBursts();
                NetworkBurstDetector.SetCurrentTimestamp(end, Packet);
                NetworkBurstDetector.Flush();
            }
        }

        /// <summary>
        /// Yields count values first, first + step, ...; e.g. Train(1000 * Ms, 10 * Ms, 10) gives
        /// 1.000 s to 1.090 s.
        /// </summary>
        private static IEnumerable<long> Train(long first, long step, int count)
        {
            return Enumerable.Range(0, count).Select(i => first + i * step);
        }

        // channels 0..3 burst with 10 spikes 10 ms apart, starting 5 ms after each other at 1.000, 1.005, 1.010
        // and 1.015 s (so they end at 1.090 .. 1.105 s), each with a single spike elsewhere; channel 4 fires
        // single spikes only, one of them (1.050 s) within the network burst
        private static Dictionary<int, IEnumerable<long>> FourOfFiveChannelsBurst()
        {
            return new Dictionary<int, IEnumerable<long>>
            {
                { 0, Train(1000 * Ms, 10 * Ms, 10).Append(500 * Ms) },
                { 1, Train(1005 * Ms, 10 * Ms, 10).Append(1600 * Ms) },
                { 2, Train(1010 * Ms, 10 * Ms, 10).Prepend(200 * Ms) },
                { 3, Train(1015 * Ms, 10 * Ms, 10).Append(2500 * Ms) },
                { 4, new[] { 300 * Ms, 900 * Ms, 1050 * Ms, 1400 * Ms, 2200 * Ms } }
            };
        }

        [Fact]
        public void BurstsOnFourOfFiveChannelsMakeOneNetworkBurstButNotWithFiveActiveChannelsRequired()
        {
            var array = new Array(5, 4, NetworkBurstDetectorAlgorithm.enSpikeCountMode.EventsCount);
            array.Run(FourOfFiveChannelsBurst(), 3000 * Ms);

            // 3 channels burst at once from 1.010 s (channel 2 starts) until channel 1 ends at 1.095 s; all spikes
            // of the array in that time: 9 of each bursting channel + channel 4's single spike = 37. Decided in the
            // packet at 1.4 s: channel 3's burst ends at 1.105 s, is over at 1.205 s (100 ms), is reported at 1.3 s
            // and taken in at 1.4 s (1.4 s - 100 ms - 150 ms is past 1.095 s).
            Assert.Equal(new[] { "0 1010000 85000 37 at 1400000" }, array.NetworkBursts);

            // Only channels 0..3 ever burst, so with 5 active channels required no network burst
            // is reported.
            var fiveRequired = new Array(5, 5, NetworkBurstDetectorAlgorithm.enSpikeCountMode.EventsCount);
            fiveRequired.Run(FourOfFiveChannelsBurst(), 3000 * Ms);

            Assert.Empty(fiveRequired.NetworkBursts);
        }

        // channels 0..3 burst 10 ms apart from 1.000, 1.010, 1.020 and 1.030 s and all end at 1.100 s; channel 4
        // fires once at 1.050 s; no spike comes after the network burst
        private static Dictionary<int, IEnumerable<long>> BurstsEndingTogether()
        {
            return new Dictionary<int, IEnumerable<long>>
            {
                { 0, Train(1000 * Ms, 10 * Ms, 11) },
                { 1, Train(1010 * Ms, 10 * Ms, 10) },
                { 2, Train(1020 * Ms, 10 * Ms, 9) },
                { 3, Train(1030 * Ms, 10 * Ms, 8) },
                { 4, new[] { 1050 * Ms } }
            };
        }

        [Theory]
        // from 1.020 s (3 channels) to 1.100 s: channels 0..2 burst from 1.020 s, channel 3 from 1.030 s:
        // 9 + 9 + 9 + 8 spikes of the bursting channels, and channel 4's spike in all spikes of the array
        [InlineData(NetworkBurstDetectorAlgorithm.enSpikeCountMode.Participating, 35)]
        [InlineData(NetworkBurstDetectorAlgorithm.enSpikeCountMode.Complete_Duration, 36)]
        [InlineData(NetworkBurstDetectorAlgorithm.enSpikeCountMode.No_Counting, 0)]
        public void SpikeCountModesCountTheSpikesOfTheBurstingChannelsOrOfAllChannels(NetworkBurstDetectorAlgorithm.enSpikeCountMode mode, int spikeCount)
        {
            var array = new Array(5, 4, mode);
            // Channel 0: 11 spikes from 1.000 s, channel 3: 8 from 1.030 s, so all four trains end
            // at 1.100 s and the network burst lasts 1.100 - 1.020 = 80 ms.
            array.Run(BurstsEndingTogether(), 2000 * Ms);

            Assert.Equal(new[] { $"0 1020000 80000 {spikeCount} at 1400000" }, array.NetworkBursts);
        }

        [Fact]
        public void StatisticsAreTakenOverTheNetworkBursts()
        {
            // the network burst of FourOfFiveChannelsBurst and the same again 2 s later
            var once = FourOfFiveChannelsBurst();
            // Every train and single spike is repeated 2 s later, giving two identical network
            // bursts.
            var spikes = once.ToDictionary(c => c.Key, c => c.Value.Concat(c.Value.Select(t => t + 2000 * Ms)));
            var array = new Array(5, 4, NetworkBurstDetectorAlgorithm.enSpikeCountMode.EventsCount);

            array.Run(spikes, 5000 * Ms);

            var detector = array.NetworkBurstDetector;
            Assert.Equal(2, detector.NumberOfBursts);
            // Per copy: 4 channels of 10 + 1 spikes plus channel 4's 5 = 49.
            Assert.Equal(2 * 49, detector.NumberOfSpikes);
            Assert.Equal(85000, detector.MeanBurstDuration);
            Assert.Equal(37, detector.MeanSpikesInBursts);
            // 37 spikes in 85 ms
            Assert.Equal(37 / 0.085, detector.MeanSpikeRate, 6);
            // from the end of the first (1.095 s) to the start of the second (3.010 s)
            Assert.Equal(1915000, detector.MeanInterBurstInterval);
            // 2 * 37 = 74 of the 98 spikes lie in network bursts.
            Assert.Equal(100.0 * 74 / 98, detector.PercentageSpikesInBursts, 9);
        }
    }
}
