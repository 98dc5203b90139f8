using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Creates the timestamp providers of an export (events, spike timestamps, cutouts) and writes them
    /// with the exporter the <see cref="ExportSettings"/> select.
    /// </summary>
    internal static class ExportHandler {
        /// <summary>
        /// Writes the timestamps of all providers into the writer.
        /// </summary>
        public static Task<ResultTuple> ExportAsync(TextWriter writer, ExportSettings settings, List<ITimestampProvider> providers) {
            BaseTimeStampExporter exporter = TimeStampExporterFactory.CreateTimeStampExporter(settings, providers);
            return exporter.ExportAsync(writer);
        }

        /// <summary>
        /// One provider per event the user has not hidden. With <see cref="enExportEventDuration.Duration"/> the
        /// events carry their duration; otherwise the stop times of events with a duration get a provider of their own.
        /// </summary>
        public static List<ITimestampProvider> CreateEventData(IEnumerable<IEventDataWrapper> events, ExportSettings settings) {
            var providers = new List<ITimestampProvider>();

            // Events hidden by the user produce no provider at all.
            foreach (IEventDataWrapper eventData in events.Where(x => !x.HiddenByUser)) {
                if (settings.ExportDuration == enExportEventDuration.Duration) {
                    providers.Add(new EnumerableTimestampProvider(eventData.Name, eventData.Events.Select(x => new TimestampInfo(x.Start, x.Duration))));
                } else {
                    providers.Add(new EnumerableTimestampProvider(eventData.Name, eventData.Events.Select(x => x.Start)));
                    // The stop column is written only if some event has a positive duration. A
                    // list of point events gets a start column only.
                    if (eventData.Events.Any(x => x.Duration > 0)) {
                        providers.Add(new EnumerableTimestampProvider(eventData.Name + " Stop", eventData.Events.Select(x => x.Stop)));
                    }
                }
            }

            return providers;
        }

        /// <summary>
        /// One provider per selected channel of the selected array, reading the time stamp stream.
        /// </summary>
        public static List<ITimestampProvider> CreateTimestampData(IJobQueue jobQueue, IStreamSettings settings) {
            return CreateStreamData(settings, (name, id) => new TimestampStreamTimestampProvider(name, jobQueue, id));
        }

        /// <summary>
        /// One provider per selected channel of the selected array, reading the time stamps of the cutouts.
        /// </summary>
        public static List<ITimestampProvider> CreateCutoutTimestampData(IJobQueue jobQueue, IStreamSettings settings) {
            return CreateStreamData(settings, (name, id) => new CutoutStreamTimestampProvider(name, jobQueue, id));
        }

        /// <summary>
        /// One provider per selected channel of the selected array, named after its electrode, on the channel's stream entity.
        /// </summary>
        private static List<ITimestampProvider> CreateStreamData(IStreamSettings settings, Func<string, StreamEntityID, ITimestampProvider> createProvider) {
            // One provider per selected channel of the selected array, in the selection order. The
            // entity ID can differ from the hardware ID.
            return settings.GetSelectedChannelIDsForSelectedArray()
                .Select(id => createProvider(settings.GetNameForElectrodeHardwareID(id), new StreamEntityID(settings.GetStreamGuid(), settings.GetEntityIDForHardwareID(id))))
                .ToList();
        }
    }
}
