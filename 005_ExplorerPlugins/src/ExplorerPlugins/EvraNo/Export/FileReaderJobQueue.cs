using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Runs the <see cref="ReaderJob"/>s of all timestamp providers one after the other on one worker,
    /// so that they share one file reader; remembers which stream entities are read to the end.
    /// </summary>
    internal class FileReaderJobQueue : IJobQueue, IDisposable {
        private readonly ITimestampReader reader;
        private readonly BlockingCollection<ReaderJob> jobs = new BlockingCollection<ReaderJob>();
        private readonly ConcurrentDictionary<StreamEntityID, bool> finished = new ConcurrentDictionary<StreamEntityID, bool>();
        private readonly Task worker;

        public FileReaderJobQueue(ITimestampReader reader) {
            this.reader = reader;
            // LongRunning gives the blocking consume loop its own thread instead of tying up a
            // pool thread.
            worker = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        public void AddJob(ReaderJob job) {
            jobs.Add(job);
        }

        public bool IsFinished(StreamEntityID id) {
            return finished.ContainsKey(id);
        }

        private void Run() {
            foreach (ReaderJob job in jobs.GetConsumingEnumerable()) {
                job.Execute(reader);
                // A failed read also marks the entity finished, so providers stop queuing jobs for
                // it.
                if (job.EndOfStream || !job.ReadResult.IsOK()) {
                    finished[job.ID] = true;
                }
                // Finish is signalled after the finished flag is set. A provider woken by it
                // therefore already sees IsFinished.
                job.Finish();
            }
        }

        public void Dispose() {
            // CompleteAdding lets the loop drain the queued jobs and end. The worker must have
            // ended before the collection is disposed.
            jobs.CompleteAdding();
            worker.Wait();
            jobs.Dispose();
        }
    }
}
