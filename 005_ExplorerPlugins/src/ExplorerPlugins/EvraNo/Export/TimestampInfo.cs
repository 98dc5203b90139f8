using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Contains information of a timestamp.
    /// </summary>
    internal class TimestampInfo
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="timestamp">The timestamp value.</param>
        /// <param name="duration">The duration value.</param>
        public TimestampInfo(long timestamp, long duration = 0)
        {
            Timestamp = timestamp;
            // Duration defaults to 0, which EnumerableTimestampProvider counts as no duration.
            Duration = duration;
        }

        /// <summary>
        /// The timestamp value.
        /// </summary>
        public long Timestamp { get; }

        /// <summary>
        /// The duration value.
        /// </summary>
        public long Duration { get; }
    }

    /// <summary>
    /// Compares two timestamp infos.
    /// </summary>
    internal class TimestampInfoComparer : IComparer<TimestampInfo>
    {
        /// <summary>
        /// Compares two timestamp infos.
        /// </summary>
        /// <param name="x">The first timestamp.</param>
        /// <param name="y">The second timestamp.</param>
        /// <returns>
        /// Value &lt; 0 if x is smaller than y.
        /// Value = 0 if x is equal to y.
        /// Value &gt; 0 if x is bigger than y.
        /// </returns>
        public int Compare(TimestampInfo x, TimestampInfo y)
        {
            // CompareTo avoids the overflow that subtracting far-apart long values could cause. A
            // null argument throws here.
            return x.Timestamp.CompareTo(y.Timestamp);
        }
    }
}
