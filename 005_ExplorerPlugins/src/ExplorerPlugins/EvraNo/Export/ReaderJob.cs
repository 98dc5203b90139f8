using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Reads up to a number of timestamps of one stream entity into a queue; run by a <see cref="IJobQueue"/>.
    /// </summary>
    internal abstract class ReaderJob : IDisposable {
        /// <summary>
        /// Returned by <see cref="ITimestampReader.TryReadNextSegmentTimestamp"/> when the entity has no more segments.
        /// </summary>
        public const long NoTimestamp = long.MinValue;

        /// <summary>
        /// Shared with the provider that reads it. It is filled on the queue's worker thread.
        /// </summary>
        protected readonly ConcurrentQueue<long> queue;
        protected readonly int count;

        protected ReaderJob(StreamEntityID id, ConcurrentQueue<long> queue, int count) {
            ID = id;
            this.queue = queue;
            this.count = count;
        }

        public StreamEntityID ID { get; }

        /// <summary>
        /// Read from the start of the entity (first job of a provider).
        /// </summary>
        public bool ResetReader { get; set; }

        public ResultTuple ReadResult { get; private set; } = ResultTuple.CreateOkTuple();

        /// <summary>
        /// Set when the entity has no more timestamps.
        /// </summary>
        public bool EndOfStream { get; protected set; }

        /// <summary>
        /// Signalled when the job has run.
        /// </summary>
        public ManualResetEvent WaitForFinish { get; } = new ManualResetEvent(false);

        public bool IsCompleted() {
            // WaitOne(0) tests the signal without blocking.
            return WaitForFinish.WaitOne(0);
        }

        /// <summary>
        /// Reads the timestamps.
        /// </summary>
        public void Execute(ITimestampReader reader) {
            // Exceptions become a failed ReadResult. The worker loop keeps running and the job is
            // still finished and signalled.
            try {
                // Rewinding has to happen before Read, otherwise the first job continues from
                // wherever the shared reader stopped.
                if (ResetReader) {
                    reader.SetReaderToStart(ID);
                }
                ReadResult = Read(reader);
            } catch (Exception ex) {
                ReadResult = ResultTuple.CreateFailTuple(ex.Message);
            }
        }

        /// <summary>
        /// Signals the waiting provider.
        /// </summary>
        public void Finish() {
            WaitForFinish.Set();
        }

        protected abstract ResultTuple Read(ITimestampReader reader);

        public void Dispose() {
            WaitForFinish.Dispose();
        }
    }

    /// <summary>
    /// Reads the timestamps of a time stamp entity.
    /// </summary>
    internal class TimeStampStreamJob : ReaderJob {
        public TimeStampStreamJob(StreamEntityID id, ConcurrentQueue<long> queue, int count) : base(id, queue, count) {
        }

        protected override ResultTuple Read(ITimestampReader reader) {
            int read = 0;
            // Whole blocks are queued, so more than count can arrive. Example: count 100 with
            // blocks of 64 queues 128.
            while (read < count) {
                ResultTuple result = reader.TryReadNextTimeStamps(ID, out IEnumerable<long> timestamps);
                if (!result.IsOK()) {
                    return result;
                }

                bool any = false;
                foreach (long timestamp in timestamps) {
                    queue.Enqueue(timestamp);
                    read++;
                    any = true;
                }

                // An empty block marks the end of the entity. Without this check the loop would
                // spin forever.
                if (!any) {
                    EndOfStream = true;
                    break;
                }
            }
            return ResultTuple.CreateOkTuple();
        }
    }

    /// <summary>
    /// Reads the timestamps of the segments (cutouts) of a segment entity.
    /// </summary>
    internal class SegmentStreamJob : ReaderJob {
        public SegmentStreamJob(StreamEntityID id, ConcurrentQueue<long> queue, int count) : base(id, queue, count) {
        }

        protected override ResultTuple Read(ITimestampReader reader) {
            // Reads at most count segments, one time stamp each.
            for (int read = 0; read < count; read++) {
                ResultTuple result = reader.TryReadNextSegmentTimestamp(ID, out long timestamp);
                if (!result.IsOK()) {
                    return result;
                }

                // The sentinel is never queued.
                if (timestamp == NoTimestamp) {
                    EndOfStream = true;
                    break;
                }
                queue.Enqueue(timestamp);
            }
            return ResultTuple.CreateOkTuple();
        }
    }
}
