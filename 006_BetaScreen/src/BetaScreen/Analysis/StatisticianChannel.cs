/*
 * Buffers a channel's spikes and bursts and, for each measurement interval, writes that interval's
 * statistics into the shared ResultsChannel. The statistics are spike count, fractional burst
 * count, FOPP, and burst duration, inter-burst interval and spikes-per-burst statistics. AddSpikes
 * and AddBursts fill the buffers. Create consumes them for one interval and trims items that later
 * intervals no longer need, so intervals must come in ascending time order, with spikes and bursts
 * sorted by time. Recalculate replays this sequence over complete lists. One lock guards the
 * buffers and the developing burst, so adding and creating can be called from different threads.
 */
using System.Collections.Generic;

namespace BetaScreen.Analysis
{
    public class StatisticianChannel
    {
        private readonly List<Spike> temporarySpikes;
        private readonly List<Burst> temporaryBursts;
        /// <summary>
        /// The burst still in progress; each AddBursts call replaces it, and Create treats it as
        /// unfinished.
        /// </summary>
        private Burst temporaryActualBurst;
        private readonly object lockTemporaryContainers = new object();
        private readonly int id;
        /// <summary>
        /// Shared results object; Create writes the per-measurement values into it.
        /// </summary>
        private readonly ResultsChannel results;
        public int ID => id;
        public ResultsChannel Results => results;

        public StatisticianChannel(int id, ResultsChannel results)
        {
            temporarySpikes = new List<Spike>();
            temporaryBursts = new List<Burst>();

            this.id = id;
            this.results = results;
        }

        /// <summary>
        /// Clears the per-measurement statistics in the results but keeps their spike and burst
        /// lists, then empties the temporary buffers.
        /// </summary>
        public void Reset()
        {
            ResultsChannel r = Results;

            bool clearSpikes = false;
            bool clearBursts = false;
            bool clearStatistics = true;

            r.Reset(clearSpikes, clearBursts, clearStatistics);

            lock (lockTemporaryContainers)
            {
                temporarySpikes.Clear();
                temporaryBursts.Clear();
            }
        }

        public void AddSpikes(List<Spike> spikes)
        {
            lock (lockTemporaryContainers)
            {
                temporarySpikes.AddRange(spikes);
            }
        }

        /// <summary>
        /// Finished bursts are appended, while the developing burst replaces the previous one and
        /// may be null.
        /// </summary>
        public void AddBursts(List<Burst> finishedBursts, Burst currentDeveloppingBurst)
        {
            lock (lockTemporaryContainers)
            {
                temporaryBursts.AddRange(finishedBursts);

                temporaryActualBurst = currentDeveloppingBurst;
            }
        }

        /// <summary>
        /// Computes statistics for measurement index over the inclusive range from to to, using
        /// settings to decide how overlapping bursts count.
        /// </summary>
        public void Create(int index, long from, long to, PropertyStatistics settings)
        {
            lock (lockTemporaryContainers)
            {
                //List index to samples of spikes to be removed after this interval at the end of loop
                int removeFrom = 0;

                // Spikes are assumed sorted by time stamp: those before from form a prefix counted
                // in removeFrom, and the scan stops at the first spike after to.
                int spikeCount = 0;
                // Positions in temporaryBursts of finished bursts that no later interval needs.
                List<int> burstIndicesToRemove = new List<int>();

                //Add statistic contexts
                Results.AddMeasurementForStatistics(index);

                //1. Find spikes of this measurement interval
                foreach (Spike spike in temporarySpikes)
                {
                    //For find beginning
                    if (spike.TimeStamp < from)
                        removeFrom++;

                    //For found measurement interval
                    else if (spike.TimeStamp >= from && spike.TimeStamp <= to)
                        spikeCount++;

                    //Too late Spike will only come later
                    else if (spike.TimeStamp > to)
                        break;
                }

                // Inclusive count: with an interval from 100 to 200, spikes at 100, 150 and 200
                // give 3.
                Results.SpikeCountPerMeasurement[index] = spikeCount;
                // Reset to 0 here, because the loop below adds whole or fractional counts to it.
                Results.BurstCountPerMeasurement[index] = 0;

                //2. Find bursts of this measurement interval
                double fopp = 0;
                // Starting at long.MaxValue makes the first burst start minus lastEnd negative, so
                // no inter-burst interval is recorded before a finished burst has ended inside
                // this interval.
                long lastEnd = long.MaxValue;

                // The developing burst is appended as the last element for this pass only and
                // removed again after the loop.
                if (temporaryActualBurst != null)
                {
                    temporaryBursts.Add(temporaryActualBurst);
                }

                for (int i = 0; i < temporaryBursts.Count; i++)
                {
                    Burst finishedBurst = temporaryBursts[i];
                    // Equals identifies the appended developing burst among the finished ones.
                    bool actual = finishedBurst.Equals(temporaryActualBurst);

                    // Bursts that ended before the interval are dropped if finished; the
                    // developing burst is kept.
                    if (finishedBurst.To < from)
                    {
                        if (!actual)
                            burstIndicesToRemove.Add(i);
                        continue;
                    }

                    // test if burst is truncated
                    if (BurstTest(finishedBurst, from, to, settings, actual, out bool complete))
                    {
                        // The in-interval duration of every burst that BurstTest accepts adds to
                        // FOPP, including bursts not counted as complete.
                        long burstDurationInIntervall = CalculateRealDuration(finishedBurst, from, to);
                        fopp += burstDurationInIntervall;

                        // Only complete bursts feed the burst duration and spikes-per-burst
                        // statistics.
                        if (complete)
                        {
                            Results.BurstDurationStatisticsPerMeasurement[index].Add(burstDurationInIntervall);
                            // count spikes between this burst and measurement interval
                            int spikesInIntervall = CalculateRealNumberOfSpikes(finishedBurst, from, to);
                            // Only the burst's spikes inside the interval bounds are counted.
                            Results.SpikesPerBurstStatisticsPerMeasurement[index].Add(spikesInIntervall);
                        }

                        if (actual)
                        {
                            // A developing burst counts 1 when its full duration already reaches
                            // the interval length. Otherwise it counts its in-interval duration
                            // divided by the mean complete-burst duration, capped at 1: 150
                            // against a mean of 300 adds 0.5. With no complete bursts yet it adds
                            // 0.5.
                            if (finishedBurst.Duration >= (to - from))
                            {
                                Results.BurstCountPerMeasurement[index] += 1;
                            }

                            //Fraction of the mean burst duration, at most 1
                            else if (Results.BurstDurationStatisticsPerMeasurement[index].Count > 0)
                            {
                                Results.BurstCountPerMeasurement[index] +=
                                    System.Math.Min(1, burstDurationInIntervall / Results.BurstDurationStatisticsPerMeasurement[index].Mean)
                                    ;
                            }
                            else
                            {
                                Results.BurstCountPerMeasurement[index] += 0.5;
                            }
                        }
                        else
                        {
                            // A finished burst counts 1 when its in-interval part fills the
                            // interval. Otherwise it counts its in-interval share of its own
                            // duration: 100 of 400 adds 0.25.
                            if (burstDurationInIntervall >= (to - from))
                            {
                                Results.BurstCountPerMeasurement[index] += 1;
                            }
                            //Truncated burst
                            else
                            {
                                Results.BurstCountPerMeasurement[index] += (double)burstDurationInIntervall / (double)finishedBurst.Duration;
                            };

                            // assume we have three overlapping intervals
                            // the burst is only complete in the second -> it will removed after this loop
                            if (finishedBurst.To <= to)
                            {
                                // Finished bursts ending by to are dropped; bursts extending past
                                // to stay for the next interval.
                                burstIndicesToRemove.Add(i);
                            }
                        }
                    }


                    //Add for inter burst interval
                    if (from <= finishedBurst.From && finishedBurst.From <= to)
                    {
                        long interBurstInterval = finishedBurst.From - lastEnd;

                        //Deny impossible interBurstIntervals
                        if (interBurstInterval > 0)
                            Results.InterBurstIntervalStatisticsPerMeasurement[index].Add(interBurstInterval);
                    }

                    // The developing burst never sets lastEnd, because its end is not final.
                    if (!actual && from <= finishedBurst.To && finishedBurst.To <= to)
                    {
                        lastEnd = finishedBurst.To;
                    }

                    //Stop earlier by stepping out loop; all other bursts will have greater timeStamp
                    if (finishedBurst.From > to)
                        break;
                }

                if (temporaryActualBurst != null)
                {
                    // The developing burst is removed from the end before the index removals
                    // below. No stored index points at it, so the earlier indices stay valid.
                    temporaryBursts.RemoveAt(temporaryBursts.Count - 1);
                }

                #region Calculate FOPP
                //Store FOPP calculation in ResultsData
                if (to > from)
                {
                    // FOPP is the fraction of the interval covered by bursts: 250 over an interval
                    // of length 1000 gives 0.25. Zero-length or reversed intervals keep the
                    // earlier value, which is 0 for a new index.
                    Results.FoppPerMeasurement[index] = fopp / (to - from);
                }
                #endregion

                //Remove spikes before this start mark for the next segment
                temporarySpikes.RemoveRange(0, removeFrom);

                // Indices are stored ascending, so removing them from last to first keeps the
                // earlier ones valid.
                for (int indexRemove = burstIndicesToRemove.Count - 1;indexRemove >= 0;--indexRemove)
                {
                    temporaryBursts.RemoveAt(burstIndicesToRemove[indexRemove]);
                }


            }
        }

        /// <summary>
        /// Returns whether the burst enters this interval's statistics at all. The complete output
        /// says whether it also feeds the duration and spikes-per-burst statistics.
        /// </summary>
        private bool BurstTest(Burst burst, long from, long to, PropertyStatistics settings, bool actualBurst,
            out bool complete)
        {
            // A burst may fall into several of these categories at once.
            bool containing = CheckIfBurstMeetsIntervalAlignment(burst, actualBurst, from, to);
            bool truncatedAtBorder = TestIfBurstIsTruncatedAtBorder(burst, actualBurst, from, to);
            bool overlapping = IsMarkedAsTruncated(burst, actualBurst, from, to);

            // Counts a truncated burst as complete only when its handling is Truncate and complete
            // analysis of truncated bursts is enabled.
            bool CheckOverlap(PropertyStatistics.enOverlapHandling handling)
            {
                return handling == PropertyStatistics.enOverlapHandling.Truncate &&
                       settings.DoCompleteAnalysisOnTruncatedBursts;
            }

            // If the burst lies inside the interval or
            // is marked to be analyzed completely at the border or on complete overlap
            if (containing ||
                truncatedAtBorder && CheckOverlap(settings.BorderOverlapBurstHandling) ||
                overlapping && CheckOverlap(settings.CompleteOverlapBurstHandling))
            {
                complete = true;
            }
            else
            {
                complete = false;
            }

            // The enum has only Truncate and Exclude, so "not Exclude" means Truncate. A border
            // burst set to Exclude falls through to the overlap test. A developing burst that
            // starts before from and ends by to is both border and overlapping, so
            // CompleteOverlapBurstHandling then decides.
            if (containing ||
                (truncatedAtBorder && settings.BorderOverlapBurstHandling != PropertyStatistics.enOverlapHandling.Exclude))
            {
                return true;
            }

            if (overlapping)
            {
                return settings.CompleteOverlapBurstHandling != PropertyStatistics.enOverlapHandling.Exclude;
            }

            // Reached for a burst in none of the three categories, for example one starting after
            // to.
            return false;
        }

        private bool CheckIfBurstMeetsIntervalAlignment(Burst burst, bool actualBurst, long from, long to)
        {
            // A developing burst never counts as contained, however its current bounds lie.
            return !actualBurst && burst.From >= from && burst.To <= to;
        }

        private bool TestIfBurstIsTruncatedAtBorder(Burst burst, bool actualBurst, long from, long to)
        {
            // Starts before the interval and ends inside it: with an interval from 100 to 200, a
            // burst from 50 to 150.
            bool truncatedAtBeginning = burst.From < from && from <= burst.To && burst.To <= to;

            // only if this actual burst is indexed in the current measurement interval it can be checked as truncated
            bool truncatedAtEnd = from <= burst.From && burst.From <= to && (burst.To > to || actualBurst);

            // A burst from 150 to 250 in an interval from 100 to 200 is truncated at the end.
            return truncatedAtBeginning || truncatedAtEnd;
        }

        private bool IsMarkedAsTruncated(Burst burst, bool actualBurst, long from, long to)
        {
            // Covers the whole interval, for example a burst from 50 to 250 in an interval from
            // 100 to 200, or is a developing burst that started before the interval.
            return burst.From < from && (to < burst.To || actualBurst);
        }

        /// <summary>
        /// Starts from the burst's Duration and subtracts the parts before from and after to. A
        /// burst from 50 to 150 in an interval from 100 to 200 loses 50 at the start; a burst
        /// covering both bounds loses both parts.
        /// </summary>
        private long CalculateRealDuration(Burst burst, long from, long to)
        {
            long realBurstDuration = burst.Duration;

            if (burst.From <= from)
            {
                realBurstDuration -= (from - burst.From);
            }

            if (burst.To >= to)
            {
                realBurstDuration -= (burst.To - to);
            }

            return realBurstDuration;
        }

        /// <summary>
        /// Counts the burst's own spike time stamps inside the inclusive interval bounds.
        /// </summary>
        private int CalculateRealNumberOfSpikes(Burst burst, long from, long to)
        {
            int realSpikesPerBurst = 0;
            foreach (long spikeTimeStamp in burst.SpikeTimeStamps)
            {
                if (spikeTimeStamp >= from && spikeTimeStamp <= to)
                {
                    realSpikesPerBurst++;
                }
            }

            return realSpikesPerBurst;
        }

        /// <summary>
        /// Rebuilds the statistics from complete lists. Passing null as the developing burst treats
        /// every burst as finished. Intervals are handled in list order and must be ascending,
        /// since Create trims the buffers after each one.
        /// </summary>
        public void Recalculate(List<Spike> spikes, List<Burst> bursts, List<Interval> intervals, PropertyStatistics settings)
        {
            Reset();
            AddSpikes(spikes);
            AddBursts(bursts, null);
            foreach (Interval interval in intervals)
            {
                Create(interval.Index, interval.From, interval.To, settings);
            }
        }

    }
}
