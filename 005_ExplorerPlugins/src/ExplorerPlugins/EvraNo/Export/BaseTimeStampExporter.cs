using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Base class for all timestamp exporters.
    /// </summary>
    internal abstract class BaseTimeStampExporter
    {
        /// <summary>
        /// The export file format version.
        /// </summary>
        private static int Version = 1;

        /// <summary>
        /// The separator character.
        /// </summary>
        protected static string Separator = "\t";

        /// <summary>
        /// The comment character.
        /// </summary>
        private static string Comment = "#";

        /// <summary>
        /// The timestamp providers that are used during the export.
        /// </summary>
        protected List<ITimestampProvider> timestampProviders;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="timestampProvider">The timestamp provider.</param>
        protected BaseTimeStampExporter(List<ITimestampProvider> timestampProvider)
        {
            timestampProviders = timestampProvider;
        }

        /// <summary>
        /// Exports the timestamps into the <see cref="writer"/>.
        /// </summary>
        /// <param name="writer">The where the timestamps are exported to.</param>
        /// <returns>
        /// A <see cref="ResultTuple"/> that represents success or failure of the operation.
        /// A message can be provided for failed operations.
        /// </returns>
        public ResultTuple Export(TextWriter writer)
        {
            // The header is written before any provider is read, so it stays in the writer even
            // when the export later fails.
            string header = GetFileHeader();
            writer.WriteLine(header);

            while (true)
            {
                // The line is fetched before the failure check because stream providers set
                // HasFailed only while being read; checking first would miss a failure raised by
                // this read.
                string nextLine = GetNextLine();

                // A failure wins over an empty line, so a provider failing on its last read gives
                // a fail result. Lines already written stay in the writer.
                if (timestampProviders.Any(x => x.HasFailed))
                {
                    return ResultTuple.CreateFailTuple(GetErrorMessage());
                }

                // An empty string ends the export, so a derived class must not return one while
                // data is left.
                if (string.IsNullOrEmpty(nextLine))
                {
                    break;
                }

                writer.WriteLine(nextLine);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Exports the timestamps into the <see cref="writer"/> in an async way.
        /// </summary>
        /// <param name="writer">The where the timestamps are exported to.</param>
        /// <returns>
        /// A <see cref="ResultTuple"/> that represents success or failure of the operation.
        /// A message can be provided for failed operations.
        /// </returns>
        public async Task<ResultTuple> ExportAsync(TextWriter writer)
        {
            string header = GetFileHeader();
            await writer.WriteLineAsync(header);

            while (true)
            {
                // GetNextLine is synchronous, so a stream provider waiting for its job blocks
                // here; only the writes are awaited.
                string nextLine = GetNextLine();

                if (timestampProviders.Any(x => x.HasFailed))
                {
                    return ResultTuple.CreateFailTuple(GetErrorMessage());
                }

                if (string.IsNullOrEmpty(nextLine))
                {
                    break;
                }

                await writer.WriteLineAsync(nextLine);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Gets the error message if a any timestamp provider has failed.
        /// </summary>
        /// <returns>The error message of the failed timestamp provider.</returns>
        private string GetErrorMessage()
        {
            // Every failed provider is listed on its own line, e.g. "Error during export: "
            // followed by a new line and "Provider A: <message>".
            List<ITimestampProvider> failedProviders = timestampProviders.Where(x => x.HasFailed).ToList();
            string errorMessage = "Error during export: ";

            foreach (ITimestampProvider provider in failedProviders)
            {
                errorMessage += Environment.NewLine + "Provider " + provider.Name + ": " + provider.ErrorMessage;
            }

            return errorMessage;
        }

        /// <summary>
        /// Gets the next line that will be exported.
        /// </summary>
        /// <returns>The next line. An empty string if no line is left.</returns>
        protected abstract string GetNextLine();

        /// <summary>
        /// Creates the header for this export.
        /// </summary>
        /// <remarks>
        /// The derived class should append its header to the base string.
        /// </remarks>
        /// <returns>A complete header string.</returns>
        protected abstract string GetHeaderLine();

        /// <summary>
        /// Creates the header for this export.
        /// </summary>
        /// <returns>A complete header string.</returns>
        private string GetFileHeader()
        {
            StringBuilder builder = new StringBuilder();

            // Each preamble line starts with the comment character. The column line from
            // GetHeaderLine does not.
            builder.AppendLine(Comment + "SolneNor Analyzer Event Export");
            builder.AppendLine(Comment + "Version: " + Version);
            builder.AppendLine(Comment + "Time Unit: \u00b5s");

            string columnDescription = GetHeaderLine();
            // Append rather than AppendLine: Export writes the header with WriteLine, which adds
            // the last line break.
            builder.Append(columnDescription);

            return builder.ToString();
        }

        /// <summary>
        /// Creates a string representation of a single timestamp.
        /// </summary>
        /// <param name="timestamp">The timestamp that should be formatted.</param>
        /// <returns>A string representing the timestamp.</returns>
        protected string CreateTimestampString(long timestamp)
        {
            return timestamp.ToString();
        }

        /// <summary>
        /// Creates a string representation of a duration value.
        /// </summary>
        /// <param name="duration">The duration that should be formatted.</param>
        /// <returns>A string representing the duration.</returns>
        protected string CreateDurationString(long duration)
        {
            return duration.ToString();
        }
    }
}
