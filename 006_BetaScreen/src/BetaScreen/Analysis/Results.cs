/*
 * Stores analysis results per channel. Each ResultsChannel keeps its spikes and bursts plus six
 * dictionaries keyed by measurement index. These hold spike count, burst count, FOPP, and
 * descriptive statistics of burst duration, inter-burst interval and spikes per burst. Results
 * maps channel IDs to ResultsChannel objects and measurement indices to meta results, selects one
 * parameter from the meta results, and converts parameters to display labels and back.
 * StatisticianChannel writes a channel's per-measurement values after AddMeasurementForStatistics
 * has created the entries for that index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using static BetaScreen.Analysis.MetaAnalysis;

namespace BetaScreen.Analysis
{
    public class ResultsChannel
    {
        private readonly int id;
        private readonly List<Spike> spikes;
        private readonly List<Burst> bursts;
        /// <summary>
        /// The six per-measurement dictionaries are meant to share the same keys, since
        /// AddMeasurementForStatistics adds an index to all of them together.
        /// </summary>
        private readonly Dictionary<int, double> foppPerMeasurement;
        private readonly Dictionary<int, int> spikeCountPerMeasurement;
        /// <summary>
        /// Burst count is a double because partly overlapping bursts add fractions, for example
        /// 0.25, instead of whole counts.
        /// </summary>
        private readonly Dictionary<int, double> burstCountPerMeasurement;
        private readonly Dictionary<int, DescriptiveStatistics> burstDurationStatisticsPerMeasurement;
        private readonly Dictionary<int, DescriptiveStatistics> interBurstIntervalStatisticsPerMeasurement;
        private readonly Dictionary<int, DescriptiveStatistics> spikesPerBurstStatisticsPerMeasurement;

        public int ID => id;

        public List<Spike> Spikes => spikes;

        public List<Burst> Bursts => bursts;

        public Dictionary<int, double> FoppPerMeasurement => foppPerMeasurement;

        public Dictionary<int, int> SpikeCountPerMeasurement => spikeCountPerMeasurement;

        public Dictionary<int, double> BurstCountPerMeasurement => burstCountPerMeasurement;

        public Dictionary<int, DescriptiveStatistics> BurstDurationStatisticsPerMeasurement => burstDurationStatisticsPerMeasurement;

        public Dictionary<int, DescriptiveStatistics> InterBurstIntervalStatisticsPerMeasurement => interBurstIntervalStatisticsPerMeasurement;

        public Dictionary<int, DescriptiveStatistics> SpikesPerBurstStatisticsPerMeasurement => spikesPerBurstStatisticsPerMeasurement;

        public ResultsChannel(int id)
        {
            this.id = id;

            spikes = new List<Spike>();
            bursts = new List<Burst>();

            foppPerMeasurement = new Dictionary<int, double>();
            spikeCountPerMeasurement = new Dictionary<int, int>();
            burstCountPerMeasurement = new Dictionary<int, double>();

            burstDurationStatisticsPerMeasurement = new Dictionary<int, DescriptiveStatistics>();
            interBurstIntervalStatisticsPerMeasurement = new Dictionary<int, DescriptiveStatistics>();
            spikesPerBurstStatisticsPerMeasurement = new Dictionary<int, DescriptiveStatistics>();
        }

        /// <summary>
        /// Each flag clears its own data independently; StatisticianChannel.Reset passes only
        /// clearStatistics, keeping spikes and bursts.
        /// </summary>
        public void Reset(bool clearSpikes, bool clearBursts, bool clearStatistics)
        {
            if (clearSpikes)
            {
                Spikes.Clear();
            }

            if (clearBursts)
            {
                Bursts.Clear();
            }

            if (clearStatistics)
            {
                // Clearing the statistics empties all six dictionaries, so their keys stay in
                // step.
                SpikeCountPerMeasurement.Clear();
                burstCountPerMeasurement.Clear();
                foppPerMeasurement.Clear();
                burstDurationStatisticsPerMeasurement.Clear();
                interBurstIntervalStatisticsPerMeasurement.Clear();
                spikesPerBurstStatisticsPerMeasurement.Clear();
            }
        }

        /// <summary>
        /// Creates zeroed entries for a new index in all six dictionaries. Presence is checked only
        /// in SpikeCountPerMeasurement, so a second call for the same index keeps the existing
        /// values. If another dictionary already held the index alone, Add would throw on the
        /// duplicate key.
        /// </summary>
        public void AddMeasurementForStatistics(int index)
        {
            if (!SpikeCountPerMeasurement.ContainsKey(index))
            {
                SpikeCountPerMeasurement.Add(index, 0);
                BurstCountPerMeasurement.Add(index, 0);
                FoppPerMeasurement.Add(index, 0);
                BurstDurationStatisticsPerMeasurement.Add(index, new DescriptiveStatistics());
                InterBurstIntervalStatisticsPerMeasurement.Add(index, new DescriptiveStatistics());
                SpikesPerBurstStatisticsPerMeasurement.Add(index, new DescriptiveStatistics());
            }
        }

        /// <summary>
        /// Returns the smallest entry count among the six dictionaries, for example 0 after
        /// clearing the statistics. The int.MaxValue start is always replaced because six counts
        /// are compared.
        /// </summary>
        public int GetNumberOfMeasurements()
        {
            int number = int.MaxValue;

            number = Math.Min(number, SpikeCountPerMeasurement.Count);
            number = Math.Min(number, BurstCountPerMeasurement.Count);
            number = Math.Min(number, FoppPerMeasurement.Count);
            number = Math.Min(number, BurstDurationStatisticsPerMeasurement.Count);
            number = Math.Min(number, InterBurstIntervalStatisticsPerMeasurement.Count);
            number = Math.Min(number, SpikesPerBurstStatisticsPerMeasurement.Count);

            return number;
        }

        /// <summary>
        /// Drops spikes and bursts that touch no measurement interval. The include flag is true
        /// when no interval matched, so it marks an item for removal. An empty interval list
        /// therefore removes every spike and burst.
        /// </summary>
        public void ReduceSpikeAndBurstDataToMeasurementIntervals(List<Interval> measurementIntervals)
        {
            List<int> spikeIndicesToRemove = new List<int>();

            for (int index = 0;index < Spikes.Count;++index)
            {
                Spike spike = Spikes[index];
                var include = true;

                foreach (Interval interval in measurementIntervals)
                {
                    // Both bounds are inclusive: a spike at 200 in an interval from 100 to 200 is
                    // kept.
                    if (spike.TimeStamp >= interval.From && spike.TimeStamp <= interval.To)
                    {
                        include = false;
                        break;
                    }
                }

                if (include)
                {
                    spikeIndicesToRemove.Add(index);
                }
            }

            // Indices were collected in ascending order, so removing from the last one down keeps
            // the remaining indices valid.
            while (spikeIndicesToRemove.Count > 0)
            {
                Spikes.RemoveAt(spikeIndicesToRemove.Last());
                spikeIndicesToRemove.RemoveAt(spikeIndicesToRemove.Count - 1);
            }

            List<int> burstIndicesToRemove = new List<int>();

            for (int index = 0;index < Bursts.Count;++index)
            {
                Burst burst = Bursts[index];
                var include = true;

                foreach (Interval interval in measurementIntervals)
                {
                    // A burst is kept when it starts inside, ends inside or covers the interval.
                    // For the interval 100 to 200: a burst from 50 to 150 is kept by the second
                    // test, one from 50 to 250 by the third, and one from 210 to 300 is removed.
                    if ((burst.From >= interval.From && burst.From <= interval.To) ||
                        (burst.To >= interval.From && burst.To <= interval.To) ||
                        (burst.From < interval.From && burst.To > interval.To))
                    {
                        include = false;
                        break;
                    }
                }

                if (include)
                {
                    burstIndicesToRemove.Add(index);
                }
            }

            while (burstIndicesToRemove.Count > 0)
            {
                // Removal runs from the highest index down for the same reason as for spikes.
                bursts.RemoveAt(burstIndicesToRemove.Last());
                burstIndicesToRemove.RemoveAt(burstIndicesToRemove.Count - 1);
            }
        }
    }

    public class Results
    {
        public enum enParameter
        {
            SpikeCount,
            BurstCount,
            FOPP,
            BurstDuration,
            InterBurstInterval,
            SpikesPerBurst
        }

        /// <summary>
        /// These names begin every label built by GetResultLabel, and GetParameterFromString
        /// matches label prefixes against them.
        /// </summary>
        private static readonly IReadOnlyDictionary<enParameter, string> ALLOWED_PARAMETERS = new Dictionary<enParameter, string>()
        {
            {enParameter.SpikeCount, "SpikeCount"},
            {enParameter.BurstCount, "BurstCount"},
            {enParameter.FOPP, "FOPP"},
            {enParameter.BurstDuration, "BurstDuration"},
            {enParameter.InterBurstInterval, "InterBurstInterval"},
            {enParameter.SpikesPerBurst, "SpikesPerBurst"}
        };

        /// <summary>
        /// Keyed by channel ID.
        /// </summary>
        private readonly Dictionary<int, ResultsChannel> channels;
        /// <summary>
        /// Keyed by measurement index; each value holds the meta statistics for every parameter.
        /// </summary>
        private readonly Dictionary<int, MetaResults> metaPerMeasurement;

        public Dictionary<int, ResultsChannel> Channels => channels;

        public Dictionary<int, MetaResults> MetaPerMeasurement => metaPerMeasurement;

        public Results()
        {
            channels = new Dictionary<int, ResultsChannel>();
            metaPerMeasurement = new Dictionary<int, MetaResults>();
        }

        /// <summary>
        /// Builds a new map from measurement index to the statistics of one chosen parameter. The
        /// result has the same keys as MetaPerMeasurement, and an empty meta map gives an empty
        /// result.
        /// </summary>
        public Dictionary<int, DescriptiveStatistics> SelectFromMeta(enParameter parameter)
        {
            var metaSelection = new Dictionary<int, DescriptiveStatistics>();

            //Copy only one parameter from the complete meta results
            foreach (var meta in MetaPerMeasurement)
            {
                switch (parameter)
                {
                    case enParameter.SpikeCount:
                        metaSelection.Add(meta.Key, meta.Value.SpikeCount);
                        break;

                    case enParameter.BurstCount:
                        metaSelection.Add(meta.Key, meta.Value.BurstCount);
                        break;

                    case enParameter.FOPP:
                        metaSelection.Add(meta.Key, meta.Value.FOPP);
                        break;

                    case enParameter.BurstDuration:
                        metaSelection.Add(meta.Key, meta.Value.BurstDuration);
                        break;

                    case enParameter.InterBurstInterval:
                        metaSelection.Add(meta.Key, meta.Value.InterBurstInterval);
                        break;

                    case enParameter.SpikesPerBurst:
                        metaSelection.Add(meta.Key, meta.Value.SpikesPerBurst);
                        break;
                }
            }

            return metaSelection;
        }

        /// <summary>
        /// Label examples: BurstDuration with meta gives "BurstDuration - In Samples", SpikeCount
        /// with meta gives "SpikeCount - Absolute", and FOPP without meta gives "FOPP". A null
        /// parameter gives "Mean FOPP" with meta and an empty string without it.
        /// </summary>
        public static string GetResultLabel(enParameter? parameter, bool meta = false)
        {
            if (null != parameter)
            {
                string parameterString = ALLOWED_PARAMETERS[parameter.Value];
                if (meta)
                {
                    switch (parameter)
                    {
                        case enParameter.BurstDuration:
                        case enParameter.InterBurstInterval:
                        case enParameter.SpikesPerBurst:
                            parameterString += " - In Samples";
                            break;

                        default:
                            parameterString += " - Absolute";
                            break;
                    }
                }

                return parameterString;
            }

            //Experiment meta results
            if (meta)
            {
                return "Mean " + "FOPP";
            }

            //Experiment overall duration
            return "";
        }

        /// <summary>
        /// Reads a label back. The meta flag is set when the text contains Mean, and the parameter
        /// is chosen by prefix, so "SpikesPerBurst - In Samples" gives SpikesPerBurst. "Mean FOPP"
        /// matches no prefix and returns null with meta true, which GetResultLabel turns back into
        /// "Mean FOPP". A null string throws.
        /// </summary>
        public static enParameter? GetParameterFromString(string parameter, out bool meta)
        {
            if (parameter.Contains("Mean"))
            {
                meta = true;
            }
            else
            {
                meta = false;
            }

            foreach (var allowedParameter in ALLOWED_PARAMETERS)
            {
                if (parameter.StartsWith(allowedParameter.Value))
                {
                    return allowedParameter.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps every channel object and its ID, empties all of its data, and drops the meta
        /// results.
        /// </summary>
        public void Clear()
        {
            foreach (var channel in Channels.Values)
            {
                channel.Reset(true, true, true);
            }

            MetaPerMeasurement.Clear();
        }

        /// <summary>
        /// Applies the same interval filter to every channel.
        /// </summary>
        public void ReduceSpikeAndBurstDataToMeasurementIntervals(List<Interval> measurementIntervals)
        {
            foreach (var channel in Channels.Values)
            {
                channel.ReduceSpikeAndBurstDataToMeasurementIntervals(measurementIntervals);
            }
        }
    }
}
