using System.Collections.Generic;
using System.Linq;
using System.Text;
using CaldaNor;
using static CaldaNor.ForeachHelper;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Exports timestamps with their duration in one column, grouped by event.
    /// </summary>
    internal class TimeStampExporterGroupedByColumnWithDuration : BaseTimeStampExporter
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="provider">The timestamp provider from which the timestamps are read.</param>
        public TimeStampExporterGroupedByColumnWithDuration(List<ITimestampProvider> provider) : base(provider)
        {
        }

        /// <summary>
        /// Gets the next line that will be exported.
        /// </summary>
        /// <returns>The next line. An empty string if no line is left.</returns>
        protected override string GetNextLine()
        {
            // The export ends only when every provider is finished.
            if (timestampProviders.All(x => x.IsFinished))
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            foreach (Item<ITimestampProvider> item in timestampProviders.WithIndex())
            {
                ITimestampProvider stream = item.Value;

                // Empty defaults keep the cell in place when the provider gives no value.
                string timestampString = string.Empty;
                string durationString = string.Empty;

                if (!stream.IsFinished && stream.TryGetNext(out TimestampInfo nextTimestamp))
                {
                    timestampString = CreateTimestampString(nextTimestamp.Timestamp);

                    if (stream.EventsHaveDuration)
                    {
                        durationString = CreateDurationString(nextTimestamp.Duration);
                    }
                }

                builder.Append(timestampString);

                // The duration column depends on EventsHaveDuration, not on whether a value was
                // read. A finished provider therefore still adds an empty duration cell, e.g.
                // "10\t5\t\t20".
                if (stream.EventsHaveDuration)
                {
                    builder.Append(Separator);
                    builder.Append(durationString);
                }

                if (!item.IsLast)
                {
                    builder.Append(Separator);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates the header for this export.
        /// </summary>
        /// <returns>A complete header string.</returns>
        protected override string GetHeaderLine()
        {
            string header = string.Empty;

            foreach (Item<ITimestampProvider> item in timestampProviders.WithIndex())
            {
                header += item.Value.Name;

                // This mirrors GetNextLine: a provider with durations gets two columns, "Name" and
                // "Name Duration".
                if (item.Value.EventsHaveDuration)
                {
                    header += Separator + item.Value.Name + " Duration";
                }

                if (!item.IsLast)
                {
                    header += Separator;
                }
            }

            return header;
        }
    }
}
