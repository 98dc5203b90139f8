/*
 * Condenses the per-channel results of one measurement into cross-channel statistics. A MetaInput
 * holds six dictionaries keyed by channel ID, one per metric. Create first checks that all six
 * share the same key set. It then builds a MetaResults in which each metric is a
 * DescriptiveStatistics holding one sample per channel. Spike count, burst count and FOPP are
 * added as they are. For burst duration, inter-burst interval and spikes per burst, Create takes
 * one chosen statistic from each channel's own DescriptiveStatistics and skips channels whose
 * statistics are empty. If the key check fails, Create returns null instead of a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetaScreen.Analysis
{
    /// <summary>
    /// Has no instance state: it holds the static Create and its key check, plus the two nested
    /// data containers they exchange.
    /// </summary>
    public class MetaAnalysis
    {
        /// <summary>
        /// Inputs for one measurement, stored as six parallel dictionaries keyed by channel ID. The
        /// dictionaries are exposed directly, so callers call AddChannel and then overwrite the
        /// seeded values through the indexers.
        /// </summary>
        public class MetaInput
        {
            private readonly int _measurementIndex;
            private readonly Dictionary<int, double> _foppPerChannel;
            private readonly Dictionary<int, int> _spikeCountPerChannel;
            /// <summary>
            /// Burst counts are held as double, while spike counts are int; both become plain
            /// samples in MetaResults.
            /// </summary>
            private readonly Dictionary<int, double> _burstCountPerChannel;
            /// <summary>
            /// Each channel's own burst-duration statistics; Create reads one value from it only
            /// when its Count is above zero. The two maps below follow the same rule.
            /// </summary>
            private readonly Dictionary<int, DescriptiveStatistics> _burstDurationStatisticsPerChannel;
            private readonly Dictionary<int, DescriptiveStatistics> _interBurstIntervalStatisticsPerChannel;
            private readonly Dictionary<int, DescriptiveStatistics> _spikesPerBurstStatisticsPerChannel;

            public int MeasurementIndex => _measurementIndex;
            public Dictionary<int, double> FoppPerChannel => _foppPerChannel;
            public Dictionary<int, int> SpikeCountPerChannel => _spikeCountPerChannel;
            public Dictionary<int, double> BurstCountPerChannel => _burstCountPerChannel;
            public Dictionary<int, DescriptiveStatistics> BurstDurationStatisticsPerChannel => _burstDurationStatisticsPerChannel;
            public Dictionary<int, DescriptiveStatistics> InterBurstIntervalStatisticsPerChannel => _interBurstIntervalStatisticsPerChannel;
            public Dictionary<int, DescriptiveStatistics> SpikesPerBurstStatisticsPerChannel => _spikesPerBurstStatisticsPerChannel;

            /// <summary>
            /// Creates an instance.
            /// </summary>
            /// <param name="measurementIndex"></param>
            public MetaInput(int measurementIndex)
            {
                _measurementIndex = measurementIndex;
                _foppPerChannel = new Dictionary<int, double>();
                _spikeCountPerChannel = new Dictionary<int, int>();
                _burstCountPerChannel = new Dictionary<int, double>();
                _burstDurationStatisticsPerChannel = new Dictionary<int, DescriptiveStatistics>();
                _interBurstIntervalStatisticsPerChannel = new Dictionary<int, DescriptiveStatistics>();
                _spikesPerBurstStatisticsPerChannel = new Dictionary<int, DescriptiveStatistics>();
            }

            /// <summary>
            /// Seeds each of the six maps with 0 or a new empty DescriptiveStatistics for the ID,
            /// and leaves existing entries untouched. Repeated calls therefore change nothing, and
            /// the maps keep identical key sets, which is what Create's check demands.
            /// </summary>
            public void AddChannel(int id)
            {
                if (!_foppPerChannel.ContainsKey(id)) { _foppPerChannel.Add(id, 0d); }
                if (!_spikeCountPerChannel.ContainsKey(id)) { _spikeCountPerChannel.Add(id, 0); }
                if (!_burstCountPerChannel.ContainsKey(id)) { _burstCountPerChannel.Add(id, 0d); }
                if (!_burstDurationStatisticsPerChannel.ContainsKey(id)) { _burstDurationStatisticsPerChannel.Add(id, new DescriptiveStatistics()); }
                if (!_interBurstIntervalStatisticsPerChannel.ContainsKey(id)) { _interBurstIntervalStatisticsPerChannel.Add(id, new DescriptiveStatistics()); }
                if (!_spikesPerBurstStatisticsPerChannel.ContainsKey(id)) { _spikesPerBurstStatisticsPerChannel.Add(id, new DescriptiveStatistics()); }
            }
        }

        /// <summary>
        /// Cross-channel aggregates for one measurement. Each property is a DescriptiveStatistics
        /// whose samples are one value per contributing channel, and ChannelIDs lists the channels
        /// that were read.
        /// </summary>
        public class MetaResults
        {
            private readonly int _measurementIndex;
            private readonly List<int> _channelIDs;
            private readonly DescriptiveStatistics _spikeCount;
            private readonly DescriptiveStatistics _burstCount;
            private readonly DescriptiveStatistics _FOPP;
            private readonly DescriptiveStatistics _burstDuration;
            private readonly DescriptiveStatistics _interBurstInterval;
            private readonly DescriptiveStatistics _spikesPerBurst;

            public int MeasurementIndex => _measurementIndex;
            public List<int> ChannelIDs => _channelIDs;
            public DescriptiveStatistics SpikeCount => _spikeCount;
            public DescriptiveStatistics BurstCount => _burstCount;
            public DescriptiveStatistics FOPP => _FOPP;
            public DescriptiveStatistics BurstDuration => _burstDuration;
            public DescriptiveStatistics InterBurstInterval => _interBurstInterval;
            public DescriptiveStatistics SpikesPerBurst => _spikesPerBurst;

            /// <summary>
            /// Creates a new instance.
            /// </summary>
            /// <param name="measurementIndex"></param>
            public MetaResults(int measurementIndex)
            {
                _measurementIndex = measurementIndex;
                _channelIDs = new List<int>();
                _spikeCount = new DescriptiveStatistics();
                _burstCount = new DescriptiveStatistics();
                _FOPP = new DescriptiveStatistics();
                _burstDuration = new DescriptiveStatistics();
                _interBurstInterval = new DescriptiveStatistics();
                _spikesPerBurst = new DescriptiveStatistics();
            }

            /// <summary>
            /// The properties return the same objects as the fields, so resetting through them
            /// empties the stored aggregates in place rather than replacing them.
            /// </summary>
            public void Reset()
            {
                _channelIDs.Clear();
                SpikeCount.Reset();
                BurstCount.Reset();
                FOPP.Reset();
                BurstDuration.Reset();
                InterBurstInterval.Reset();
                SpikesPerBurst.Reset();
            }
        }


        /// <summary>
        /// Walks the channels in key order and adds one sample per channel to each aggregate.
        /// Example: two channels with spike counts 10 and 20 leave SpikeCount holding the two
        /// samples 10 and 20, and ChannelIDs holding both IDs. The statistic picked from each
        /// channel's own statistics is chosen by valueForMetaAnalysis, which defaults to Mean.
        /// </summary>
        public static MetaResults Create(MetaInput channelResults, PropertyStatistics.enStatisticalValue valueForMetaAnalysis = PropertyStatistics.enStatisticalValue.Mean)
        {
            // On a key mismatch the method falls through to return null, so callers must allow for
            // a null result.
            if (checkIfChannelResultsSharesSameChannels(channelResults))
            {
                MetaResults result = new MetaResults(channelResults.MeasurementIndex);
                result.Reset();

                // The channel list comes from the BurstCount keys. Passing the check guarantees
                // that every other map has the same keys, so the indexer lookups below cannot
                // miss.
                List<int> channelIDs = new List<int>(channelResults.BurstCountPerChannel.Keys);
                result.ChannelIDs.AddRange(channelIDs);

                foreach (int id in channelIDs)
                {
                    result.SpikeCount.Add(channelResults.SpikeCountPerChannel[id]);
                    result.BurstCount.Add(channelResults.BurstCountPerChannel[id]);
                    result.FOPP.Add(channelResults.FoppPerChannel[id]);
                    // A channel with no recorded burst durations adds no sample here. Example:
                    // with three channels where one has Count 0, ChannelIDs has 3 entries but
                    // BurstDuration holds only 2 samples.
                    if (channelResults.BurstDurationStatisticsPerChannel[id].Count > 0)
                    {
                        // An enum value outside these five cases adds nothing for this channel.
                        switch (valueForMetaAnalysis)
                        {
                            case PropertyStatistics.enStatisticalValue.Mean:
                                result.BurstDuration.Add(channelResults.BurstDurationStatisticsPerChannel[id].Mean);
                                break;
                            case PropertyStatistics.enStatisticalValue.SampleVariance:
                                result.BurstDuration.Add(channelResults.BurstDurationStatisticsPerChannel[id].SampleVariance);
                                break;
                            case PropertyStatistics.enStatisticalValue.StandardDeviation:
                                result.BurstDuration.Add(channelResults.BurstDurationStatisticsPerChannel[id].StandardDeviation);
                                break;
                            case PropertyStatistics.enStatisticalValue.Mininum:
                                result.BurstDuration.Add(channelResults.BurstDurationStatisticsPerChannel[id].Minimum);
                                break;
                            case PropertyStatistics.enStatisticalValue.Maximum:
                                result.BurstDuration.Add(channelResults.BurstDurationStatisticsPerChannel[id].Maximum);
                                break;
                        }
                    }
                    // Same skip rule as for burst duration, so InterBurstInterval can hold fewer
                    // samples than there are channels.
                    if (channelResults.InterBurstIntervalStatisticsPerChannel[id].Count > 0)
                    {
                        switch (valueForMetaAnalysis)
                        {
                            case PropertyStatistics.enStatisticalValue.Mean:
                                result.InterBurstInterval.Add(channelResults.InterBurstIntervalStatisticsPerChannel[id].Mean);
                                break;
                            case PropertyStatistics.enStatisticalValue.SampleVariance:
                                result.InterBurstInterval.Add(channelResults.InterBurstIntervalStatisticsPerChannel[id].SampleVariance);
                                break;
                            case PropertyStatistics.enStatisticalValue.StandardDeviation:
                                result.InterBurstInterval.Add(channelResults.InterBurstIntervalStatisticsPerChannel[id].StandardDeviation);
                                break;
                            case PropertyStatistics.enStatisticalValue.Mininum:
                                result.InterBurstInterval.Add(channelResults.InterBurstIntervalStatisticsPerChannel[id].Minimum);
                                break;
                            case PropertyStatistics.enStatisticalValue.Maximum:
                                result.InterBurstInterval.Add(channelResults.InterBurstIntervalStatisticsPerChannel[id].Maximum);
                                break;
                        }
                    }
                    // Same skip rule again, applied to spikes per burst.
                    if (channelResults.SpikesPerBurstStatisticsPerChannel[id].Count > 0)
                    {
                        switch (valueForMetaAnalysis)
                        {
                            case PropertyStatistics.enStatisticalValue.Mean:
                                result.SpikesPerBurst.Add(channelResults.SpikesPerBurstStatisticsPerChannel[id].Mean);
                                break;
                            case PropertyStatistics.enStatisticalValue.SampleVariance:
                                result.SpikesPerBurst.Add(channelResults.SpikesPerBurstStatisticsPerChannel[id].SampleVariance);
                                break;
                            case PropertyStatistics.enStatisticalValue.StandardDeviation:
                                result.SpikesPerBurst.Add(channelResults.SpikesPerBurstStatisticsPerChannel[id].StandardDeviation);
                                break;
                            case PropertyStatistics.enStatisticalValue.Mininum:
                                result.SpikesPerBurst.Add(channelResults.SpikesPerBurstStatisticsPerChannel[id].Minimum);
                                break;
                            case PropertyStatistics.enStatisticalValue.Maximum:
                                result.SpikesPerBurst.Add(channelResults.SpikesPerBurstStatisticsPerChannel[id].Maximum);
                                break;
                        }
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Internal helper to check if all per channel collections of the input contain the same number and references to channel IDs
        /// </summary>
        /// <returns></returns>
        private static bool checkIfChannelResultsSharesSameChannels(MetaInput input)
        {
            // List.Contains scans linearly, so this check costs time proportional to channels
            // squared.
            List<int> referenceKeys = input.FoppPerChannel.Keys.ToList();
            foreach (int keySpike in input.SpikeCountPerChannel.Keys)
            {
                if (!referenceKeys.Contains(keySpike)) { return false; }
            }
            foreach (int keyBurst in input.BurstCountPerChannel.Keys)
            {
                if (!referenceKeys.Contains(keyBurst)) { return false; }
            }
            foreach (int keyDur in input.BurstDurationStatisticsPerChannel.Keys)
            {
                if (!referenceKeys.Contains(keyDur)) { return false; }
            }
            foreach (int keyDur in input.InterBurstIntervalStatisticsPerChannel.Keys)
            {
                if (!referenceKeys.Contains(keyDur)) { return false; }
            }
            foreach (int keyDur in input.SpikesPerBurstStatisticsPerChannel.Keys)
            {
                if (!referenceKeys.Contains(keyDur)) { return false; }
            }
            // This catches maps that are strict subsets of the reference keys, which the
            // membership loops above let through.
            if (input.FoppPerChannel.Count == input.SpikeCountPerChannel.Count &&
            input.SpikeCountPerChannel.Count == input.BurstCountPerChannel.Count &&
            input.BurstCountPerChannel.Count == input.BurstDurationStatisticsPerChannel.Count &&
            input.BurstDurationStatisticsPerChannel.Count == input.InterBurstIntervalStatisticsPerChannel.Count &&
            input.InterBurstIntervalStatisticsPerChannel.Count == input.SpikesPerBurstStatisticsPerChannel.Count)
            {
                return true;
            }
            return false;
        }

    }
}
