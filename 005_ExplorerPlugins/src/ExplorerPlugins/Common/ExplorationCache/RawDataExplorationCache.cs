/*
 * Caches one analog stream in two forms: raw samples for a chosen time window, and a min/max
 * preview of the whole recording. GetData reloads the requested channels through the shared Reader
 * when the From/To window changes, and otherwise reads only the channels it lacks. The preview is
 * built once on a worker task with its own Reader, which walks every mapped channel chunk by chunk
 * and folds samples into per-channel Bucket objects. Each closed bucket becomes a
 * ResampleMinMaxPoint, and the points are grouped into gap-free segments.
 */
namespace ExplorerPlugins.Common.ExplorationCache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Branelor.RawDataFileIO;
    using Branelor.DataStream;

    using ExplorerPlugins.Common;
    using BranelorDisplayControls.Common;

    /// <summary>
    /// <see cref="ExplorationCache"/> implementation for raw data.
    /// </summary>
    /// <typeparam name="T">raw data type, e.g. int.</typeparam>
    public class RawDataExplorationCache<T> : ExplorationCache, IRawDataExplorationCache<T> where T : struct {

        /// <summary>
        /// Per channel ID, the sample arrays returned by the reader; the whole dictionary is
        /// replaced when the time window changes.
        /// </summary>
        private Dictionary<int, Dictionary<long, T[]>> data;

        /// <summary>
        /// Per channel ID, a list of contiguous preview segments; null until a preview run
        /// completes, which is also the signal to compute it.
        /// </summary>
        private Dictionary<int, List<ResampleMinMaxPoint<int>[]>> dataPreview;

        #region minMax Coding

        /// <summary>
        /// Accumulates the minimum and maximum of samples whose time keys fall within TickRange
        /// ticks of the first key added since the last Reset.
        /// </summary>
        internal sealed class Bucket {
            public int Minimum;
            public int Maximum;
            public long CurrentStartTick;
            public int CurrentBucketCount;

            public long CurrentToTick;
            public long TickRange;

            public bool Empty {
                get {
                    if (this.CurrentBucketCount > 0)
                        return false;
                    return true;
                }
            }

            public Bucket() {
                this.Reset();
                this.TickRange = 0;

                this.CurrentToTick = long.MinValue;
            }

            public void Reset() {
                this.CurrentStartTick = long.MinValue;
                this.CurrentBucketCount = 0;
                this.Minimum = int.MaxValue;
                this.Maximum = int.MinValue;
            }

            /// <summary>
            /// Returns false without changing state when key lies outside
            /// CurrentStartTick..CurrentStartTick+TickRange, so the caller must emit the bucket,
            /// Reset it and add the sample again; an empty bucket accepts any key and starts its
            /// range there.
            /// </summary>
            public bool Add(long key, int value) {
                if (!this.Empty) {
                    if ((this.CurrentStartTick <= key && key <= this.CurrentStartTick + this.TickRange)) {
                        // After the first value Minimum never exceeds Maximum, so one value cannot
                        // need both updates.
                        if (value < this.Minimum) this.Minimum = value;
                        else
                            if (value > this.Maximum) this.Maximum = value;
                    }
                    else
                        return false;
                }
                else {
                    this.CurrentStartTick = key;
                    this.Minimum = value;
                    this.Maximum = value;
                    this.CurrentBucketCount += 1;
                    return true;
                }
                this.CurrentBucketCount += 1;
                return true;
            }
        }




        #endregion

        public RawDataExplorationCache(Reader reader, string dataFile, System.Guid streamGuid, int recordingHeaderNumber = 0)
            : base(reader, dataFile, streamGuid, recordingHeaderNumber) {
            this.data = new Dictionary<int, Dictionary<long, T[]>>();
            this.dataPreview = null;
            this.ChannelToEntityMap = CreateChannelEntityMapping(reader, recordingHeaderNumber, streamGuid);
        }

        private static Dictionary<int, int> CreateChannelEntityMapping(Reader reader, int recordingHeaderNumber, System.Guid streamGuid) {
            if (reader.RecordingHdr.Count == 0) throw new System.InvalidOperationException("File does not contain a recording header");

            // Inverts the entity collection so the channel ID is the key and the entity key the
            // value; two entities with the same channel ID make ToDictionary throw.
            return reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities.GetItems().ToDictionary(item => item.Value.ID, item => item.Key);
        }

        /// <summary>
        /// Get data for the given channels[ID]. Attention: loads all channels into memory (!memory consuming).
        /// </summary>
        /// <param name="channels">list of channels IDs</param>
        /// <param name="from">start of time interval from which to gather data</param>
        /// <param name="to">end of time interval from which to gather data</param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from, long to) {
            // A changed window discards every cached channel, so the result holds only the
            // channels named in this call.
            if (this.From != from || this.To != to) {
                this.From = from;
                this.To = to;
                this.data = this.Reader.GetChannelData<T>(this.RecordingHeaderNumber, this.StreamGuid, channels, from, to);
            }
            else {
                // Selects requested channels not yet in data; with an unchanged window only these
                // are read and merged in.
                var cachedChannels = channels.Where(c => !this.data.ContainsKey(c));
                if (cachedChannels.Any()) { // new data is requested
                    foreach (var chData in this.Reader.GetChannelData<T>(this.RecordingHeaderNumber, this.StreamGuid, cachedChannels , from, to))
                        this.data[chData.Key] = chData.Value;
                }
            }
            // Returns the internal dictionary itself: adding channels later mutates it in place,
            // while a window change swaps in a new one.
            return this.data;
        }

        /// <summary>
        /// Retrieves channel data subsampled with MinMax.
        /// </summary>
        /// <param name="sampleCount">subsampled sample count per channel</param>
        /// <param name="dataFilePath">path to data file</param>
        /// <param name="recordingHeaderNumber">recording header number</param>
        /// <param name="streamGuid">guid of stream</param>
        /// <param name="channelToEntityMap">map of channel ID to entity id</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns></returns>
        private static Task<Dictionary<int, List<ResampleMinMaxPoint<int>[]>>> GetSubsampledChannelDataAsync(int sampleCount, string dataFilePath, int recordingHeaderNumber, Guid streamGuid, Dictionary<int, int> channelToEntityMap, CancellationToken cancellationToken) {
            // Runs on the thread pool with a separate Reader opened on the file, so the read
            // position set below is its own.
            return Task.Run(() => {
                var reader = new Reader();
                reader.FileOpen(dataFilePath);
                long end = reader.RecordingHdr[recordingHeaderNumber].Duration;

                var buckets = new Dictionary<int, Bucket>();
                var finalPreSampledData = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();
                var chunkPreSampledData = new Dictionary<int, List<ResampleMinMaxPoint<int>[]>>();
                var entities = reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities;
                var channelIDs = new HashSet<int>();
                var entityIDs = new HashSet<int>();
                var lastChunkStartTimes = new Dictionary<int, long>();

                foreach (var channel in channelToEntityMap) {
                    // Every bucket spans end/sampleCount ticks, e.g. a Duration of 1,000,000 and
                    // sampleCount 1000 give TickRange 1000; a sampleCount of zero throws
                    // DivideByZeroException.
                    var bucket = new Bucket { TickRange = (end / sampleCount) };
                    buckets[channel.Key] = bucket;
                    channelIDs.Add(channel.Key);
                    // Starting at long.MinValue sends the first chunk through the boundary branch,
                    // where the empty bucket and list emit nothing.
                    lastChunkStartTimes[channel.Key] = long.MinValue;
                    finalPreSampledData[channel.Key] = new List<ResampleMinMaxPoint<int>>();
                    chunkPreSampledData[channel.Key] = new List<ResampleMinMaxPoint<int>[]>();
                }

                reader.SetReaderPosition(recordingHeaderNumber, streamGuid);
                do {
                    // Cancellation is checked once per round over the channels and yields a null
                    // result instead of throwing.
                    if (cancellationToken.IsCancellationRequested) return null;
                    
                    foreach (var id in channelIDs) {
                        var ai = entities.GetItem(channelToEntityMap[id]);
                        var data = reader.ReadNextAnalog<int>(streamGuid, channelToEntityMap[id], 4);

                        // A null chunk marks the channel as finished, like a chunk flagged Last,
                        // but without a final flush.
                        if (data == null) {
                            entityIDs.Add(id);
                            continue;
                        }

                        // lastChunkStartTimes holds where the previous chunk ended; a chunk
                        // starting elsewhere is a gap, so the open bucket is flushed and the
                        // pending points become their own segment. E.g. a chunk at 5000 with 100
                        // samples and Tick 10 expects the next at 6000.
                        if (lastChunkStartTimes[id] != data.TimeStamp) {
                            var bucket = buckets[id];
                            if (!bucket.Empty) {
                                finalPreSampledData[id].Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                                bucket.Reset();
                            }
                            if (finalPreSampledData[id].Count > 0) {
                                chunkPreSampledData[id].Add(finalPreSampledData[id].ToArray());
                                finalPreSampledData[id].Clear();
                            }
                        }

                        for (int s = 0; s < data.Data.Length; ++s) {
                            // E.g. TimeStamp 5000, Tick 10 and s 3 give key 5030.
                            var key = data.TimeStamp + s * ai.Tick;
                            // A rejected sample closes the bucket as one point at its start tick
                            // and opens a new bucket at this key.
                            if (!buckets[id].Add(key, data.Data[s])) {
                                var bucket = buckets[id];
                                finalPreSampledData[id].Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                                bucket.Reset();
                                bucket.Add(key, data.Data[s]);
                            }
                        }
                        lastChunkStartTimes[id] = data.TimeStamp + (data.Data.Length) * ai.Tick;
                        // On the last chunk the open bucket and pending points are flushed so
                        // nothing is lost, and the channel is queued for removal.
                        if (data.Last) {
                            var bucket = buckets[id];
                            if (!bucket.Empty) {
                                finalPreSampledData[id].Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                                bucket.Reset();
                            }
                            if (finalPreSampledData[id].Count > 0) {
                                chunkPreSampledData[id].Add(finalPreSampledData[id].ToArray());
                                finalPreSampledData[id].Clear();
                            }
                            entityIDs.Add(id);
                            continue;
                        }
                    } // foreach channel id
                    // Finished channels are removed after the foreach, since a HashSet cannot
                    // change while being enumerated; the loop ends when none remain.
                    if (entityIDs.Count > 0) {
                        channelIDs.ExceptWith(entityIDs);
                        entityIDs.Clear();
                    }
                } while (channelIDs.Count > 0);

                return chunkPreSampledData;
            }); //end run task
        }


        /// <summary>
        /// sampleRange only matters on the call that builds the preview; the preview covers every
        /// mapped channel, so later calls for other channels reuse it at its first resolution.
        /// </summary>
        public async Task<List<ResampleMinMaxPoint<int>[]>> GetSubsampledChannelDataAsync(int channel, int sampleRange, CancellationToken cancellationToken, Action<int, List<ResampleMinMaxPoint<int>[]>> uiUpdateAction, TaskScheduler uiTaskScheduler) {
            // A cancelled run leaves dataPreview null, so the next call computes it again.
            if (this.dataPreview == null) {
                this.dataPreview = await GetSubsampledChannelDataAsync(sampleRange, this.DataFile, this.RecordingHeaderNumber, this.StreamGuid, this.ChannelToEntityMap, cancellationToken);
            }
            // Returns null both after cancellation and for a channel not in the map.
            if (this.dataPreview != null && this.dataPreview.ContainsKey(channel)) return this.dataPreview[channel];
            return null;
        }
    }
}
