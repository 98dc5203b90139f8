using Branelor.DataStream;
using Branelor.MathTools.Statistics;
using Branelor.RawDataFileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ExplorerPlugins.Common.ExplorationCache {
    public class TimestampExplorationCache : ExplorationCache, IExplorationCache, ITimestampExplorationCache {
        /// <summary>
        /// Keys are the ID of each entity's first source channel, and values are the entity keys.
        /// If two entities share that first channel ID, ToDictionary throws. An empty stream guid
        /// or a reader without recording headers gives an empty map, so every channel is then
        /// unknown.
        /// </summary>
        private static Dictionary<int, int> InitChannelToEntityMap(Reader reader, int recordingHeaderNumber, Guid streamGuid) {
            if (streamGuid == Guid.Empty) {
                return new Dictionary<int, int>();
            } else if (reader.RecordingHdr.Count > 0) {
                return reader
                    .RecordingHdr[recordingHeaderNumber]
                    .TimeStampStreams[streamGuid]
                    .Entities
                    .GetItems()
                    .ToDictionary(kvp => kvp.Value.SourceChannels.First().Value.ID, kvp => kvp.Key);
            } else {
                return new Dictionary<int, int>();
            }
        }

        /// <summary>
        /// Holds timestamps only for the range From to To; the channels in it vary with what has
        /// been requested.
        /// </summary>
        private Dictionary<int, TimeStamp[]> ts;
        /// <summary>
        /// Once set, this is returned on later calls whatever their bucket count or bounds; null
        /// means not computed yet.
        /// </summary>
        private Dictionary<int, TimeStamp[]> tsPreview;

        public TimestampExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0)
            : base(reader, dataFile, streamGuid, recordingHeaderNumber) {
            ts = new Dictionary<int, TimeStamp[]>();
            tsPreview = null;
            ChannelToEntityMap = InitChannelToEntityMap(reader, recordingHeaderNumber, streamGuid);
        }

        /// <summary>
        /// Retrieves timestamp data from the file for the given channels and time range while caching the read data.
        /// Throws a <see cref="ChannelNotFoundException"/> if a requested channel is not present in the recording.
        /// </summary>
        /// <param name="channels">The hardware ids of the channels to read.</param>
        /// <param name="from">The start time of the terrain to read [us].</param>
        /// <param name="to">The stop time of the terrain to read [us].</param>
        /// <returns>A dictionary with the hardware ids of the channels to read as keys and the timestamp data as values.</returns>
        public Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long from, long to) {
            // Get new data for all channels if the requested time range is not equal to the current time range in the cache
            // that means all data will be overwritten.
            if (from != From || to != To) {
                // Set time range to requested
                From = from;
                To = to;

                // Read the requested channels
                var newCache = new Dictionary<int, TimeStamp[]>();
                // Channels without a timestamp entity are skipped here and rejected below with
                // ChannelNotFoundException.
                foreach (var channel in channels) {
                    if (ChannelToEntityMap.ContainsKey(channel)) {
                        int entity = ChannelToEntityMap[channel];
                        newCache[channel] = Reader.GetTimeStamps(RecordingHeaderNumber, StreamGuid, entity, from, to);
                    }
                }
                // Replacing the whole dictionary drops channels cached for the old range, so their
                // data cannot be mixed with the new range.
                ts = newCache;
            } else {
                // Check which needs to be updated
                foreach (var channel in channels.Where(channel => !ts.ContainsKey(channel))) {
                    // Same range as before: only channels not cached yet are read; cached arrays
                    // are reused.
                    if (ChannelToEntityMap.ContainsKey(channel)) {
                        int entity = ChannelToEntityMap[channel];
                        ts[channel] = Reader.GetTimeStamps(RecordingHeaderNumber, StreamGuid, entity, from, to);
                    }
                }
            }

            // Only return the requested channels
            var ret = new Dictionary<int, TimeStamp[]>();
            // The first missing channel throws, so no partial result is returned. A channel listed
            // twice makes Add throw.
            foreach (var channel in channels) {
                if (!ts.ContainsKey(channel)) {
                    throw new ChannelNotFoundException();
                }
                ret.Add(channel, ts[channel]);
            }

            return ret;
        }

        /// <summary>
        /// Builds up histograms for all timestamp entities in the current exploration cache.
        /// </summary>
        /// <param name="countBuckets">The Number of desired buckets for the histograms</param>
        /// <param name="lowerBound">The start timestamp of the search domain, defaults to -1 if not set.</param>
        /// <param name="upperBound">The end timestamp of the search domain, defaults to the recording's duration if not set.</param>
        /// <param name="cancellationToken">Task cancelleation token</param>
        /// <returns>A ReadOnlyDictionary with the histogram counts, keys represent the channel ids in the cache.</returns>
        public async Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(
            int countBuckets,
            CancellationToken cancellationToken,
            long? lowerBound = null,
            long? upperBound = null) {
            if (tsPreview != null) {
                return tsPreview;
            }
            // Any failure yields null, and null is what tsPreview already holds, so the next call
            // computes again.
            try {
                var tsData = await GetTsHistogramDataAsync(
                    countBuckets,
                    DataFile,
                    RecordingHeaderNumber,
                    StreamGuid,
                    ChannelToEntityMap,
                    cancellationToken,
                    lowerBound,
                    upperBound);
                tsPreview = tsData;
                return tsPreview;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Runs on the thread pool with its own Reader on the file, so the cache's Reader position
        /// is not moved.
        /// </summary>
        private static Task<Dictionary<int, TimeStamp[]>> GetTsHistogramDataAsync(
            int countBuckets,
            string dataFilePath,
            int recordingHeaderNumber,
            Guid streamGuid,
            Dictionary<int, int> channelToTimestampEntityMap,
            CancellationToken cancellationToken,
            long? lowerBound = null,
            long? upperBound = null) {
            return Task.Run(() => {
                var reader = new Reader();
                reader.FileOpen(dataFilePath);

                if (!lowerBound.HasValue) {
                    lowerBound = -1L;
                }
                if (!upperBound.HasValue) {
                    // Without an upper bound, the histogram domain ends at the duration of the
                    // chosen recording header.
                    upperBound = reader.RecordingHdr[recordingHeaderNumber].Duration;
                }

                var openEntities = new HashSet<int>();
                var endReachedEntities = new HashSet<int>();
                var tsHistConcurrent = new Dictionary<int, TimeStamp[]>();
                var histograms = new Dictionary<int, Histogram>();

                foreach (var channel in channelToTimestampEntityMap) {
                    // All histograms share the same bucket count and bounds, so bucket i covers
                    // the same time span in every channel.
                    histograms[channel.Key] = new Histogram(countBuckets, (long)lowerBound, (long)upperBound);
                    openEntities.Add(channel.Key);
                }
                reader.SetReaderPosition(recordingHeaderNumber, streamGuid);

                // Reads one block per open entity on each pass. An entity closes when the reader
                // returns null or marks the block Last. An empty map skips the loop and returns an
                // empty dictionary.
                while (openEntities.Count > 0) {
                    // Cancellation is checked once per pass; the file is closed before returning
                    // null.
                    if (cancellationToken.IsCancellationRequested) {
                        reader.FileClose();
                        return null;
                    }
                    // Finished entities are collected apart because a HashSet cannot be changed
                    // while it is enumerated.
                    foreach (var channel in openEntities) {
                        var entityId = channelToTimestampEntityMap[channel];
                        var ts = reader.ReadNextTimeStamp(streamGuid, entityId);
                        if (ts != null) {
                            var timestamps = ts.TimeStamps.Select(t => t.Timestamp);
                            histograms[channel].AddData(timestamps);
                        }
                        if (ts == null || ts.Last) {
                            endReachedEntities.Add(channel);
                        }
                    }
                    if (endReachedEntities.Count > 0) {
                        openEntities.ExceptWith(endReachedEntities);
                        endReachedEntities.Clear();
                    }
                }

                foreach (var histogram in histograms) {
                    var counts = histogram.Value.GetBucketCounts();
                    // The array index is the bucket number; each count goes into the first
                    // TimeStamp argument, with -1 as the second.
                    tsHistConcurrent[histogram.Key] = counts.Select(c => new TimeStamp(c, -1)).ToArray();
                }

                reader.FileClose();
                return tsHistConcurrent;
            });
        }
    }
}
