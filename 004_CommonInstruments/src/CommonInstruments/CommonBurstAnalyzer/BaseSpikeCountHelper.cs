using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Provides methods to update and check spike counts within bursts
    /// </summary>
    internal abstract class BaseSpikeCountHelper
    {
        #region Functions

        /// <summary>
        /// Updates end spike count of previous activity
        /// </summary>
        public abstract void UpdateEndCount();

        /// <summary>
        /// Updates spike counts for pending activity
        /// </summary>
        /// <param name="pending"></param>
        public abstract void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending);

        /// <summary>
        /// Updates spike cache for pending activity
        /// </summary>
        public abstract void UpdateSpikeCache();

        /// <summary>
        /// Removes spike counts from cache that are before the earliest remaining burst
        /// </summary>
        /// <param name="earliestRemaining"></param>
        public abstract void RemoveSpikeCountsFromCache(long earliestRemaining);

        /// <summary>
        /// Removes timestamps from cache that are before the earliest remaining burst
        /// </summary>
        /// <param name="earliestRemaining"></param>
        public abstract void RemoveTimestampsFromCache(long earliestRemaining);

        public abstract void AddTimestamps(int channelID, TimeStamp[] timeStamps);

        /// <summary>
        /// Initializes spike counting state
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Gets spike count for a given channel between specified start and end time
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="activity"></param>
        /// <returns></returns>
        public abstract int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity);

        /// <summary>
        /// Gets number of timestamps between the given start and end values
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="startGreater"></param>
        /// <param name="predicate"></param>
        /// <param name="foundIndex"></param>
        /// <returns></returns>
        protected int GetActivityCount(List<long> activity, long index, long count, bool startGreater,
            bool predicate, ref int foundIndex)
        {
            // Runs at most once. An empty list, or no entry at or past the start, yields 0 and
            // leaves foundIndex unchanged.
            while (activity.Count != 0)
            {
                var foundPre = FindActivityIndex(activity, index, startGreater, foundIndex);

                if (foundPre < 0)
                {
                    break;
                }

                // Example with [10,20,30,40], from 20 and to 30. With startGreater the start is
                // index 1; predicate true ends at 3, giving 2 entries (20, 30). predicate false
                // ends at 2, giving 1 entry.
                var found = FindEqualOrSmaller(activity, count, predicate, foundPre);
                foundIndex = foundPre;
                return found - foundIndex;
            }

            return 0;
        }

        /// <summary>
        /// Gets end index of timestamps either up to and including or before the given value
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="eqOnly"></param>
        /// <param name="foundIndex"></param>
        /// <returns></returns>
        private int FindEqualOrSmaller(List<long> activity, long index, bool eqOnly, int foundIndex)
        {
            if (eqOnly)
            {
                return FindEqualOrSmallerEqual(activity, index, foundIndex);
            }

            return FindEqualOrSmallerFull(activity, index, foundIndex);
        }

        /// <summary>
        /// Gets index of first timestamp greater than the given value
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="greater"></param>
        /// <returns></returns>
        private int FindEqualOrSmallerEqual(List<long> activity, long index, int greater)
        {
            var last = activity.Last();
            int endCount;

            if (last > index)
            {
                // Because last > index, a match exists at or after the start position `greater`,
                // so FindIndex cannot return -1. When nothing is larger, Count makes the end
                // exclusive of all entries.
                endCount = activity.FindIndex(greater, r => r > index);
            }
            else
            {
                endCount = activity.Count;
            }

            endCount = Math.Min(activity.Count, endCount);

            return endCount;
        }

        /// <summary>
        /// Gets index of first timestamp equal to or greater than the given value
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="greater"></param>
        /// <returns></returns>
        private int FindEqualOrSmallerFull(List<long> activity, long index, int greater)
        {
            var last = activity.Last();
            int endCount;

            if (last >= index)
            {
                // Same as above, but an entry equal to index ends the range, so it is excluded.
                endCount = activity.FindIndex(greater, r => r >= index);
            }
            else
            {
                endCount = activity.Count;
            }

            endCount = Math.Min(activity.Count, endCount);

            return endCount;
        }

        /// <summary>
        /// Finds either smaller or greater activity by index
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="startGreater"></param>
        /// <param name="foundIndex"></param>
        /// <returns></returns>
        private int FindActivityIndex(List<long> activity, long index, bool startGreater, int foundIndex)
        {
            if (startGreater)
            {
                return FindSmallerActivityIndex(activity, index, foundIndex);
            }

            return FindGreaterActivityIndex(activity, index, foundIndex);
        }

        /// <summary>
        /// Finds index of first timestamp equal to or greater than the given value, starting the search at the given position
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        private int FindSmallerActivityIndex(List<long> activity, long index, int startAt)
        {
            // The hint may be stale after cache entries were removed, so an out-of-range hint
            // restarts at 0.
            if (startAt >= activity.Count)
            {
                startAt = 0;
            }

            var foundTest = activity[startAt];
            int foundIndex = startAt;

            // Checked before the hint, so the result is 0 whenever the first entry already
            // qualifies.
            if (activity[0] >= index)
            {
                foundIndex = 0;
                return foundIndex;
            }

            if (foundTest < index)
            {
                // Forward scan from the hint. It returns -1 when no entry is >= index, which
                // GetActivityCount treats as an empty range.
                foundIndex = activity.FindIndex(startAt, at => at >= index);
                return foundIndex;
            }

            // The hint is at or past index, so the search walks back to the first qualifying
            // entry.
            while (foundTest >= index && foundIndex > 0)
            {
                foundIndex--;
                foundTest = activity[foundIndex];
            }

            // activity[0] < index is known here, so stopping at 0 still moves one step forward to
            // the first entry >= index.
            if (foundIndex > 0 || foundTest < index)
            {
                foundIndex++;
            }

            return foundIndex;
        }

        /// <summary>
        /// Finds index of first timestamp greater than the given value, starting the search at the given position
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="index"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        private int FindGreaterActivityIndex(List<long> activity, long index, int startAt)
        {
            if (startAt >= activity.Count)
            {
                startAt = 0;
            }

            var foundTest = activity[startAt];
            int foundIndex;

            if (activity[0] > index)
            {
                foundIndex = 0;
            }
            else if (foundTest <= index)
            {
                // Returns -1 when every entry is <= index.
                foundIndex = activity.FindIndex(startAt, at => at > index);
            }
            else
            {
                foundIndex = startAt;

                while (foundTest > index && foundIndex > 0)
                {
                    foundIndex--;
                    foundTest = activity[foundIndex];
                }

                // The walk stops on the last entry <= index (activity[0] is <= index in this
                // branch), so the next position is the first entry > index.
                foundIndex++;
            }

            return foundIndex;
        }


        #endregion Functions
    }
}
