using System.Collections.Generic;
using System.Linq;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Provides a sorted list of timestamps from a <see cref="IEnumerable{T}"/> item.
    /// </summary>
    internal class EnumerableTimestampProvider : ITimestampProvider
    {
        /// <summary>
        /// The next index that should be returned.
        /// </summary>
        private int nextIndex;
        /// <summary>
        /// A sorted list of timestamps.
        /// </summary>
        private List<TimestampInfo> sortedTimestamps;
        /// <summary>
        /// The name of the timestamp provider.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Determines if all timestamps were provided.
        /// </summary>
        public bool IsFinished => nextIndex >= sortedTimestamps.Count;
        /// <summary>
        /// Determins if a error occured during reading timestamps.
        /// </summary>
        public bool HasFailed => false;
        /// <summary>
        /// Get the error message.
        /// </summary>
        public string ErrorMessage => string.Empty;
        /// <summary>
        /// Determins if the events have a duration.
        /// </summary>
        public bool EventsHaveDuration { get; }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">The name of the timestam provider.</param>
        /// <param name="timestamps">The timestamps that should be used.</param>
        public EnumerableTimestampProvider(string name, IEnumerable<long> timestamps) :
            this(name, timestamps.Select(t => new TimestampInfo(t)))
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">The name of the timestam provider.</param>
        /// <param name="timestampInfo">The timestamps that should be used.</param>
        public EnumerableTimestampProvider(string name, IEnumerable<TimestampInfo> timestampInfo)
        {
            Name = name;

            // The input is copied into a private list, so the enumeration runs once here and later
            // changes to the source are not seen.
            sortedTimestamps = new List<TimestampInfo>(timestampInfo);
            // List.Sort is not stable, so entries with equal timestamps may come out in any order.
            sortedTimestamps.Sort(new TimestampInfoComparer());

            nextIndex = 0;

            // This is decided once over all entries: one positive duration makes the whole
            // provider report durations. Zero or negative durations alone, or empty input, give
            // false.
            EventsHaveDuration = sortedTimestamps.Any(x => x.Duration > 0);
        }

        /// <summary>
        /// Tries to get the next timestamp.
        /// </summary>
        /// <param name="nextTimestamp">A timestamp that defines the next timestamp.</param>
        /// <returns>True if a timestamp is provided. Otherwise <see langword="false"/>.</returns>
        public bool TryGetNext(out TimestampInfo nextTimestamp)
        {
            // The out value must be set on every path; it stays null when nothing is left.
            nextTimestamp = null;

            if (IsFinished)
            {
                return false;
            }

            // The post-increment returns the current entry and then advances, so IsFinished turns
            // true right after the last entry.
            nextTimestamp = sortedTimestamps[nextIndex++];

            return true;
        }
    }
}
