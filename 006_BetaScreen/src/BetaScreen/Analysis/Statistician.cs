/*
 * Gathers spikes and bursts per channel during an experiment and evaluates measurement intervals
 * once processing progress passes their end. AddChannel must come before AddSpikes or AddBursts
 * for an ID, because those methods index the dictionaries directly. AddMeasurementInfo registers
 * an interval with a placeholder result, and SetProgress evaluates every waiting interval whose
 * end is now reached. FinishExperiment recalculates all intervals from the stored spikes and
 * bursts. Each evaluation raises EvtResult with the channels' results and the measurement-results
 * dictionary, which is the same object passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetaScreen.Analysis
{
    /// <summary>
    /// Class used for the statistical analysis of a complete experiment or measurement chunks during an experiment.
    /// </summary>
    public class Statistician
    {
        /// <summary>
        /// This event is fired if the statistician has results to show. This can happen a few times during an experiment
        /// with measurement chunks and once at the end of the experiment if FinishExperiment is called.
        /// </summary>
        public event Action<ResultsEventArgs> EvtResult;

        /// <summary>
        /// ID to identify the statistician object and its results handling in the main window.
        /// </summary>
        public int ID { get; set; } = -1;

        /// <summary>
        /// Passed to every channel calculation, and supplies the statistic that MetaAnalysis.Create
        /// takes from each channel.
        /// </summary>
        private PropertyStatistics _settings;
        private Dictionary<int, List<Spike>> _spikesPerChannel;
        private Dictionary<int, List<Burst>> _burstsPerChannel;

        private List<Interval> _intervals;      // filled throughout the experiment, only cleared on reset.
        private List<Interval> _activeIntervals; // intervals still waiting to be evaluated, removed once analyzed.
        /// <summary>
        /// Guards only _activeIntervals; every access to that list in this class takes this lock.
        /// </summary>
        private object _intervalsLock;
        /// <summary>
        /// Compared with each interval's From and To to decide whether the interval can be
        /// evaluated.
        /// </summary>
        private long _progress;
        private Dictionary<int, StatisticianChannel> _channels;
        /// <summary>
        /// Shared with the constructor's caller and keyed by measurement index, which is the order
        /// of registration starting at 0.
        /// </summary>
        private Dictionary<int, MetaAnalysis.MetaResults> _measurementResults;
        

        /// <summary>
        /// Creates a instance.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="results"></param>
        public Statistician(PropertyStatistics settings, Dictionary<int, MetaAnalysis.MetaResults> results )
        {
            _settings = settings;
            _spikesPerChannel = new Dictionary<int, List<Spike>>();
            _burstsPerChannel = new Dictionary<int, List<Burst>>();
            _intervals = new List<Interval>();
            _activeIntervals = new List<Interval>();
            _intervalsLock = new object();
            _progress = 0;
            _channels = new Dictionary<int, StatisticianChannel>();
            _measurementResults = results;
        }


        /// <summary>
        /// Resets everything to initial state.
        /// </summary>
        public void Reset()
        {
            _intervals.Clear();
            lock (_intervalsLock)
            {
                _activeIntervals.Clear();
            }
            _measurementResults.Clear();
            foreach (List<Spike> spikes in _spikesPerChannel.Values)
            {
                spikes.Clear();
            }
            foreach (List<Burst> bursts in _burstsPerChannel.Values)
            {
                bursts.Clear();
            }
            foreach (StatisticianChannel channel in _channels.Values)
            {
                channel.Reset();
            }

            Notify();
        }

        /// <summary>
        /// A duplicate channel ID is ignored, and so is its channelResults argument.
        /// </summary>
        public void AddChannel(int channelID, ResultsChannel channelResults)
        {
            if (!_channels.ContainsKey ( channelID ) )
            {
                _channels.Add(channelID, new StatisticianChannel(channelID, channelResults));
                _spikesPerChannel.Add(channelID, new List<Spike>());
                _burstsPerChannel.Add(channelID, new List<Burst>());
            }
        }

        /// <summary>
        /// Leaves the intervals and measurement results untouched and raises no event.
        /// </summary>
        public void RemoveChannels()
        {
            _channels.Clear();
            _spikesPerChannel.Clear();
            _burstsPerChannel.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a channel that was never added. A null or empty list is
        /// not stored, but it is still forwarded to the channel.
        /// </summary>
        public void AddSpikes(int channelID, List<Spike> spikes)
        {
            if (spikes != null && spikes.Count > 0)
            {
                _spikesPerChannel[channelID].AddRange(spikes);
            }
            _channels[channelID].AddSpikes(spikes);
        }

        /// <summary>
        /// Only finished bursts are stored here, so the recalculation in FinishExperiment sees no
        /// developing burst. The developing burst goes only to the channel.
        /// </summary>
        public void AddBursts(int channelID, List<Burst> finishedBursts, Burst currentDeveloppingBurst)
        {
            if (finishedBursts != null && finishedBursts.Count > 0)
            {
                _burstsPerChannel[channelID].AddRange(finishedBursts);
            }
            _channels[channelID].AddBursts(finishedBursts, currentDeveloppingBurst);
        }

        public void SetProgress(long progressTo)
        {
            _progress = progressTo;
            CreateMetaResults();
        }

        /// <summary>
        /// The new index equals the current count, so indices run 0, 1, 2… in registration order.
        /// Example: after two registrations the count is 2, so the new interval gets index 2.
        /// </summary>
        public void AddMeasurementInfo(long from, long to)
        {
            int index = _measurementResults.Count;
            Interval interval = new Interval(index) { From = from, To = to };
            _intervals.Add(interval);
            lock (_intervalsLock)
            {
                _activeIntervals.Add(interval);
            }

            _measurementResults.Add(index, new MetaAnalysis.MetaResults(index));
            CreateMetaResults();
        }

        /// <summary>
        /// An interval is evaluated once progress reaches its end; with force, once progress
        /// reaches its start. Example: with progress 500 and active intervals 0–400 and 400–800,
        /// only the first is evaluated and removed, and the second keeps waiting.
        /// </summary>
        private void CreateMetaResults(bool force = false)
        {
            bool dataChanged = false;

            lock (_intervalsLock)
            {
                int recalcCount = 0;
                foreach (Interval interval in _activeIntervals)
                {
                    if (interval.To <= _progress || (force && interval.From <= _progress))
                    {
                        foreach (StatisticianChannel channel in _channels.Values)
                        {
                            channel.Create(interval.Index, interval.From, interval.To, _settings);
                        }
                        // Replaces the placeholder added in AddMeasurementInfo; the value is null
                        // if MetaAnalysis.Create found mismatched channels.
                        _measurementResults[interval.Index] = getMetaResult(interval.Index);
                        dataChanged = true;
                        recalcCount++;
                    }
                }
                // Removes the first recalcCount entries. These match the evaluated intervals only
                // while the evaluated ones lead the list, as when intervals are added in order of
                // their end.
                _activeIntervals.RemoveRange(0, recalcCount);
            }

            // The event is raised after the lock is released, so handlers do not run while holding
            // it.
            if (dataChanged)
            {
                Notify();
            }
        }

        /// <summary>
        /// Requires every channel to already hold results for this measurement index, because each
        /// lookup below is by that index.
        /// </summary>
        private MetaAnalysis.MetaResults getMetaResult(int index)
        {
            MetaAnalysis.MetaInput input = new MetaAnalysis.MetaInput(index);
            foreach (StatisticianChannel channel in _channels.Values)
            {
                // AddChannel seeds all six maps with the ID before the values are overwritten, so
                // Create's key check passes for these inputs.
                input.AddChannel(channel.ID);

                input.BurstCountPerChannel[channel.ID] = channel.Results.BurstCountPerMeasurement[index];
                input.SpikeCountPerChannel[channel.ID] = channel.Results.SpikeCountPerMeasurement[index];
                input.BurstDurationStatisticsPerChannel[channel.ID] = channel.Results.BurstDurationStatisticsPerMeasurement[index];
                input.InterBurstIntervalStatisticsPerChannel[channel.ID] = channel.Results.InterBurstIntervalStatisticsPerMeasurement[index];
                input.SpikesPerBurstStatisticsPerChannel[channel.ID] = channel.Results.SpikesPerBurstStatisticsPerMeasurement[index];
                input.FoppPerChannel[channel.ID] = channel.Results.FoppPerMeasurement[index];
            }
            return MetaAnalysis.Create(input, _settings.StatisticalValueForMetaAnalysis);
        }

        /// <summary>
        /// Recalculates every registered interval from all stored spikes and bursts, including
        /// intervals that were already evaluated and those progress never reached. No interval is
        /// left waiting afterwards.
        /// </summary>
        public void FinishExperiment()
        {
            foreach (StatisticianChannel channel in _channels.Values)
            {
                channel.Recalculate(_spikesPerChannel[channel.ID], _burstsPerChannel[channel.ID], _intervals, _settings);
            }
            foreach (Interval interval in _intervals)
            {
                _measurementResults[interval.Index] = getMetaResult(interval.Index);
            }
            lock (_intervalsLock)
            {
                _activeIntervals.Clear();
            }
            Notify();
        }

        /// <summary>
        /// Builds a fresh dictionary of channel results on each call, but passes the shared
        /// measurement-results dictionary itself. Handlers therefore see later changes to that
        /// dictionary.
        /// </summary>
        private void Notify()
        {
            Dictionary<int, ResultsChannel> results = new Dictionary<int, ResultsChannel>();
            foreach (StatisticianChannel channel in _channels.Values)
            {
                results.Add(channel.ID, channel.Results);
            }

            EvtResult?.Invoke(new ResultsEventArgs(ID, results, _measurementResults));
        }



        /// <summary>
        /// Exposes the given dictionaries through read-only interfaces; it stores references to
        /// them, not copies.
        /// </summary>
        public class ResultsEventArgs : EventArgs
        {
            private readonly int _id;
            private readonly IReadOnlyDictionary<int, ResultsChannel> _channelResults;
            private readonly IReadOnlyDictionary<int, MetaAnalysis.MetaResults> _measurementResults;

            public int ID => _id;
            public IReadOnlyDictionary<int, ResultsChannel> ChannelResults => _channelResults;
            public IReadOnlyDictionary<int, MetaAnalysis.MetaResults> MeasurementResults => _measurementResults;

            /// <summary>
            /// Creates an instance
            /// </summary>
            /// <param name="id"></param>
            /// <param name="channelResults"></param>
            /// <param name="measurementResults"></param>
            public ResultsEventArgs(int id, Dictionary<int, ResultsChannel> channelResults , Dictionary<int, MetaAnalysis.MetaResults> measurementResults )
            {
                _id = id;
                _channelResults = channelResults;
                _measurementResults = measurementResults;
            }
        }

    }

}
