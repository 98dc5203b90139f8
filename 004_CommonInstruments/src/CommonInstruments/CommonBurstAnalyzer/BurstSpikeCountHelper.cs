/*
 * Counts spikes per channel over burst-activity intervals by combining a per-channel cache of raw
 * spike timestamps with snapshots of cumulative counts. Incoming timestamps are appended per
 * channel, and UpdateEndCount advances a running total to the latest cached spike.
 * UpdateSpikeCountsForPendingActivity then derives snapshots at pending activity timestamps,
 * either from that total or from a later snapshot. GetSpikeCount sums the bursting channels'
 * spikes between consecutive activity timestamps, using snapshot differences where snapshots sit
 * at both ends and recounting from the cache otherwise. Both caches are trimmed from the front by
 * a cutoff, and the index searches rely on timestamps arriving in ascending order.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    internal class BurstSpikeCountHelper : BaseSpikeCountHelper
    {
        /// <summary>
        /// Maps channelID to sorted lists of spike timestamps.
        /// </summary>
        private readonly Dictionary<int, List<long>> spikeCache = new Dictionary<int, List<long>>();

        /// <summary>
        /// List of spikes that already have been counted.
        /// </summary>
        private List<CountAtTimeStamp> spikeCounts = new List<CountAtTimeStamp>();


        /// <summary>
        /// Actual count at the *first* spiketimestamp.
        /// After UpdateEndCount, all spikes prior to spikeEnd have been counted.
        /// 
        /// The actual number of spikes at n-th timestamp of n>0 can be calculated by adding the sum to 
        /// spikeEndCount.SpikeCount[ch] for each ch.
        /// </summary>
        private CountAtTimeStamp spikeEndCount;

        /// <summary>
        /// Only written: set to the cutoff last passed to RemoveTimestampsFromCache, and zero after
        /// construction or Reset.
        /// </summary>
        private long spikeCacheFrom;

        public BurstSpikeCountHelper()
        {
            // Starting at long.MinValue makes the first UpdateEndCount count every cached spike,
            // since each timestamp is greater.
            spikeEndCount = new CountAtTimeStamp(long.MinValue);
            spikeCacheFrom = 0;
        }

        public override void Reset()
        {
            spikeCache.Clear();
            spikeEndCount = new CountAtTimeStamp(long.MinValue);
            spikeCounts.Clear();
            spikeCacheFrom = 0;
        }

        public override void AddTimestamps(int channelID, TimeStamp[] timeStamps)
        {

            if (!spikeCache.ContainsKey(channelID))
                spikeCache.Add(channelID, new List<long>());

            // Values are appended as given, not sorted, so the prefix removal and cursor searches
            // below depend on callers adding timestamps in ascending order.
            var longTimestamps = timeStamps.Select(e => e.Timestamp).ToList();
            spikeCache[channelID].AddRange(longTimestamps);
        }

        public override void RemoveTimestampsFromCache(long earliestRemaining)
        {
            foreach (var ch in spikeCache.Keys.ToList())
            {
                // On an ascending list this drops every value below the cutoff and keeps equal
                // ones; for example [10, 20, 30] with cutoff 25 gives index 1, leaving [30]. A
                // result of -1 means nothing is removed.
                var cutOff = spikeCache[ch].FindLastIndex(e => e < earliestRemaining);

                if (cutOff >= 0)
                    spikeCache[ch].RemoveRange(0, cutOff + 1);
            }

            spikeCacheFrom = earliestRemaining;
        }

        public override void UpdateSpikeCache()
        {
        }

        /// <summary>
        /// Remove spikeCounts *entirely* BEFORE earliestRemaining. Timestamps == earliestRemaining are not removed.
        /// </summary>
        /// <param name="earliestRemaining"></param>
        public override void RemoveSpikeCountsFromCache(long earliestRemaining)
        {
            // remove all counts no longer needed
            var cutOff = spikeCounts.FindLastIndex(e => e.TimeStamp < earliestRemaining);

            // For example, snapshots at 100, 200 and 300 with cutoff 200 give index 0, so 200 and
            // 300 remain.
            if (cutOff >= 0)
                spikeCounts.RemoveRange(0, cutOff + 1);
        }

        public override int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity)
        {
            var totalCount = 0;

            // At least one channel must hold a cached spike, because Max over an empty sequence
            // throws InvalidOperationException.
            var maxSpikeCacheFrom = spikeCache.Values.SelectMany(e => e).Max();
            var minSpikeCacheEnd = spikeCache.Values.SelectMany(e => e).Min();

            // Each channel has a cursor into its timestamp list, and it is carried from one
            // interval to the next.
            var lastSpikeCountIndices = spikeCache.Keys.ToDictionary((e) => e, (e) => 0);

            var startIndex = 0;
            // Each entry opens an interval that ends at the next entry's timestamp, so the last
            // entry only closes one, and fewer than two entries return 0.
            for (var i = 0; i < activity.Count - 1; i++)
            {
                var start = activity[i].Timestamp;
                var end = activity[i + 1].Timestamp;

                // Only moves forward, leaving startIndex at the first snapshot at or after start;
                // this assumes activity timestamps ascend.
                for (; startIndex < spikeCounts.Count && spikeCounts[startIndex].TimeStamp < start; startIndex++) ;

                if (startIndex == spikeCounts.Count) // start is past last known spike count.
                {
                    foreach (var ch in activity[i].BurstingChannels)
                    {
                        var idx = lastSpikeCountIndices[ch];
                        // The cursor goes in by ref and is stored back, so this channel's next
                        // interval resumes the cache search where this one stopped.
                        var count = GetActivityCount(spikeCache[ch], start, end, true, false, ref idx);
                        totalCount += count;
                        lastSpikeCountIndices[ch] = idx;
                    }

                    continue;
                }
                if (spikeCounts[startIndex].TimeStamp == start)
                {
                    if (startIndex < spikeCounts.Count - 1 && spikeCounts[startIndex + 1].TimeStamp == end) // end is the next known spike count.
                    {
                        foreach (var ch in activity[i].BurstingChannels)
                        {
                            // Snapshots hold running totals, so their difference is the interval's
                            // count; for example, 10 at start and 14 at end add 4.
                            totalCount += (int)(spikeCounts[startIndex + 1].SpikeCount[ch] - spikeCounts[startIndex].SpikeCount[ch]);
                        }
                        continue;
                    }
                    // A snapshot exists at start but none at end, so the interval is recounted
                    // from the cache.
                    foreach (var ch in activity[i].BurstingChannels)
                    {
                        var idx = lastSpikeCountIndices[ch];
                        var count = GetActivityCount(spikeCache[ch], start, end, true, false, ref idx);
                        totalCount += count;
                        lastSpikeCountIndices[ch] = idx;
                    }
                    continue;
                }
                // The first snapshot at or after start lies beyond it, so no snapshot gives a
                // difference and the cache is counted directly.
                foreach (var ch in activity[i].BurstingChannels)
                {
                    var idx = lastSpikeCountIndices[ch];
                    var count = GetActivityCount(spikeCache[ch], start, end, true, false, ref idx);
                    totalCount += count;
                    lastSpikeCountIndices[ch] = idx;

                }
            }

            return totalCount;
        }

        public override void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending)
        {

            // Snapshots earlier than the first pending timestamp are dropped, which assumes
            // pending is ordered by timestamp.
            if (pending.Count > 0)
                RemoveSpikeCountsFromCache(pending[0].Timestamp);

            // A copy is iterated, so snapshots built in this call never serve as references for
            // one another.
            var existingSpikeCounts = spikeCounts.ToList();
            // With no cached spikes, the value stays at long.MinValue and no pending entry is
            // skipped.
            var minUncountedSpikeTimestamp = long.MinValue;
            if (spikeCache.Values.Any(e => e.Count > 0))
            {
                minUncountedSpikeTimestamp = spikeCache.Values.Where(e => e.Count > 0).Select(e => e[0]).Min();
            }
            // Keyed by timestamp, so the channel loop fills one shared snapshot per pending
            // timestamp, one channel at a time.
            var spikeCountsNew = new Dictionary<long, CountAtTimeStamp>();

            //update spikeCache for pending
            foreach (var ch in spikeCache.Keys)
            {
                // Both cursors restart for each channel because every channel walks the whole
                // pending list.
                var spikeCountIndex = 0;
                var spikeIndex = 0;
                // This ensures that the end-count reads below find a value for every cached
                // channel.
                if (!spikeEndCount.SpikeCount.ContainsKey(ch))
                    spikeEndCount.SpikeCount.Add(ch, 0);

                for (var i = 0; i < pending.Count; i++)
                {

                    if (pending[i].Timestamp < minUncountedSpikeTimestamp) // skip if every spike would be 
                    {
                        if (spikeCountIndex < existingSpikeCounts.Count - 1) spikeCountIndex++; // counted multiple times.
                        continue;
                    }

                    if (existingSpikeCounts.Count == 0 // if spikeCounts is empty,
                        || pending[i].Timestamp > existingSpikeCounts.Last().TimeStamp) // or later than the last spike count,
                    {
                        //if not existing in spikeCountsNew -> insert current spike counts.
                        if (spikeCountsNew.Count == 0 || spikeCountsNew.Keys.Max() < pending[i].Timestamp)
                        {
                            // The first channel creates entries in ascending order; later channels
                            // find the maximum key not below their timestamp and reuse those
                            // entries.
                            InsertEarliestSpikeCountTimeStamp(pending[i].Timestamp, spikeCountsNew);
                        }

                        if (pending[i].Timestamp <= spikeEndCount.TimeStamp)
                        {
                            // count backwards.
                            var count = GetActivityCount(spikeCache[ch], pending[i].Timestamp, spikeEndCount.TimeStamp, true, true, ref spikeIndex);
                            // For example, an end total of 40 at 500 and 3 spikes counted between
                            // 450 and 500 give 37 at 450.
                            spikeCountsNew[pending[i].Timestamp].SpikeCount[ch] = spikeEndCount.SpikeCount[ch] - count;
                        }
                        else
                        {
                            // count forwards.
                            var count = GetActivityCount(spikeCache[ch], spikeEndCount.TimeStamp, pending[i].Timestamp, false, false, ref spikeIndex);
                            // Before any UpdateEndCount, the end timestamp is long.MinValue with
                            // total 0, so this counts every cached spike up to the pending
                            // timestamp.
                            spikeCountsNew[pending[i].Timestamp].SpikeCount[ch] = spikeEndCount.SpikeCount[ch] + count;
                        }
                    }
                    else if (pending[i].Timestamp >= existingSpikeCounts[spikeCountIndex].TimeStamp)
                    {
                        // Stops at the first existing snapshot at or after the pending timestamp.
                        for (; spikeCountIndex < existingSpikeCounts.Count && pending[i].Timestamp > existingSpikeCounts[spikeCountIndex].TimeStamp; spikeCountIndex++) ;

                        if (spikeCountIndex == existingSpikeCounts.Count)
                        {
                            spikeCountIndex--;
                        }
                        else if (pending[i].Timestamp == existingSpikeCounts[spikeCountIndex].TimeStamp) // already inserted: skip this channel/timestamp combo.
                        {
                            spikeCountIndex++;
                        }
                        else
                        {
                            // if not existing in spikeCountsNew -> insert current spike counts.
                            if (spikeCountsNew.Count == 0 || !spikeCountsNew.ContainsKey(pending[i].Timestamp))
                            {
                                // The ContainsKey check keeps Dictionary.Add from throwing when
                                // another channel already created this timestamp.
                                InsertEarliestSpikeCountTimeStamp(pending[i].Timestamp, spikeCountsNew);
                            }

                            var count = GetActivityCount(spikeCache[ch], pending[i].Timestamp, existingSpikeCounts[spikeCountIndex].TimeStamp, true, false, ref spikeIndex);
                            if (existingSpikeCounts[spikeCountIndex].SpikeCount.ContainsKey(ch))
                            {
                                // Works backwards from the next later snapshot: its running total
                                // minus the spikes between the two timestamps.
                                spikeCountsNew[pending[i].Timestamp].SpikeCount[ch] = existingSpikeCounts[spikeCountIndex].SpikeCount[ch] - count;
                            }
                            else
                            {
                                // That later snapshot holds no count for this channel, so this
                                // channel's value starts at zero here.
                                spikeCountsNew[pending[i].Timestamp].SpikeCount[ch] = 0;
                            }
                        }
                    }
                }
            }
            //add new spike counts.
            spikeCounts.AddRange(spikeCountsNew.Values);

            // Back-filled snapshots fall between existing ones, so the list is re-sorted for the
            // ordered scans in GetSpikeCount and RemoveSpikeCountsFromCache.
            spikeCounts = new List<CountAtTimeStamp>(spikeCounts.OrderBy(e => e.TimeStamp));
        }

        /// <summary>
        /// Creates a snapshot seeded with the most recent known totals, which the callers then
        /// overwrite channel by channel.
        /// </summary>
        private void InsertEarliestSpikeCountTimeStamp(long timeStamp, Dictionary<long, CountAtTimeStamp> spikeCountsDict)
        {
            var newSpikeCountsAtTimestamp = new CountAtTimeStamp(timeStamp);

            foreach (var ch in spikeCache.Keys)
            {
                // When new snapshots exist, the one with the latest timestamp seeds the values,
                // and channels it lacks are left out rather than set to zero.
                if (spikeCountsDict.Count > 0)
                {
                    var key = spikeCountsDict.Keys.Max();
                    if (spikeCountsDict[key].SpikeCount.ContainsKey(ch))
                    {
                        newSpikeCountsAtTimestamp.SpikeCount.Add(ch, spikeCountsDict[key].SpikeCount[ch]);
                    }
                    continue;
                }
                // Otherwise the newest stored snapshot supplies the value, and channels with no
                // earlier total start at 0.
                if (spikeCounts.Count > 0 && spikeCounts.Last().SpikeCount.ContainsKey(ch))
                {
                    newSpikeCountsAtTimestamp.SpikeCount.Add(ch, spikeCounts.Last().SpikeCount[ch]);
                    continue;
                }

                newSpikeCountsAtTimestamp.SpikeCount.Add(ch, 0);
            }

            // Add throws on a duplicate timestamp, which both callers prevent with their key
            // checks.
            spikeCountsDict.Add(newSpikeCountsAtTimestamp.TimeStamp, newSpikeCountsAtTimestamp);
        }


        /// <summary>
        /// Counts spikes that occur *after* spikeEnd..
        /// 
        /// Sets SpikeCount of spikeEnd to counted spikes.
        /// </summary>
        public override void UpdateEndCount()
        {
            if (spikeCache.Values.Any(e => e.Count > 0))
            {
                // The new end sits at the latest cached spike across all channels.
                var countTimestamp = new CountAtTimeStamp(spikeCache.Values.SelectMany(e => e).Max());

                foreach (var ch in spikeCache.Keys)
                {
                    // Only spikes after the old end are added; for example, an old end at 100 with
                    // total 5 and a cache of [90, 120, 130] gives 7. Spikes after the old end must
                    // still be cached here, or they are never added.
                    var countSinceOldEnd = spikeCache[ch].Count(e => e > spikeEndCount.TimeStamp);
                    if (spikeEndCount.SpikeCount.ContainsKey(ch))
                        countTimestamp.SpikeCount[ch] = spikeEndCount.SpikeCount[ch] + countSinceOldEnd;
                    else countTimestamp.SpikeCount[ch] = countSinceOldEnd;
                }
                // Replacing the whole object keeps the end timestamp and the per-channel totals
                // consistent with each other.
                spikeEndCount = countTimestamp;
            }
        }

        #region inner classes
        /// <summary>
        /// Class that represents all spike counts at a given point in time.
        /// </summary>
        private class CountAtTimeStamp
        {
            /// <summary>
            /// TimeStamp (e.g. offsetted by the Timelapse start).
            /// </summary>
            public long TimeStamp { get; }

            /// <summary>
            /// SpikeCount per Channel.
            /// </summary>
            public Dictionary<int, long> SpikeCount { get; }

            public CountAtTimeStamp(long timeStamp)
            {
                TimeStamp = timeStamp;
                SpikeCount = new Dictionary<int, long>();
            }
        }



        #endregion
    }
}
