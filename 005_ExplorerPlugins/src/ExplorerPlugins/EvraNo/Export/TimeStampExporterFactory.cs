using System;
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Creates an exporter depending on the excpect export layout.
    /// </summary>
    internal static class TimeStampExporterFactory
    {
        /// <summary>
        /// Creates a new exporter depending on the settings and the timestamp providers.
        /// </summary>
        /// <param name="settings">The export settings. Determines which exporter should be created.</param>
        /// <param name="timestampProviders">The timestamp providers.</param>
        /// <returns>A new exporter object.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static BaseTimeStampExporter CreateTimeStampExporter(ExportSettings settings, List<ITimestampProvider> timestampProviders)
        {
            // The layout picks the exporter family and ExportDuration picks the variant, giving
            // four exporters in all.
            switch (settings.ExportColumnLayout)
            {
                // The provider list is passed on as is and the exporter keeps this same instance.
                // The single-column exporter already reads the first timestamp of every provider
                // in its constructor.
                case enExportColumnLayout.SingleColumn: return CreateSingleColumnExporter(settings, timestampProviders);
                case enExportColumnLayout.GroupedByEvent: return CreateGroupedByExporter(settings, timestampProviders);

                default:
                    // Any value not listed, including one outside the defined enum range, throws
                    // rather than falling back to a default layout.
                    throw new ArgumentOutOfRangeException(nameof(settings.ExportColumnLayout), settings.ExportColumnLayout, null);
            }
        }

        /// <summary>
        /// Creates a new exporter depending on the settings and the timestamp providers.
        /// </summary>
        /// <param name="settings">The export settings. Determines which exporter should be created.</param>
        /// <param name="timestampProviders">The timestamp providers.</param>
        /// <returns>A new exporter object.</returns>
        private static BaseTimeStampExporter CreateSingleColumnExporter(ExportSettings settings, List<ITimestampProvider> timestampProviders)
        {
            switch (settings.ExportDuration)
            {
                case enExportEventDuration.Off: return new TimeStampExporterSingleColumn(timestampProviders);
                case enExportEventDuration.Duration: return new TimeStampExporterSingleColumnWithDuration(timestampProviders);

                default:
                    throw new ArgumentOutOfRangeException(nameof(settings.ExportDuration), settings.ExportDuration, null);
            }
        }

        /// <summary>
        /// Creates a new exporter depending on the settings and the timestamp providers.
        /// </summary>
        /// <param name="settings">The export settings. Determines which exporter should be created.</param>
        /// <param name="timestampProviders">The timestamp providers.</param>
        /// <returns>A new exporter object.</returns>
        private static BaseTimeStampExporter CreateGroupedByExporter(ExportSettings settings, List<ITimestampProvider> timestampProviders)
        {
            switch (settings.ExportDuration)
            {
                case enExportEventDuration.Off: return new TimeStampExporterGroupedByColumnStartStop(timestampProviders);
                // This exporter adds a duration column only for providers whose EventsHaveDuration
                // is true.
                case enExportEventDuration.Duration: return new TimeStampExporterGroupedByColumnWithDuration(timestampProviders);

                default:
                    throw new ArgumentOutOfRangeException(nameof(settings.ExportDuration), settings.ExportDuration, null);
            }
        }
    }
}
