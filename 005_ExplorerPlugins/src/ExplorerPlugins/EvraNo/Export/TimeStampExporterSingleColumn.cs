using System.Collections.Generic;
using C5;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Exports all timestamps in a single column.
    /// </summary>
    internal class TimeStampExporterSingleColumn : BaseTimeStampExporter
    {
        /// <summary>
        /// A <see cref="IPriorityQueue{T}"/> that contains the next timestamp for each stream.
        /// <remarks>
        /// It sorts the streams from smallest (most left) to large (most right) timestamp. 
        /// </remarks>
        /// </summary>
        private IPriorityQueue<TimestampInfoWithIndex> priorityQueue;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="provider">The timestamp provider from which the timestamps are read.</param>
        public TimeStampExporterSingleColumn(List<ITimestampProvider> provider) : base(provider)
        {
            // The heap may hold several entries with equal timestamps; their order among each
            // other is not defined.
            priorityQueue = new IntervalHeap<TimestampInfoWithIndex>(new TimeStampComparer());

            // The heap is primed with the first timestamp of each provider, so providers are
            // already read when the exporter is constructed, before Export runs.
            for (int i = 0; i < provider.Count; i++)
            {
                AddNextTimestampFromProvider(i);
            }
        }

        /// <summary>
        /// Reads the next timestamp from the provider and adds it to the queue.
        /// </summary>
        /// <param name="providerIndex">The index of the timestamp provider where the next timestamp should be read from.</param>
        private void AddNextTimestampFromProvider(int providerIndex)
        {
            // A provider that returns false never gets an entry again, so the heap holds at most
            // one entry per provider.
            ITimestampProvider provider = timestampProviders[providerIndex];

            // No timestamp available. The timestamp provider is finished or failed.
            if (!provider.TryGetNext(out TimestampInfo timestamp))
            {
                return;
            }

            // The provider index is kept so the next value can be read from the same provider once
            // this one is taken.
            TimestampInfoWithIndex timestampWithIndex = new TimestampInfoWithIndex(timestamp, providerIndex);

            priorityQueue.Add(timestampWithIndex);
        }

        /// <summary>
        /// Gets the next smallest timestamp from the queue.
        /// </summary>
        /// <returns>
        /// The <see cref="TimestampInfoWithIndex"/> that represents the next smallest timestamp.
        /// </returns>
        private TimestampInfoWithIndex GetNextSmallestTimestamp()
        {
            // Returns and remove the smallest timestamp from the queue.
            return priorityQueue.DeleteMin();
        }

        /// <summary>
        /// Gets the next line that will be exported.
        /// </summary>
        /// <returns>The next line. An empty string if no line is left.</returns>
        protected override string GetNextLine()
        {
            // An empty heap gives an empty string, which is the end signal for Export.
            string nextLine = string.Empty;

            if (priorityQueue.Count > 0)
            {
                TimestampInfoWithIndex nextSmallestTimestamp = GetNextSmallestTimestamp();
                nextLine = FormatTimestampLine(nextSmallestTimestamp);

                // The heap is refilled only from the provider just taken, which merges the
                // providers by timestamp. The output is globally sorted only if each provider
                // delivers ascending timestamps. Example: A gives 5, 20 and B gives 10; the lines
                // are 5 A, 10 B, 20 A.
                AddNextTimestampFromProvider(nextSmallestTimestamp.ProviderIndex);
            }

            return nextLine;
        }

        /// <summary>
        /// Formats the timestamp into a line in order to export it.
        /// </summary>
        /// <param name="timestamp">The timestamp that should be formatted.</param>
        /// <returns>A formatted timestamp.</returns>
        protected virtual string FormatTimestampLine(TimestampInfoWithIndex timestamp)
        {
            // The line format is "<timestamp>\t<provider name>", e.g. "5\tA".
            return CreateTimestampString(timestamp.Timestamp) + Separator +
                timestampProviders[timestamp.ProviderIndex].Name;
        }

        /// <summary>
        /// Creates the header for this export.
        /// </summary>
        /// <returns>A complete header string.</returns>
        protected override string GetHeaderLine()
        {
            string header = string.Empty;
            header += "Timestamp" + Separator +
                "Event Name";

            return header;
        }

        /// <summary>
        /// A timestamp with the index of the timestamp provider from where the timestamp was read from.
        /// <remarks>
        /// This must be stored in order to read the next timestamp from the provider.
        /// </remarks>
        /// </summary>
        protected class TimestampInfoWithIndex : TimestampInfo
        {
            /// <summary>
            /// The index of the timestamp provider from where this timestamp was read from.
            /// </summary>
            public int ProviderIndex { get; }

            /// <summary>
            /// Creates a new instance of this class.
            /// </summary>
            /// <param name="originalInfo">The original timestamp info that should extend with the provider index.</param>
            /// <param name="providerIndex">The index of the timestamp provider from where this timestamp was read from.</param>
            public TimestampInfoWithIndex(TimestampInfo originalInfo, int providerIndex) : base(originalInfo.Timestamp, originalInfo.Duration)
            {
                // Timestamp and duration are copied into the new object; the original info is not
                // kept.
                ProviderIndex = providerIndex;
            }
        }

        /// <summary>
        /// Compares two timestamps and determines which is smaller.
        /// </summary>
        private class TimeStampComparer : IComparer<TimestampInfoWithIndex>
        {
            /// <summary>
            /// Determines which timestamp is smaller than the other.
            /// </summary>
            /// <param name="x">The first timestamp info.</param>
            /// <param name="y">The second timestamp info.</param>
            /// <returns></returns>
            public int Compare(TimestampInfoWithIndex x, TimestampInfoWithIndex y)
            {
                // Only timestamps are compared; Duration and ProviderIndex do not break ties.
                return x.Timestamp.CompareTo(y.Timestamp);
            }
        }
    }
}
