using System;
using System.Linq;
using System.Threading;
using Branelor.RawDataFileIO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.DataStream;
using System.Threading.Tasks.Dataflow;
using BranelorDisplayControls.Common;
using Bucket = ExplorerPlugins.Common.ExplorationCache.RawDataExplorationCache<int>.Bucket;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// Represents a conccurent ExplorationCache for a raw data stream.
    /// </summary>
    /// <typeparam name="T">The raw data type (usually int or ushort).</typeparam>
    public class ConcurrentRawDataExplorationCache<T> : ExplorationCache, IRawDataExplorationCache<T> where T : struct
    {
        /// <summary>
        /// Holds the data for each channel.
        /// </summary>
        private Dictionary<int, Dictionary<long, T[]>> data;

        /// <summary>
        /// Holds temporary preview data for the observer.
        /// </summary>
        private Dictionary<int, List<ResampleMinMaxPoint<int>>> observerDataPreview;

        /// <summary>
        /// Holds the channel for which the preview data currently is or should be loading.
        /// </summary>
        private int currentPreviewChannel;

        /// <summary>
        /// Synchronizes access to the preview data.
        /// </summary>
        private readonly object previewLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentRawDataExplorationCache{T}"/> class.
        /// </summary>
        /// <param name="reader">The file reader.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="streamGuid">The stream guid.</param>
        /// <param name="recordingHeaderNumber">The recording header number (usually 0).</param>
        public ConcurrentRawDataExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0) : base(reader, dataFile, streamGuid, recordingHeaderNumber)
        {
            this.data = new Dictionary<int, Dictionary<long, T[]>>();
            // Null means no preview load has started. GetSubsampledChannelDataAsync starts reading
            // only while it is null.
            this.observerDataPreview = null;

            this.ChannelToEntityMap = BuildChannelToEntityMap(reader, recordingHeaderNumber, streamGuid);
            
            this.currentPreviewChannel = 0;
        }

        /// <summary>
        /// Builds a new entity id to channel id map for the given file reader, record header index and entity id.
        /// </summary>
        /// <param name="reader">The file reader.</param>
        /// <param name="recordingHeaderNumber">The recording header index.</param>
        /// <param name="streamGuid">The stream guid.</param>
        /// <returns>The entity id to channel id map.</returns>
        private static Dictionary<int, int> BuildChannelToEntityMap(Reader reader, int recordingHeaderNumber, Guid streamGuid)
        {
            // Only an empty header list is checked. An out-of-range recordingHeaderNumber fails in
            // the indexer below.
            if (reader.RecordingHdr.Count == 0)
            {
                throw new InvalidOperationException("File does not contain a recording header. Data cannot be loaded.");
            }

            var items = reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities.GetItems();

            // Keys are each entity's ID, and values are the item keys in the stream's entity
            // collection. ReadChunks passes those values to GetItem and ReadNextAnalog. A
            // duplicate ID throws ArgumentException.
            return items.ToDictionary(x => x.Value.ID, x => x.Key);
        }

        public Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from, long to)
        {
            // Only one time window is cached. A new from or to discards every cached channel and
            // keeps only the requested ones, while the same window reads just the channels not yet
            // cached.
            if (this.From != from || this.To != to)
            {
                this.From = from;
                this.To = to;

                this.data = this.Reader.GetChannelData<T>(this.RecordingHeaderNumber, this.StreamGuid, channels, from, to);
            }
            else
            {
                var newChannels = channels.Where(channel => !this.data.ContainsKey(channel));

                if (newChannels.Any())
                {
                    var channelData = this.Reader.GetChannelData<T>(this.RecordingHeaderNumber, this.StreamGuid, newChannels, from, to);

                    foreach (var c in channelData)
                    {
                        this.data[c.Key] = c.Value;
                    }
                }
            }

            var result = new Dictionary<int, Dictionary<long, T[]>>();

            // channels is enumerated several times, so it should be a materialized collection. A
            // channel the reader did not return throws ChannelNotFoundException, and a duplicate
            // channel throws ArgumentException from Add.
            foreach (var channel in channels)
            {
                if (!this.data.ContainsKey(channel))
                {
                    throw new ChannelNotFoundException();
                }

                result.Add(channel, this.data[channel]);
            }

            return result;
        }

        /// <summary>
        /// Handles the transformation of a data chunk to sub-sampled data under synchronized access to the bucket.
        /// </summary>
        /// <param name="bucket">The bucket for the channel.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="chunk">The data chunk.</param>
        /// <returns>The channels sub-sampled data.</returns>
        private static Tuple<int, List<ResampleMinMaxPoint<int>>> BuildChannelSubsampledData(Bucket bucket, int channel, Tuple<DataChunk<int>, long> chunk)
        {
            // Pack data into buckets
            var channelSubsampledData = new List<ResampleMinMaxPoint<int>>();

            // Close the pending bucket if this chunk does not continue the previous one.
            if (bucket.CurrentToTick != long.MinValue && bucket.CurrentToTick != chunk.Item1.TimeStamp && !bucket.Empty)
            {
                // bucket carries state across calls for its channel. That is sound only because
                // each channel's TransformBlock keeps the default parallelism of 1. A chunk that
                // does not start where the previous one ended flushes the pending point, so no
                // min/max spans a gap. CurrentToTick of long.MinValue means no chunk has been seen
                // yet.
                channelSubsampledData.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                bucket.Reset();
            }

            for (var i = 0; i < chunk.Item1.Data.Length; i++)
            {
                // For example, TimeStamp 1000 with tick 50 puts sample 3 at tick 1150.
                var currentTick = chunk.Item1.TimeStamp + i * chunk.Item2;

                if (!bucket.Add(currentTick, chunk.Item1.Data[i]))
                {
                    // When Add rejects a sample, the pending point is emitted and that sample
                    // opens the next bucket, so no sample is lost.
                    channelSubsampledData.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                    bucket.Reset();
                    bucket.Add(currentTick, chunk.Item1.Data[i]);                    
                }
            }                   

            // The final chunk flushes the partial bucket, so the tail of the recording is not
            // dropped.
            if (chunk.Item1.Last)
            {
                if (!bucket.Empty)
                {
                    channelSubsampledData.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum, bucket.Maximum));
                    bucket.Reset();
                }
            }

            // This is the end tick just past the last sample. TimeStamp 1000 with 4 samples at
            // tick 50 gives 1200, the TimeStamp at which a contiguous next chunk must start.
            bucket.CurrentToTick = chunk.Item1.TimeStamp + ((long)chunk.Item1.Data.Length) * chunk.Item2;

            return new Tuple<int, List<ResampleMinMaxPoint<int>>>(channel, channelSubsampledData);
        }

        /// <summary>
        /// Reads the chunks from the reader in an asynchronous manner.
        /// </summary>
        /// <param name="sampleRange">The number of buckets the recording is divided into.</param>
        /// <param name="dataFile">Path to the data file.</param>
        /// <param name="recordingHeaderNumber">The recording header number.</param>
        /// <param name="streamGuid">The stream guid.</param>
        /// <param name="channelToEntityMap">The map from channel to entity id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="syncBlock">The target block for asynchronous execution.</param>
        private static void ReadChunks(int sampleRange, string dataFile, int recordingHeaderNumber, Guid streamGuid, Dictionary<int, int> channelToEntityMap, CancellationToken cancellationToken, TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[], Dictionary<int, List<ResampleMinMaxPoint<int>>>> syncBlock)
        {
            // A reader of its own, so this background pass does not move the cache's shared reader
            // position.
            Reader reader = new Reader();
            reader.FileOpen(dataFile);

            var sampleCount = (reader.RecordingHdr[recordingHeaderNumber]).Duration;

            StreamItems<InfoChannel> infoChannels = reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities;
            HashSet<int> channelIndices = new HashSet<int>();
            HashSet<int> finishedChannels = new HashSet<int>();

            var channelTransformBlocks = new Dictionary<int, TransformBlock<Tuple<DataChunk<int>, long>, Tuple<int, List<ResampleMinMaxPoint<int>>>>>();

            // Groups 100 channel results into one array for syncBlock. On completion a smaller
            // final batch is still emitted.
            BatchBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>> aggregateBlock = new BatchBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>>(100, new GroupingDataflowBlockOptions() { CancellationToken = cancellationToken });

            // The link does not propagate completion, so the next line forwards it by hand.
            aggregateBlock.LinkTo(syncBlock);

            aggregateBlock.Completion.ContinueWith(task => syncBlock.Complete(), cancellationToken);

            // Runs after each channel block completes, and each run waits for all of them.
            // aggregateBlock is therefore completed only after every channel has finished.
            // Repeated Complete calls are ignored by Dataflow.
            Action<Task> complete = task =>
            {
                try
                {
                    Task.WhenAll(channelTransformBlocks.Values.Select(block => block.Completion)).ContinueWith(allTask => aggregateBlock.Complete());
                }
                catch (AggregateException)
                {}
                catch (OperationCanceledException)
                {}
            };

            foreach (var channel in channelToEntityMap)
            {
                var bucket = new Bucket()
                {
                    TickRange = sampleCount / sampleRange,
                    CurrentToTick = long.MinValue
                };

                // bucket and channel.Key are captured per iteration, so each channel block owns
                // its own bucket. SingleProducerConstrained holds because only the read loop below
                // posts to it.
                var transformBlock = new TransformBlock<Tuple<DataChunk<int>, long>, Tuple<int, List<ResampleMinMaxPoint<int>>>>
                (
                    input => ConcurrentRawDataExplorationCache<T>.BuildChannelSubsampledData(bucket, channel.Key, input),
                     new ExecutionDataflowBlockOptions()
                     {
                         CancellationToken = cancellationToken,
                         SingleProducerConstrained = true
                     });

                transformBlock.LinkTo(aggregateBlock, new DataflowLinkOptions() { });

                transformBlock.Completion.ContinueWith(complete, cancellationToken);

                channelTransformBlocks[channel.Key] = transformBlock;

                channelIndices.Add(channel.Key);
            }

            // Must happen before the first ReadNextAnalog call.
            reader.SetReaderPosition(recordingHeaderNumber, streamGuid); // set stream to first analog data chunk

            try
            {
                // Reads round-robin, one chunk per channel per pass, so all channels fill the
                // preview at a similar pace.
                while (channelIndices.Count > 0)
                {
                    //asynchronous cancellation request
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var channel in channelIndices)
                    {
                        InfoChannel entity = infoChannels.GetItem(channelToEntityMap[channel]);
                        DataChunk<int> data = reader.ReadNextAnalog<int>(streamGuid, channelToEntityMap[channel], 4);

                        if (data == null)
                        {
                            finishedChannels.Add(channel);
                            channelTransformBlocks[channel].Complete();
                            continue;
                        }

                        // The blocks are unbounded, so the send is accepted without waiting.
                        channelTransformBlocks[channel].SendAsync(new Tuple<DataChunk<int>, long>(data, entity.Tick));

                        if (data.Last) 
                        {
                            channelTransformBlocks[channel].Complete();
                            finishedChannels.Add(channel);
                        }

                    }

                    // Removal is deferred until after the pass because channelIndices cannot
                    // change while it is being enumerated.
                    if (finishedChannels.Count > 0)
                    {
                        channelIndices.ExceptWith(finishedChannels);
                        finishedChannels.Clear();
                    }
                }
            }
            catch (OperationCanceledException)
            {} // Occurs if an asynchronous cancellation request is triggered
            try
            {                
                // Blocks until the sync block has finished, so the awaiting caller resumes only
                // after the observer has received every merged batch. An AggregateException from a
                // cancelled or faulted pipeline is swallowed.
                syncBlock.Completion.Wait();            
                
            }
            catch(AggregateException)
            {}
        }

        /// <summary>
        /// Creates the block that merges batches of sub-sampled data per channel.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The synchronization block.</returns>
        private static TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[], Dictionary<int, List<ResampleMinMaxPoint<int>>>> CreateSyncBlock(CancellationToken cancellationToken)
        {
            // Merges one batch into per-channel lists in arrival order. Empty results are skipped,
            // so a channel appears only once it has points.
            return new TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[], Dictionary<int, List<ResampleMinMaxPoint<int>>>>(dataArray =>
            {
                var channelSubsampledData = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();

                for (var i = 0; i < dataArray.Length; i++)
                {
                    var channelResult = dataArray[i];

                    if (channelResult.Item2.Count > 0)
                    {
                        if (!channelSubsampledData.ContainsKey(channelResult.Item1))
                        {
                            channelSubsampledData[channelResult.Item1] = new List<ResampleMinMaxPoint<int>>();
                        }

                        channelSubsampledData[channelResult.Item1].AddRange(channelResult.Item2);
                    }
                }

                return channelSubsampledData;
            }, new ExecutionDataflowBlockOptions()
            {
                CancellationToken = cancellationToken
            });
        }

        /// <summary>
        /// Asynchronously builds a sub-sampled dataset.
        /// </summary>
        /// <param name="channel">The channel to get the data.</param>
        /// <param name="sampleRange">The number of buckets the recording is divided into.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="uiUpdateAction">The action to execute to update the UI.</param>
        /// <param name="uiTaskScheduler">The task scheduler for UI updates.</param>
        /// <returns>The sub-sampled data for the given channel.</returns>
        public async Task<List<ResampleMinMaxPoint<int>[]>> GetSubsampledChannelDataAsync(int channel, int sampleRange, CancellationToken cancellationToken, Action<int, List<ResampleMinMaxPoint<int>[]>> uiUpdateAction, TaskScheduler uiTaskScheduler)
        {
            // Set before anything else, so a load that is already running switches its UI updates
            // to this channel.
            this.currentPreviewChannel = channel;

            if (this.observerDataPreview == null)
            {
                // Assigned before the await, so later calls do not start a second read. They
                // return only what has been collected so far.
                this.observerDataPreview = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();

                var syncBlock = CreateSyncBlock(cancellationToken);

                var observable = syncBlock.AsObservable();

                var observer = observable.Subscribe(new PreviewObserver(this, uiUpdateAction));

                try
                {
                    // ReadChunks blocks until the pipeline drains, so it runs off the calling
                    // thread.
                    await Task.Factory.StartNew(() => ReadChunks(sampleRange, this.DataFile, this.RecordingHeaderNumber, this.StreamGuid, this.ChannelToEntityMap, cancellationToken, syncBlock), cancellationToken);
                }
                catch (OperationCanceledException)
                { }
                catch
                {
                    // On failure the preview is reset to null so a later call starts over, then
                    // the exception is rethrown.
                    observer.Dispose();
                    lock (this.previewLock)
                    {
                        this.observerDataPreview = null;
                    }
                    throw;
                }

                observer.Dispose();

                // A cancelled load is discarded the same way. The next call reads from the start
                // again.
                if (cancellationToken.IsCancellationRequested)
                {
                    lock (this.previewLock)
                    {
                        this.observerDataPreview = null;
                    }
                }
            }

            // Returns null when this channel has no points yet, the preview was reset, or the
            // token was cancelled.
            lock (this.previewLock)
            {
                if (this.observerDataPreview != null && this.observerDataPreview.ContainsKey(this.currentPreviewChannel) && !cancellationToken.IsCancellationRequested)
                {
                    var ret = new List<ResampleMinMaxPoint<int>[]>() { this.observerDataPreview[this.currentPreviewChannel].ToArray() };
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the incoming preview data and updates the UI for the current preview channel.
        /// </summary>
        private class PreviewObserver : IObserver<Dictionary<int, List<ResampleMinMaxPoint<int>>>>
        {
            /// <summary>
            /// The cache holding the preview data.
            /// </summary>
            private ConcurrentRawDataExplorationCache<T> explorationCache;

            /// <summary>
            /// The action to execute to update the UI.
            /// </summary>
            private Action<int, List<ResampleMinMaxPoint<int>[]>> uiUpdateAction;

            /// <summary>
            /// Initializes a new instance of the <see cref="PreviewObserver"/> class.
            /// </summary>
            /// <param name="explorationCache">The cache holding the preview data.</param>
            /// <param name="uiUpdateAction">The action to execute to update the UI.</param>
            public PreviewObserver(ConcurrentRawDataExplorationCache<T> explorationCache, Action<int, List<ResampleMinMaxPoint<int>[]>> uiUpdateAction)
            {
                this.explorationCache = explorationCache;
                this.uiUpdateAction = uiUpdateAction;
            }

            public void OnNext(Dictionary<int, List<ResampleMinMaxPoint<int>>> data)
            {
                List<ResampleMinMaxPoint<int>[]> previewData = null;
                // Read once, so the copy and the UI update below use the same channel even if it
                // changes meanwhile.
                var previewChannel = this.explorationCache.currentPreviewChannel;

                lock (this.explorationCache.previewLock)
                {
                    if (this.explorationCache.observerDataPreview == null)
                    {
                        // The load was cancelled or failed, so late batches are dropped.
                        return;
                    }

                    foreach (var d in data)
                    {
                        if (!this.explorationCache.observerDataPreview.ContainsKey(d.Key))
                        {
                            this.explorationCache.observerDataPreview[d.Key] = new List<ResampleMinMaxPoint<int>>();
                        }

                        this.explorationCache.observerDataPreview[d.Key].AddRange(d.Value);
                    }

                    if (this.explorationCache.observerDataPreview.Keys.Contains(previewChannel))
                    {
                        // The copy is made under the lock, and the UI action runs outside it, so
                        // UI work never holds previewLock.
                        previewData = new List<ResampleMinMaxPoint<int>[]>() { this.explorationCache.observerDataPreview[previewChannel].ToArray() };
                    }
                }

                if (previewData != null)
                {
                    this.uiUpdateAction.Invoke(previewChannel, previewData);
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
