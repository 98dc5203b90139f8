using Branelor.MathTools.Statistics;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// Caches segments from a recording.
    /// </summary>
    public class SegmentExplorationCache<T> : ExplorationCache, ISegmentExplorationCache<T> where T : struct
    {
        // Maps sourceChannelEntityIDs until MeaService (CyvoMex-MeaLib) FileBased mode not supports
        //  SiSegmentStreamDescription.SourceChannels. Stores (chosen channel to) segment ids
        //  => <int (channel id), List<DataSegment>>
        //  Entity ids are used in MeaService to read data, while channel ids are commonly used
        //  inside the Explorer and visualized accordingly  
        private Dictionary<int, List<DataSegment<T>>> segments;
        private Dictionary<int, TimeStamp[]> tsPreview;
        private int typeSize;

        public SegmentExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0)
            : base(reader, dataFile, streamGuid, recordingHeaderNumber)
        {
            this.segments = new Dictionary<int, List<DataSegment<T>>>();
            // Null means the histograms have not been computed yet.
            this.tsPreview = null;
            ChannelToEntityMap = maptmp(reader, recordingHeaderNumber, streamGuid);
            this.typeSize = TypeHelper.SizeOf(typeof(T));
        }


        

        /// <summary>
        /// Keys are the ID of each entity's first source channel, and values are the entity key.
        /// Two entities sharing that ID make ToDictionary throw. An entity without source channels
        /// makes First throw.
        /// </summary>
        private static Dictionary<int, int> maptmp(Reader reader, int chosenRecHdrIdx, Guid sStreamGuid)
        {
            if (sStreamGuid != Guid.Empty &&
                reader.RecordingHdr.Count > 0)
                return reader.RecordingHdr[chosenRecHdrIdx].SegmentStreams[sStreamGuid].Entities.GetItems()
                    .ToDictionary(kv => kv.Value.SourceChannels.First().Value.ID, kv => kv.Key);
            // An empty stream guid or a file without recording headers gives an empty map.
            return new Dictionary<int, int>();
        }

        public Dictionary<int, List<DataSegment<T>>> GetSegments(IEnumerable<int> channels, long from, long to)
        {
            // A call with the same window as the previous one reuses the cache and only reads
            // channels not yet cached. Any other window goes to the else branch, which replaces
            // the whole cache.
            if (this.From == from &&
                this.To == to)
            {
                foreach (var channel in channels.Where(ch => !this.segments.ContainsKey(ch)))
                {
                    // In this branch a channel missing from ChannelToEntityMap throws from the
                    // dictionary indexer.
                    var entityId = ChannelToEntityMap[channel];
                    // The list is created before positioning, so a channel whose position cannot
                    // be set is cached as empty and is not read again for this window.
                    this.segments[channel] = new List<DataSegment<T>>();
                    if (!Reader.SetReaderPosition(RecordingHeaderNumber, StreamGuid, ChannelToEntityMap[channel], from))
                        continue;

                    while (true)
                    {
                        var segm = Reader.ReadNextSegment<T>(StreamGuid, entityId, typeSize);
                        // The first segment after the window end is read but not stored. A segment
                        // stamped exactly at to is kept.
                        if (to < segm.TimeStamp)
                            break;
                        this.segments[channel].Add(segm);
                        if (segm.Last)
                            break;
                    }
                }
            }
            else
            {
                this.From = from;
                this.To = to;

                var allSegs = new Dictionary<int, List<DataSegment<T>>>();
                var notFoundChannels = new HashSet<int>(); 
                var completedChannels = new HashSet<int>();
                foreach (var ch in channels)
                {
                    allSegs[ch] = new List<DataSegment<T>>();
                    // Channels that are unmapped or cannot be positioned keep an empty list and
                    // are never read.
                    if (ChannelToEntityMap.ContainsKey(ch)
                        && Reader.SetReaderPosition(RecordingHeaderNumber, StreamGuid, ChannelToEntityMap[ch], from))
                        notFoundChannels.Add(ch);
                }
                // Channels are read in turns, one segment per channel per pass, until each has
                // passed the window end or reached its last segment.
                while (notFoundChannels.Count > 0)
                {
                    foreach (int channel in notFoundChannels)
                    {
                        var entityId = ChannelToEntityMap[channel];
                        var segm = Reader.ReadNextSegment<T>(StreamGuid, entityId, typeSize);
                        if (to < segm.TimeStamp)
                            completedChannels.Add(channel);
                        else
                        {
                            allSegs[channel].Add(segm);
                            if (segm.Last)
                                completedChannels.Add(channel);
                        }
                    }

                    // Completed channels are removed after the foreach, because changing a HashSet
                    // while enumerating it throws InvalidOperationException.
                    if (0 < completedChannels.Count)
                    {
                        notFoundChannels.ExceptWith(completedChannels);
                        completedChannels.Clear();
                    }
                }
                // Channels cached for the old window and not requested now are dropped.
                this.segments = allSegs;
            }
            var result = new Dictionary<int, List<DataSegment<T>>>();
            foreach (var ch in channels)
            {
                if (!this.segments.ContainsKey(ch))
                    throw new ChannelNotFoundException();

                // The cached list instances are returned, not copies, so changing them changes the
                // cache.
                result.Add(ch, this.segments[ch]);
            }

            return result;
        }



        private static Dictionary<int, TimeStamp[]> tsFromSegments(Dictionary<int, List<DataSegment<T>>> segments)
        {
            var tsPrev = new Dictionary<int, TimeStamp[]>();
            foreach (var kv in segments)
                tsPrev[kv.Key] = kv.Value.Select(s => new TimeStamp(s.TimeStamp, s.Tag)).ToArray();
            return tsPrev;
        }

        public Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long from, long to)
        {
            return tsFromSegments(GetSegments(channels, from, to));
        }

        /// <summary>
        /// Reads the recording data of this cache
        /// and accumulates the amount of events across
        /// the identical point in time <paramref name="upperBound" /> or <paramref name="lowerBound" />
        /// into a histogram.
        /// If the recording is read during this, changes in the dataFile cause undefined behavior!
        /// All data from 0-UpperBound is processed unless a <paramref name="lowerBound"/> is specified.
        /// </summary>
        /// <param name="countBuckets">Amount of target values the recording is aggregated to.</param>
        /// <param name="cancellationToken">Tell the operation when cancellation is meant to be performed. </param>
        /// <param name="lowerBound">Start at data with this timestamp in µs.
        ///     The default value (-1) means to start at beginning of data.</param>
        /// <param name="upperBound">End at data with this timestamp in µs.
        ///     The default value is the length of the data file.</param>
        /// <returns>Histograms in [event_count/ms] for each loaded channel/unit.</returns>
        /// <exception cref="TaskCanceledException"></exception>
        public async Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(int countBuckets, CancellationToken cancellationToken, long? lowerBound, long? upperBound)
        {
            // Computed only once. Later calls return the first result, whatever countBuckets or
            // bounds they pass. A cancelled run yields null, so the next call computes again.
            if (tsPreview == null)
                tsPreview = await tsHistograms(countBuckets, DataFile, RecordingHeaderNumber, StreamGuid, ChannelToEntityMap, cancellationToken, lowerBound, upperBound);
            return tsPreview;
        }

        /// <summary>
        /// Creates a task for reading the recording data in <paramref name="dataFilePath"/> 
        /// and accumulates the amount of events across
        /// the identical point in time <paramref name="upperBound" /> or <paramref name="lowerBound" />
        /// into a histogram.
        /// If the recording is read during this, changes in the dataFile cause undefined behavior!
        /// All data from 0-UpperBound is processed unless a <paramref name="lowerBound"/> is specified.
        /// </summary>
        /// <param name="countBuckets">Amount of target values the recording is aggregated to.</param>
        /// <param name="dataFilePath">Path to meaRecording</param>
        /// <param name="recordingHeaderNumber">Internal id of loaded recording in file.</param>
        /// <param name="streamGuid">Internal id of recording channel.</param>
        /// <param name="channelToEntityMap">Map for resolving channels to file stream's internal id.</param>
        /// <param name="cancellationToken">Tell the operation when cancellation is meant to be performed. </param>
        /// <param name="lowerBound">Start at data with this timestamp in µs.
        ///     The default value (-1) means to start at beginning of data.
        ///     Measured in µs.</param>
        /// <param name="upperBound">End at data with this timestamp in µs.
        ///     The default value is the length of the data file.
        ///     Measured in µs.</param>
        /// <returns>Histograms in [#events/ms] for each loaded channel/unit.</returns>
        /// <exception cref="TaskCanceledException"></exception>
        /// <see cref="RawTimestampExplorationCache.GetTsHistogramsAsync(int, System.Threading.CancellationToken, long?, long?)"/>
        private static Task<Dictionary<int, TimeStamp[]>> tsHistograms(int countBuckets, string dataFilePath, int recordingHeaderNumber,
            Guid streamGuid, Dictionary<int, int> channelToEntityMap, CancellationToken cancellationToken,
            long? lowerBound = null, long? upperBound = null)
        {
            // Uses its own Reader on the file, so this run does not move the shared Reader that
            // GetSegments reads from.
            return Task.Run(() =>
            {
                var reader = new Reader();
                var typeSize = TypeHelper.SizeOf(typeof(T));
                reader.FileOpen(dataFilePath);

                if (lowerBound == null)
                    lowerBound = -1;
                if (upperBound == null)
                    upperBound = reader.RecordingHdr[recordingHeaderNumber].Duration;

                var records = new HashSet<int>();
                var completedRecords = new HashSet<int>();
                var result = new Dictionary<int, TimeStamp[]>();
                var histos = new Dictionary<int, Histogram>();
                foreach (var ch in channelToEntityMap)
                {
                    histos.Add(ch.Key, new Histogram(countBuckets, lowerBound.Value, upperBound.Value));
                    records.Add(ch.Key);
                }
                // Reading starts at the beginning of the stream whatever lowerBound is. The bounds
                // are only passed to the histograms.
                reader.SetReaderPosition(recordingHeaderNumber, streamGuid);

                while (records.Count > 0)
                {
                    // Checked once per pass. On cancellation the file is closed and null is
                    // returned.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        reader.FileClose();
                        return null;
                    }

                    foreach (var ch in records)
                    {
                        var entityId = channelToEntityMap[ch];
                        DataSegment<T> segm = reader.ReadNextSegment<T>(streamGuid, entityId, typeSize);
                        if (segm != null)
                            histos[ch].AddData(segm.TimeStamp);
                        // A null segment ends that channel just like the last segment does.
                        if (segm == null || segm.Last)
                            completedRecords.Add(ch);
                    }

                    if (0 < completedRecords.Count)
                    {
                        records.ExceptWith(completedRecords);
                        completedRecords.Clear();
                    }
                }
                reader.FileClose();

                foreach (var rec in histos)
                {
                    var tempRes = rec.Value.GetBucketCounts();
                    // The bucket count is stored in the timestamp field with tag -1, so a count of
                    // 7 becomes TimeStamp(7, -1).
                    result[rec.Key] = tempRes.Select(c => new TimeStamp(c, -1)).ToArray();
                }

                return result;
            });
        }
    }
}
