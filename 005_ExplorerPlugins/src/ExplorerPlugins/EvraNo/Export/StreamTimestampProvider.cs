using System;
using System.Collections.Concurrent;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Unique stream ID for this stream timestamp provider.
    /// </summary>
    internal struct StreamEntityID
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="guid">GUID to the file stream.</param>
        /// <param name="id">ID to the entity.</param>
        public StreamEntityID(Guid guid, int id)
        {
            Stream = guid;
            ID = id;
        }
        /// <summary>
        /// The GUID to the file stream.
        /// </summary>
        public Guid Stream { get; }

        /// <summary>
        /// The ID to the entity within the file.
        /// </summary>
        public int ID { get; }
    }

    /// <summary>
    /// Provides timestamps of a specific <see cref="StreamEntityID"/>.
    /// </summary>
    /// <remarks>
    /// This class queues <see cref="ReaderJob"/> in order to read the timestamps / cutouts.
    /// The timestamps are stored in a additional queue <see cref="timeStampQueue"/>.
    /// </remarks>
    internal abstract class StreamTimestampProvider : IDisposable, ITimestampProvider
    {
        /// <summary>
        /// Determines if this class was disposed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// The <see cref="ReaderJob"/> that is currently running or waiting to be executed.
        /// </summary>
        private ReaderJob currentJob;
        /// <summary>
        /// The job queue to which new jobs are submitted.
        /// <remarks>
        /// The <see cref="IJobQueue"/> object should be the same for multiple stream timestamp providers.
        /// E.g. a run for each channel a individual provider. But the job queue is shared between all channels.
        /// </remarks>  
        /// </summary>
        private IJobQueue jobQueue;

        /// <summary>
        /// The name of the timestamp provider.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// A value indicating if all timestamps were export.
        /// </summary>
        public bool IsFinished => jobQueue.IsFinished(id) && timeStampQueue.IsEmpty;
        /// <summary>
        /// A value indicating that this timestamp provider failed.
        /// </summary>
        public bool HasFailed { get; private set; }
        /// <summary>
        /// Contains the result of the job if it failed.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// A value indicating if the timestamps / snippets have a duration.
        /// </summary>
        public bool EventsHaveDuration => false;
        /// <summary>
        /// The stream that provides the timestamps.
        /// </summary>
        protected StreamEntityID id;
        /// <summary>
        /// A queue that hold the received timestamps/snippets.
        /// <remarks>
        /// The <see cref="currentJob"/> contains its own queue.
        /// This queue is used to store more timestamps than wanted.
        /// This separates the jobs and thus they can run independent.
        /// </remarks>
        /// </summary>
        protected ConcurrentQueue<long> timeStampQueue;
        /// <summary>
        /// Creates the job that provides the timestamps for this class.
        /// </summary>
        /// <remarks>
        /// The intention is, that a derived class, which get the job and provides the timestamps. 
        /// The derived class knows what kind of job, e.g. a <see cref="TimeStampStreamJob"/> or
        /// a <see cref="SegmentStreamJob"/> has to be created.
        /// </remarks>
        /// <returns>A new job.</returns>
        protected abstract ReaderJob CreateReaderJob();

        /// <summary>
        /// Refill thresholds. A new job is only started once the local queue drops below 1000
        /// entries, and each job is sized to fill it up to 2000.
        /// </summary>
        private int queueMinSize = 1000;
        private int queueMaxSize = 2000;

        /// <summary>
        /// Only the first job a provider creates gets ResetReader set; every later job is created
        /// with it cleared.
        /// </summary>
        protected bool isFirstJob = true;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">A name for this timestamp provider.</param>
        /// <param name="jobQueue">The <see cref="IJobQueue"/> to which the jobs should be submitted.</param>
        /// <param name="id">The ID of the entitiy where the stream should be read from.</param>
        protected StreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id)
        {
            Name = name;
            this.jobQueue = jobQueue;
            this.id = id;
            // Every job gets this same queue and fills it directly, so the job may enqueue while
            // this provider dequeues.
            timeStampQueue = new ConcurrentQueue<long>();
        }

        /// <summary>
        /// Tries to get the next timestamp / snippet from the input stream.
        /// </summary>
        /// <param name="nextTimestamp">The timestamp / snippet from the input stream.</param>
        /// <returns>
        /// <see langword="True"/> if a timestamp is provided. Otherwise <see langword="false"/>.
        /// </returns>
        public bool TryGetNext(out TimestampInfo nextTimestamp)
        {
            // Check if the current job failed
            if (currentJob != null && currentJob.ReadResult.IsOK() == false)
            {
                // While the current job stays failed, every call ends here, even if timestamps are
                // still queued.
                HasFailed = true;
                ErrorMessage = currentJob.ReadResult.Message;
                nextTimestamp = null;
                return false;
            }

            // Values already queued are used first; a job is only waited for when the queue is
            // empty.
            bool hasTimestamp = timeStampQueue.TryDequeue(out long timestamp);

            // Wait for the running job if the queue is empty
            if (!hasTimestamp && currentJob != null && !currentJob.IsCompleted())
            {
                // This blocks until the running job signals that it has finished.
                hasTimestamp = GetJobResult(out timestamp);
            }

            // Start a new job if the stream is not finished yet
            if (!hasTimestamp && !jobQueue.IsFinished(id))
            {
                // This covers the first call, when no job exists yet, and a completed job that
                // left nothing queued. The new job is submitted and then waited for.
                CreateAndSubmitNextJob();
                hasTimestamp = GetJobResult(out timestamp);
            }

            // Prepare the next job and queue
            if (CheckForJobCompletion())
            {
                // The next job is started ahead of need, once the queue is below queueMinSize and
                // the job is done. It can then run while the queued values are consumed.
                CreateAndSubmitNextJob();
            }

            // Provide the result
            nextTimestamp = hasTimestamp ? new TimestampInfo(timestamp) : null;
            // False with a null timestamp only means nothing was provided; callers tell finished
            // from failed through IsFinished and HasFailed.
            return hasTimestamp;
        }

        /// <summary>
        /// Waits for the current job and gets its next result.
        /// </summary>
        /// <param name="timestamp">The timestamp / snippet for the next index.</param>
        /// <returns>A value that indicates if a timestamp was provided.</returns>
        private bool GetJobResult(out long timestamp)
        {
            // WaitOne has no timeout, so this blocks for as long as the job does not signal.
            currentJob.WaitForFinish.WaitOne();

            if (currentJob.ReadResult.IsOK() == false)
            {
                HasFailed = true;
                ErrorMessage = currentJob.ReadResult.Message;
                // -1 only fills the out value; callers must go by the return value.
                timestamp = -1;
                return false;
            }

            // This can still return false if the job completed without adding anything.
            return timeStampQueue.TryDequeue(out timestamp);
        }

        /// <summary>
        /// Creates and submit a new job.
        /// </summary>
        private void CreateAndSubmitNextJob()
        {
            // The previous job is disposed before it is replaced, so a provider holds one job at a
            // time.
            currentJob?.Dispose();
            currentJob = CreateReaderJob();
            // The job queue is shared by all providers, so this job may wait behind jobs of other
            // providers.
            jobQueue.AddJob(currentJob);
        }

        /// <summary>
        /// Checks if the current job is done with its task and a new job is needed.
        /// </summary>
        /// <remarks>
        /// In case the job failed, the member <see cref="HasFailed"/> is updated.
        /// </remarks>
        /// <returns><see langword="True"/> if the current job is done. Otherwise <see langword="false"/></returns>
        private bool CheckForJobCompletion()
        {
            if (currentJob != null && currentJob.ReadResult.IsOK() == false)
            {
                HasFailed = true;
                ErrorMessage = currentJob.ReadResult.Message;
                return false;
            }

            bool queueDone = timeStampQueue.Count < queueMinSize;

            if (currentJob == null)
            {
                // With no job yet, the first job is left to the submit-and-wait path in
                // TryGetNext.
                return false;
            }

            // A job that is still running is never replaced, so at most one job per provider is
            // outstanding.
            return queueDone && currentJob.IsCompleted() && !jobQueue.IsFinished(id);
        }

        /// <summary>
        /// Gets the remaining space in the queue.
        /// </summary>
        /// <returns>The number of timestamps that the queue needs.</returns>
        protected int GetSizeForTimestampQueue()
        {
            // Example: with 1500 timestamps queued, the next job is asked for 2000 - 1500 = 500.
            return queueMaxSize - timeStampQueue.Count;
        }

        /// <summary>
        /// Disposes the class and its member
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls do nothing.
            if (disposed == true)
            {
                return;
            }
            disposed = true;
            // Only the current job is disposed here; earlier ones were disposed when they were
            // replaced.
            currentJob?.Dispose();
        }
    }

    /// <summary>
    /// Provides the timestamps of a time stamp entitiy from the input stream.
    /// </summary>
    internal class TimestampStreamTimestampProvider : StreamTimestampProvider
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">A name for this timestamp provider.</param>
        /// <param name="jobQueue">The <see cref="IJobQueue"/> to which the jobs should be submitted.</param>
        /// <param name="id">The ID of the entitiy where the stream should be read from.</param>
        public TimestampStreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id) : base(name, jobQueue, id)
        {
        }

        /// <summary>
        /// Creates the job that provides the timestamps.
        /// <remarks>
        /// The job will be an instance of a <see cref="TimeStampStreamJob"/>.
        /// </remarks>
        /// </summary>
        /// <returns>A new <see cref="ReaderJob"/>.</returns>
        protected override ReaderJob CreateReaderJob()
        {
            // The job is sized to the free queue space at the moment it is created.
            var job = new TimeStampStreamJob(id, timeStampQueue, GetSizeForTimestampQueue());
            job.ResetReader = isFirstJob;
            isFirstJob = false;

            return job;
        }
    }

    /// <summary>
    /// Provides the snippets of a segment entitiy from the input stream.
    /// </summary>
    internal class CutoutStreamTimestampProvider : StreamTimestampProvider
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">A name for this timestamp provider.</param>
        /// <param name="jobQueue">The <see cref="IJobQueue"/> to which the jobs should be submitted.</param>
        /// <param name="id">The ID of the entitiy where the stream wshould be read from.</param>
        public CutoutStreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id) : base(name, jobQueue, id)
        {
        }

        /// <summary>
        /// Creates the job that provides the snippets.
        /// <remarks>
        /// The job will be an instance of a <see cref="SegmentStreamJob"/>.
        /// </remarks>
        /// </summary>
        /// <returns>A new <see cref="ReaderJob"/>.</returns>
        protected override ReaderJob CreateReaderJob()
        {
            var job = new SegmentStreamJob(id, timeStampQueue, GetSizeForTimestampQueue());
            job.ResetReader = isFirstJob;
            isFirstJob = false;
            return job;
        }
    }
}
