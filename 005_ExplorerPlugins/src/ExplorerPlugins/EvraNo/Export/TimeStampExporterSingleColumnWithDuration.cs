using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Exports all timestamps and their durations in a single column.
    /// </summary>
    internal class TimeStampExporterSingleColumnWithDuration : TimeStampExporterSingleColumn
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="provider">The timestamp provider from which the timestamps are read.</param>
        public TimeStampExporterSingleColumnWithDuration(List<ITimestampProvider> provider) : base(provider)
        {
        }

        /// <summary>
        /// Formats the timestamp including its duration into a line in order to export it.
        /// </summary>
        /// <param name="timestamp">The timestamp that should be formatted.</param>
        /// <returns>A formatted timestamp.</returns>
        protected override string FormatTimestampLine(TimestampInfoWithIndex timestamp)
        {
            // Example line: "5\tA\t0". The duration is always written, including 0 for entries
            // without one, unlike the grouped exporter.
            return CreateTimestampString(timestamp.Timestamp) + Separator
                + timestampProviders[timestamp.ProviderIndex].Name + Separator
                + CreateDurationString(timestamp.Duration);
        }

        /// <summary>
        /// Creates the header for this export.
        /// </summary>
        /// <returns>A complete header string.</returns>
        protected override string GetHeaderLine()
        {
            string header = string.Empty;
            // These columns follow the order FormatTimestampLine writes.
            header += "Timestamp" + Separator +
                "Event Name" + Separator +
                "Duration";

            return header;
        }
    }
}
