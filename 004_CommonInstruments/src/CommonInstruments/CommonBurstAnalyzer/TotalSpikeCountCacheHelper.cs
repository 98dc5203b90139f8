/*
 * Pools spike timestamps from all channels into one list and counts them without regard to
 * channel. AddTimestamps buffers a batch, UpdateSpikeCache sorts that batch and appends it to the
 * cache, and pending activity trims the spikes that come before it. Counts read only the cache, so
 * timestamps added since the last UpdateSpikeCache are left out.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    class TotalSpikeCountCacheHelper : BaseSpikeCountHelper
    {
        private readonly List<long> spikeCache = new List<long>();
        private readonly List<long> currentSpikes = new List<long>();

        #region overrides

        public override void UpdateEndCount()
        {
        }

        public override void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending)
        {
            if (pending.Count > 0)
            {
                // Relies on ascending order. With cache 10, 20, 30 and a first pending timestamp
                // of 25, index 1 is found, so 10 and 20 are removed and 30 is kept.
                int count = spikeCache.FindLastIndex(e => e < pending[0].Timestamp);
                if (count >= 0)
                {
                    spikeCache.RemoveRange(0, count + 1);
                }
            }
        }

        public override void UpdateSpikeCache()
        {
            spikeCache.AddRange(currentSpikes.OrderBy(e => e));
            currentSpikes.Clear();
        }

        public override void RemoveSpikeCountsFromCache(long earliestRemaining)
        {
        }

        public override void RemoveTimestampsFromCache(long earliestRemaining)
        {
        }

        public override void AddTimestamps(int channelID, TimeStamp[] timeStamps)
        {
            var longs = timeStamps.Select(e => e.Timestamp).ToList();
            currentSpikes.AddRange(longs);
        }

        public override void Reset()
        {
            spikeCache.Clear();
            currentSpikes.Clear();
        }

        public override int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity)
        {
            // The search begins at the start of the cache on every call.
            int index = 0;
            return GetActivityCount(spikeCache, from, to, true, false, ref index);
        }
        #endregion
    }
}
