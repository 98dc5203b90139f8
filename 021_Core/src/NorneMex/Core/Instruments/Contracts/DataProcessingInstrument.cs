/*
 * Runs an instrument's incoming data through a background processing loop that can be started,
 * suspended, resumed and stopped, with optional trigger-gated handling. Producer callbacks
 * (OnEvt…) push packets either into one blocking continuous queue or into per-setup triggered
 * queues, and push trigger events into interval handlers. SetDataQueue rebuilds this state and
 * starts two workers: ConsumeData feeds queued packets to DoContinuousWork and the triggered
 * queues to DoTriggeredWork, while DoStartStopTriggerhandling turns the minimal stream progress
 * into start/stop trigger calls. Both workers loop until StopTaskQueue clears consumeWorkRunning
 * and completes the queue. lockAdvanceMinimalProgress serialises queue rebuild, each trigger pass
 * and the progress reset.
 */
using CaldaNor;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Base for instruments that consume stream data; subclasses supply the Do…
    /// start/stop/suspend/resume steps and the continuous and triggered work, and override the
    /// virtual hooks to react to trigger intervals, progress and explorer events.
    /// </summary>
    public abstract class DataProcessingInstrument : InstrumentBase, IDataProcessingInstrument
    {
        /// <summary>
        /// In milliseconds.
        /// </summary>
        private const int ConsumerSleepTime = 50;

        #region Constructor

        /// <summary>
        /// Creates the start and stop interval handlers and the progress handler up front, so
        /// SetDataQueue can Init them and OnEvtTriggerEvent can feed them without null checks; the
        /// lock objects must exist before any worker or callback uses them.
        /// </summary>
        protected DataProcessingInstrument()
        {
            TriggerIntervalHandlerStart = new StartTriggerIntervalHandler();
            TriggerIntervalHandlerStop = new StartTriggerIntervalHandler();
            progressHandler = new TriggerHandling.ProgressHandler();

            syncLockEvents = new object();

            delayQueue = false;

            lockAdvanceMinimalProgress = new object();

            isOfflineInstrument = false;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Replaced by a fresh token on every SetDataQueue and passed to ConsumeData, whose Take
        /// calls observe it.
        /// </summary>
        private CancellationToken cancelToken = default;
        /// <summary>
        /// Read by both worker loops on other threads, hence volatile; StopTaskQueue clears it to
        /// end them.
        /// </summary>
        private volatile bool consumeWorkRunning;

        private Task consumerTask;
        private Task startStopTriggerTask;

        private readonly object syncLockEvents;

        /// <summary>
        /// Set from the StartDataProcessing result; SuspendDataProcessing does nothing unless it is
        /// true.
        /// </summary>
        private bool isDataProcessingRunning;
        private bool isDataProcessingSuspended;
        /// <summary>
        /// Remembers whether StartDataProcessing enabled queueing so ResumeDataProcessing rebuilds
        /// the queue the same way.
        /// </summary>
        private bool wasTaskQueueStarted;
        /// <summary>
        /// Published by the trigger worker via Interlocked.Exchange and read by ConsumeData to
        /// decide when delayed items may be dequeued.
        /// </summary>
        protected long minimalProgressGlobal = 0; // in microseconds

        /// <summary>
        /// Entry i belongs to triggerSetups[i] and holds packets of streams gated by its first
        /// trigger config; the second list does the same for the second config.
        /// </summary>
        protected List<TriggeredDataQueue> triggeredDataQueues1;
        protected List<TriggeredDataQueue> triggeredDataQueues2;
        protected TriggerHandling.ProgressHandler progressHandler;

        /// <summary>
        /// Entry i collects trigger events for triggerSetups[i]; ConsumeData pairs it with the
        /// triggered queue of the same index.
        /// </summary>
        protected List<TriggerIntervalHandler> TriggerIntervalHandlers1;
        protected List<TriggerIntervalHandler> TriggerIntervalHandlers2;
        protected TriggerIntervalHandler TriggerIntervalHandlerStart;
        protected TriggerIntervalHandler TriggerIntervalHandlerStop;

        /// <summary>
        /// Start/stop state of the recorder-style interval; SetDataQueue sets the initial pair and
        /// the trigger worker flips them as triggers fire.
        /// </summary>
        protected bool waitForStartTrigger;
        protected bool waitForStopTrigger;

        protected List<TriggerSetup> triggerSetups;

        protected bool isOfflineInstrument;

        /// <summary>
        /// Both are -1 when the recorder is disabled, which keeps the timer-driven start and stop
        /// from ever firing.
        /// </summary>
        protected long recorderStartTime; // in microseconds
        protected long recorderStopTime; // in microseconds
        /// <summary>
        /// When true, ConsumeData holds continuous items back until they are old enough relative to
        /// minimalProgressGlobal.
        /// </summary>
        protected bool delayQueue;

        protected object lockAdvanceMinimalProgress;

        /// <summary>
        /// Gate checked by the producer callbacks; volatile because the cancel path clears it from
        /// another thread.
        /// </summary>
        protected volatile bool IsAddToDataQueueAllowed;

        #endregion

        #region Properties

        protected bool IsDataAcquisitionCanceled { get; private set; } = false;

        /// <summary>
        /// Rebuilt by SetDataQueue on each start or resume, so callers must not hold a reference
        /// across restarts.
        /// </summary>
        protected BlockingCollection<DataEventArgs> ContinuousWorkItems { get; private set; }

        #endregion

        #region Method

        protected abstract ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args);
        protected abstract ResultTuple DoStopDataProcessing();
        protected abstract ResultTuple DoSuspendDataProcessing();
        protected abstract ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds);

        protected abstract void DoContinuousWork(DataEventArgs dataArgs);

        // use in the triggered case
        protected virtual void DoTriggeredWork(int id, DataEventArgs dataArgs) { }

        protected virtual void TriggerIntervalIsStarted(int id, long triggerTimeStamp, long intervalCurrentStart) { }
        protected virtual void TriggerIntervalIsStopped(int id, long timeStamp) { }

        protected virtual void HandleStartTrigger(WorkingInterval wi) { }
        protected virtual void HandleStopTrigger(WorkingInterval wi) { }

        /// <summary>
        /// Registers a multiple-connection out port and then marks the same port, looked up by
        /// stream type and specific type, as both the stream's own port and its origin port.
        /// </summary>
        protected void AddDataOutPort(Streams.StreamSettings streamSettings)
        {
            this.Ports.AddDataOutPort(this, Core.Ports.EnPortMultiplicity.Multiple, streamSettings);

            streamSettings.SetOwnPort(Ports.GetDataOutPort(
                streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));

            streamSettings.SetOriginPort(Ports.GetDataOutPort(
                    streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
        }

        protected void RemoveDataOutPort(Ports.Port outPort)
        {
            Ports.RemoveDataOutPort(outPort);
        }

        protected void AddDataInPort(Streams.StreamSettings streamSettings)
        {
            AddDataInPort(streamSettings, Core.Ports.EnPortMultiplicity.Single);
        }

        /// <summary>
        /// The port is added first so the lookup by stream type and specific type finds it when
        /// setting the stream's own port.
        /// </summary>
        protected void AddDataInPort(Streams.StreamSettings streamSettings, Ports.EnPortMultiplicity multiplicity)
        {
            Ports.AddDataInPort(this, multiplicity, streamSettings);

            streamSettings.SetOwnPort(this.Ports.GetDataInPort(
                streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
        }

        /// <summary>
        /// Every stream in the list is linked to the in port matching its own type, after all of
        /// them have been registered in one call.
        /// </summary>
        protected void AddContinuousDataInPort(List<Streams.StreamSettings> streamSettings, Ports.EnPortMultiplicity multiplicity)
        {
            Ports.AddContinuousDataInPort(this, multiplicity, streamSettings);

            foreach (Streams.StreamSettings stream in streamSettings)
            {
                stream.SetOwnPort(this.Ports.GetDataInPort(
                    stream.StreamID.StreamType, stream.StreamID.SpecificType));
            }
        }

        /// <summary>
        /// Every stream in the list is linked to the single triggered in port rather than to one
        /// port each.
        /// </summary>
        protected void AddTriggeredDataInPort(List<Streams.StreamSettings> streamSettings
                                              ,Ports.EnPortMultiplicity multiplicity)
        {
            Ports.AddTriggeredDataInPort(this, multiplicity, streamSettings);

            foreach (Streams.StreamSettings stream in streamSettings)
            {
                stream.SetOwnPort(this.Ports.GetTriggeredDataInPort());
            }
        }

        protected void AddTriggerInPort(Streams.StreamSettings streamSettings, Ports.EnPortMultiplicity multiplicity)
        {
            Ports.AddTriggerInPort(this, streamSettings, multiplicity);
            streamSettings.SetOwnPort(this.Ports.GetTriggerInPort());
        }

        /// <summary>
        /// Subclass start runs first; only on success is the queue set up and the workers started,
        /// with the progress baseline and recorder window based on timestamp 0.
        /// </summary>
        public ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args)
        {
            triggerSetups?.ForEach(setup => setup?.DebugPrint());
            IsDataAcquisitionCanceled = false;

            // start the processing, trigger within the instruments has to be created before
            var result = DoStartDataProcessing(args);

            if (result.IsOK())
            {
                // Instruments whose unique name ends with "Recorder" always get queueing,
                // overriding the caller's choice.
                if (ID.UniqueName.EndsWith("Recorder"))
                {
                    startQueue = true;
                }
                // if queueing is requested or required (recorder needs queueing to limit time), initialize queue to save incoming data
                SetDataQueue(startQueue, 0);
                wasTaskQueueStarted = startQueue;
            }

            // A failed start leaves the instrument not running, so a later SuspendDataProcessing
            // returns OK without calling the subclass.
            isDataProcessingRunning = result.IsOK();
            isDataProcessingSuspended = false;

            return result;
        }

        /// <summary>
        /// Rebuilds all per-run state under lockAdvanceMinimalProgress, so the trigger worker never
        /// sees a half-reset queue, then starts the two workers; the timestamp is in nanoseconds
        /// and divided by 1000 to get microseconds.
        /// </summary>
        private void SetDataQueue(bool startQueue, long currentTimeStampInNanoSeconds)
        {
            lock(lockAdvanceMinimalProgress)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                cancelToken = cts.Token;

                // Offline instruments get a bounded queue of 10, so Add in the producer callbacks
                // blocks while it is full and producers cannot outrun the consumer; online queues
                // are unbounded.
                ContinuousWorkItems = isOfflineInstrument
                    ? new BlockingCollection<DataEventArgs>(10)
                    : new BlockingCollection<DataEventArgs>();

                consumeWorkRunning = true;
                // With startQueue false the new queue exists but producer callbacks discard all
                // incoming data.
                IsAddToDataQueueAllowed = startQueue;

                // Old triggered data and trigger intervals from a previous run are dropped so the
                // new run starts from an empty state.
                if (triggeredDataQueues1 != null)
                {
                    foreach (TriggeredDataQueue item in triggeredDataQueues1)
                    {
                        item.ClearAllData();
                    }
                }

                if (triggeredDataQueues2 != null)
                {
                    foreach (TriggeredDataQueue item in triggeredDataQueues2)
                    {
                        item.ClearAllData();
                    }
                }

                TriggerIntervalHandlers1?.ForEach(h => h.Init());
                TriggerIntervalHandlers2?.ForEach(h => h.Init());
                TriggerIntervalHandlerStart?.Init();
                TriggerIntervalHandlerStop?.Init();

                // Progress is restarted at the given time, e.g. 3,000,000,000 ns becomes 3,000,000
                // µs.
                this.progressHandler.ResetProgressTimestamps(currentTimeStampInNanoSeconds / 1000L); // in microseconds

                // Only the first setup's start and stop configuration decide the recorder
                // behaviour for the whole instrument.
                if (this.triggerSetups != null)
                {
                    // A start mode equal to the enum's default value means no start trigger is
                    // awaited, so the interval is open immediately and only a stop is expected.
                    if (this.triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == default(EnTriggerMode))
                    {
                        this.waitForStartTrigger = false;
                        this.waitForStopTrigger = true;
                    }
                    else
                    {
                        this.waitForStartTrigger = true;
                        this.waitForStopTrigger = false;
                    }

                    if (this.IsRecorderEnabled())
                    {
                        if (this.triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == default(EnTriggerMode))
                        {
                            // Worked example: current time 5,000,000,000 ns and StopTime
                            // 2,000,000,000 give a start of 5,000,000 and a stop of 5,000,000 +
                            // 2,000,000 = 7,000,000.
                            this.recorderStartTime = currentTimeStampInNanoSeconds / 1000L; // in mu
                            this.recorderStopTime = this.recorderStartTime + this.triggerSetups.First().StopTriggerConfiguration.StopTime / 1000; // in mu
                        }
                        else
                        {
                            // With a start trigger configured, StartTime/1000 is added as an
                            // offset before the StopTime window is measured from that start.
                            this.recorderStartTime = currentTimeStampInNanoSeconds / 1000L + this.triggerSetups.First().StartTriggerConfiguration.StartTime / 1000; // in mu
                            this.recorderStopTime = this.recorderStartTime + this.triggerSetups.First().StopTriggerConfiguration.StopTime / 1000; // in mu
                        }
                    }
                    else
                    {
                        this.recorderStartTime = -1; // in mu
                        this.recorderStopTime = -1; // in mu
                    }

                    // Any trigger setup turns on delayed consumption of the continuous queue.
                    this.delayQueue = true;
                }

                System.Threading.Interlocked.Exchange(ref this.minimalProgressGlobal, currentTimeStampInNanoSeconds / 1000); // in microseconds

                // An offline instrument with no stream sending progress gets its queue but no
                // workers; InstrumentFinishedInAnalyzerMode then reports it as finished.
                if (this.isOfflineInstrument)
                {
                    if (!this.progressHandler.DoesAnyStreamSendProgress())
                    {
                        return;
                    }
                }

                // The workers read the fields set above, so they must be started last, still
                // inside the lock.
                this.consumerTask = Task.Factory.StartNew(() => ConsumeData(cancelToken));
                this.startStopTriggerTask = Task.Factory.StartNew(() => DoStartStopTriggerhandling());
            }
        }

        /// <summary>
        /// Trigger worker: each pass takes the minimal progress across streams and fires start/stop
        /// triggers whose time has been reached, then publishes that progress for ConsumeData.
        /// </summary>
        private void DoStartStopTriggerhandling()
        {
            // Ends after StopTaskQueue clears consumeWorkRunning, or once the queue is marked
            // complete and drained.
            while (!(this.consumeWorkRunning == false || this.ContinuousWorkItems.IsCompleted))
            {
                if (triggerSetups != null)
                {
                    // Holding the same lock as SetDataQueue and StopDataProcessing keeps a pass
                    // from running against state that is being reset.
                    lock (this.lockAdvanceMinimalProgress)
                    {
                        // Do the triggerhandling
                        long minProgress = this.progressHandler.GetMinimalProgress(); // in microseconds

                        // send virtual start trigger
                        if (this.triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Timer
                            && this.recorderStartTime != -1 && minProgress >= this.recorderStartTime && this.waitForStartTrigger)
                        {
                            WorkingInterval wi = new WorkingInterval
                            {
                                CurrentStart = this.recorderStartTime,
                                TriggerStart = this.recorderStartTime
                            };

                            // The stop flag is raised before calling HandleStartTrigger, so the
                            // timer stop check in this same pass can already fire if progress is
                            // past the stop time.
                            this.waitForStopTrigger = true;
                            this.HandleStartTrigger(wi);
                            this.waitForStartTrigger = false;
                        }

                        // send virtual stop trigger
                        if (this.triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Timer
                            && this.recorderStopTime != -1 && minProgress >= this.recorderStopTime && this.waitForStopTrigger)
                        {
                            WorkingInterval wi = new WorkingInterval
                            {
                                CurrentStart = this.recorderStopTime,
                                TriggerStart = this.recorderStopTime
                            };

                            this.waitForStopTrigger = false;
                            this.HandleStopTrigger(wi);
                        }

                        // Event-driven start and stop are resolved by the interval handlers that
                        // OnEvtTriggerEvent fills.
                        if (this.triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                        {
                            DoStartStopTriggerhandling(this.TriggerIntervalHandlerStart, minProgress);
                        }

                        if (this.triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                        {
                            this.DoStartStopTriggerhandlingStop(this.TriggerIntervalHandlerStop, minProgress);
                        }

                        // Published only after the triggers for this progress have been handled,
                        // so ConsumeData never releases data ahead of them.
                        System.Threading.Interlocked.Exchange(ref this.minimalProgressGlobal, minProgress);
                    }
                }

                // Waits 50 ms when the queue is empty and 100 ms otherwise before the next pass.
                if (this.ContinuousWorkItems.Count == 0)
                {
                    Thread.Sleep(DataProcessingInstrument.ConsumerSleepTime);
                }
                else
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Consumer worker: each pass first drains due triggered data, then takes at most one
        /// continuous item and hands it to DoContinuousWork.
        /// </summary>
        private void ConsumeData(CancellationToken token)
        {
            while (!(this.consumeWorkRunning == false || this.ContinuousWorkItems.IsCompleted))
            {
                // Do the triggerhandling
                long minProgress = this.progressHandler.GetMinimalProgress(); // in microseconds

                if (this.triggeredDataQueues1 != null)
                {
                    // Setup i uses triggered queue i and, when present, interval handler i from
                    // the matching list; both lists are processed with the same minimal progress.
                    for (int i = 0; i < this.triggeredDataQueues1.Count; i++)
                    {
                        DoTriggeredWork(
                            id: i,
                            dataQueue: this.triggeredDataQueues1[i],
                            triggerIntervelHandler: this.TriggerIntervalHandlers1 != null && (i < this.TriggerIntervalHandlers1.Count)
                                ? this.TriggerIntervalHandlers1[i]
                                : null,
                            progress: minProgress);
                        DoTriggeredWork(
                            id: i,
                            dataQueue: this.triggeredDataQueues2[i],
                            triggerIntervelHandler: this.TriggerIntervalHandlers2 != null && (i < this.TriggerIntervalHandlers2.Count)
                                ? this.TriggerIntervalHandlers2[i]
                                : null,
                            progress: minProgress);
                    }
                }

                // An empty continuous queue skips the take and sleeps, so triggered queues are
                // still checked about every 50 ms.
                if (this.ContinuousWorkItems.Count == 0)
                {
                    Thread.Sleep(DataProcessingInstrument.ConsumerSleepTime);
                    continue;
                }

                DataEventArgs workItem = null;

                try
                {
                    // Offline instruments take items as they come; with delayQueue an item is
                    // taken only when it is older than 200000 below minimalProgressGlobal, e.g. at
                    // 1,000,000 only items stamped below 800,000 are released.
                    if (this.isOfflineInstrument)
                    {
                        workItem = this.ContinuousWorkItems.Take(token);
                    }
                    else if (this.delayQueue)
                    {
                        // First() peeks at the queue without removing the item, so a too-recent
                        // item stays in place for a later pass.
                        if (this.ContinuousWorkItems.First().GetTimestamp() < (this.minimalProgressGlobal - 200000))
                        {
                            workItem = this.ContinuousWorkItems.Take(token);
                        }
                    }
                    else
                    {
                        workItem = this.ContinuousWorkItems.Take(token);
                    }
                }
                catch (InvalidOperationException ioe)
                {
                    // Take throws InvalidOperationException once the queue is marked complete and
                    // empty during shutdown; the message is only traced.
                    Trace.TraceError("TaskQueue error: " + ioe.Message);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }

                // When nothing was taken, for example because the head item is still too recent,
                // the worker sleeps instead of spinning.
                if (workItem != null)
                {
                    DoContinuousWork(workItem);
                }
                else
                {
                    Thread.Sleep(ConsumerSleepTime);
                }
            }
        }

        protected virtual void HandleProgressForTriggeredInstrument(long progress) { }

        /// <summary>
        /// Releases triggered packets for one setup up to the progress minus the largest
        /// pre-trigger of all handlers, so pre-trigger data is kept until it can no longer fall
        /// into a new interval.
        /// </summary>
        private void DoTriggeredWork(int id, TriggeredDataQueue dataQueue, TriggerIntervalHandler triggerIntervelHandler, long progress)
        {
            if (!dataQueue.IsEmpty())
            {
                if (dataQueue.HasData())
                {
                    long preTrigger = long.MinValue;
                    if (this.TriggerIntervalHandlers1 != null)
                    {
                        preTrigger = this.TriggerIntervalHandlers1.Max(h => h.PreTrigger);
                    }
                    if (this.TriggerIntervalHandlers2 != null)
                    {
                        preTrigger = Math.Max(preTrigger, this.TriggerIntervalHandlers2.Max(h => h.PreTrigger));
                    }

                    // Example: progress 500,000 with a largest pre-trigger of 100,000 looks up to
                    // 400,000; negative results are clamped to 0.
                    long lookUntil = progress - preTrigger;

                    if (lookUntil < 0)
                    {
                        lookUntil = 0;
                    }

                    // Each returned interval is a slice of a triggered area, possibly one that
                    // began or ends outside this call.
                    List<WorkingInterval> intervals = triggerIntervelHandler.GetIntervalsUpTo(lookUntil);

                    if (intervals != null && intervals.Count > 0)
                    {
                        // write inside triggered areas e.g. (0, 1000,002) or (1000,000, 1500,234) or (1500,456, 2000,789)
                        foreach (var interval in intervals)
                        {
                            List<DataEventArgs> tempData = dataQueue.GetDataPacketsFromTo(interval.CurrentStart, interval.CurrentStop);
                            // A TriggerStart of -1 marks an interval that continues an earlier
                            // one, so the start hook is not called again; TriggerStop -1 likewise
                            // means the interval has not ended yet.
                            if (interval.TriggerStart != -1)
                            {
                                this.TriggerIntervalIsStarted(id, interval.TriggerStart, interval.CurrentStart);
                            }
                            // write new data
                            foreach (var item in ForeachHelper.WithIndex(tempData))
                            {
                                DoTriggeredWork(id, item.Value);
                            }

                            if (interval.TriggerStop != -1)
                            {
                                this.TriggerIntervalIsStopped(id, interval.TriggerStop);
                            }
                        }

                        var lastInterval = intervals.Last();
                        // The queue catches up only to the start of the last interval, keeping its
                        // data for later passes in case that interval is still open.
                        dataQueue.CatchUp(lastInterval.CurrentStart);
                    }
                    else
                    {
                        // write exactly one progress and catch up
                        dataQueue.CatchUp(lookUntil);

                        this.HandleProgressForTriggeredInstrument(lookUntil);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an event-driven start: when the start handler has a trigger at or before the
        /// progress, the interval is opened and a stop becomes awaited.
        /// </summary>
        private void DoStartStopTriggerhandling(TriggerIntervalHandler triggerIntervalHandler, long progress)
        {
            WorkingInterval wi = triggerIntervalHandler.FindTrigger(progress);

            if (wi != null)
            {
                // With a timer stop, the stop time is measured from this trigger, e.g. trigger at
                // 2,000,000 and StopTime 1,000,000,000 give a stop at 3,000,000.
                if (this.triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer)
                {
                    this.recorderStartTime = wi.TriggerStart;
                    this.recorderStopTime = wi.TriggerStart + this.triggerSetups.First().StopTriggerConfiguration.StopTime / 1000; // in mu
                }
                else
                {
                    // With an event stop, the stop handler is reset before the new interval is
                    // reported.
                    this.TriggerIntervalHandlerStop?.Reset();
                }

                this.waitForStopTrigger = true;
                this.HandleStartTrigger(wi);

                this.waitForStartTrigger = false;
            }
        }

        /// <summary>
        /// Handles an event-driven stop and, unless the start mode is Timer, re-arms the wait for
        /// the next start trigger, so timer-started runs see only one interval.
        /// </summary>
        private void DoStartStopTriggerhandlingStop(TriggerIntervalHandler triggerIntervalHandler, long progress)
        {
            WorkingInterval wi = triggerIntervalHandler.FindTrigger(progress);

            if (wi != null)
            {
                this.waitForStopTrigger = false;

                this.HandleStopTrigger(wi);

                if (this.triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() != Core.Instruments.TriggerHandling.EnTriggerMode.Timer)
                {
                    this.waitForStartTrigger = true;
                }
            }
        }

        /// <summary>
        /// True when no stream reports progress, or when all streams have finished and the
        /// continuous queue is empty; false while streams are still running.
        /// </summary>
        public bool InstrumentFinishedInAnalyzerMode()
        {
            if (this.progressHandler.DoesAnyStreamSendProgress())
            {
                if (this.progressHandler.StreamsFinished())
                {
                    return this.ContinuousWorkItems.Count == 0;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Subclass stop runs first, then both workers are joined before progress is reset, so
        /// neither worker can republish an old progress after the reset.
        /// </summary>
        public ResultTuple StopDataProcessing()
        {
            ResultTuple result = DoStopDataProcessing();

            StopTaskQueue();

            // in lab one controll can be stoped and restarted. Process memory should not become higher then minimal progress.
            lock (this.lockAdvanceMinimalProgress)
            {
                // Resetting progress and minimalProgressGlobal lets a later start begin from zero
                // rather than from the last run's progress.
                this.progressHandler.ResetProgressTimestamps();
                System.Threading.Interlocked.Exchange(ref this.minimalProgressGlobal, 0);
            }

            this.progressHandler.ResetStreamsFinished();

            return result;
        }

        /// <summary>
        /// Does nothing and returns OK unless processing is running; unlike StopDataProcessing it
        /// leaves the progress state in place.
        /// </summary>
        public ResultTuple SuspendDataProcessing()
        {
            ResultTuple result = ResultTuple.CreateOkTuple();

            if (this.isDataProcessingRunning)
            {
                result = DoSuspendDataProcessing();
                StopTaskQueue();
                isDataProcessingSuspended = true;
            }

            return result;
        }

        /// <summary>
        /// Clearing the flag and completing the queue makes both worker loops exit; CompleteAdding
        /// also wakes a consumer blocked in Take.
        /// </summary>
        private void StopTaskQueue()
        {
            // end the dequeue-trhead(s)
            consumeWorkRunning = false;
            ContinuousWorkItems?.CompleteAdding();

            try
            {
                if (this.consumerTask != null && !this.consumerTask.IsCompleted)
                {
                    // Waits for the consumer and then the trigger worker; a faulted task surfaces
                    // here as AggregateException, which is traced rather than rethrown.
                    this.consumerTask.Wait();
                }

                this.startStopTriggerTask?.Wait();
            }
            catch (AggregateException e)
            {
                Trace.TraceError("Task was probably ended because an exception was thrown," +
                    " possibly in an instrument's DoContinuousWork(): " + e.Message);
            }
        }

        /// <summary>
        /// Only acts after a successful suspend; the queue and workers are rebuilt with the start's
        /// queueing choice and the resume timestamp as the new progress baseline.
        /// </summary>
        public ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();

            if (this.isDataProcessingSuspended)
            {
                SetDataQueue(wasTaskQueueStarted, currentTimeStampInNanoSeconds);
 
                result = DoResumeDataProcessing(currentTimeStampInNanoSeconds);
                
                // On failure the instrument stays marked suspended, so a later resume retries the
                // rebuild and the subclass resume.
                if (result.IsOK())
                {
                    this.isDataProcessingSuspended = false;
                }
            }

            return result;
        }

        /// <exception cref="ObjectDisposedException">This BlockingCollection{T} has been disposed.</exception>
        public void OnEvtData(DataEventArgs dataEventArgs)
        {
            if (this.IsAddToDataQueueAllowed == false) return;

            if (this.triggerSetups == null)
            {
                this.ContinuousWorkItems.Add(dataEventArgs);
                return;
            }

            for (int i = 0; i < this.triggerSetups.Count; i++)
            {
                if (this.triggerSetups[i].TriggerConfig1.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                {
                    // Stream membership is decided by the setup; trigger1 selects the first
                    // triggered queue of this setup.
                    if (this.triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out bool trigger1, out bool trigger2))
                    {
                        if (trigger1 && this.triggeredDataQueues1 != null)
                        {
                            this.triggeredDataQueues1[i].AddData(dataEventArgs.StreamID, dataEventArgs);
                        }
                    }
                }

                if (this.triggerSetups[i].TriggerConfig2.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                {
                    if (this.triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out bool trigger1, out bool trigger2))
                    {
                        if (trigger2 && this.triggeredDataQueues2 != null)
                        {
                            this.triggeredDataQueues2[i].AddData(dataEventArgs.StreamID, dataEventArgs);
                        }
                    }
                }

                // A packet counted as continuous by several setups is queued once per such setup.
                if (this.triggerSetups[i].IsContinuousStream(dataEventArgs.StreamID))
                {
                    // Adding after CompleteAdding throws, so a packet arriving during shutdown is
                    // dropped here instead.
                    if (this.ContinuousWorkItems.IsAddingCompleted == false)
                    {
                        this.ContinuousWorkItems.Add(dataEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Stop packets bypass IsAddToDataQueueAllowed and the trigger setups and always go to the
        /// continuous queue.
        /// </summary>
        public void OnEvtStopPacket(StopPacketEventsArgs stopPacketEventsArgs)
        {
            this.ContinuousWorkItems.Add(stopPacketEventsArgs);
        }

        /// <summary>
        /// Routes spike timestamp packets with the same rules as OnEvtData.
        /// </summary>
        public void OnEvtSpikeTimestamps(SpikeTimestampsEventArgs spikeTimestampsEventArgs)
        {
            if (this.IsAddToDataQueueAllowed == false) return;

            if (this.triggerSetups == null)
            {
                this.ContinuousWorkItems.Add(spikeTimestampsEventArgs);
                return;
            }

            for (int i = 0; i < this.triggerSetups.Count; i++)
            {
                if (this.triggerSetups[i].TriggerConfig1.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                {
                    if (this.triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out bool trigger1, out bool trigger2))
                    {
                        if (trigger1 && this.triggeredDataQueues1 != null)
                        {
                            this.triggeredDataQueues1[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
                        }
                    }
                }

                if (this.triggerSetups[i].TriggerConfig2.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                {
                    if (this.triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out bool trigger1, out bool trigger2))
                    {
                        if (trigger2 && this.triggeredDataQueues2 != null)
                        {
                            this.triggeredDataQueues2[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
                        }
                    }
                }

                if (this.triggerSetups[i].IsContinuousStream(spikeTimestampsEventArgs.StreamID))
                {
                    if (this.ContinuousWorkItems.IsAddingCompleted == false)
                    {
                        this.ContinuousWorkItems.Add(spikeTimestampsEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Event timestamps, data segments and sweeps are queued as continuous work whenever adding
        /// is allowed, regardless of trigger setups.
        /// </summary>
        public void OnEvtTimestamps(EventTimestampsEventArgs eventTimestampsEventArgs)
        {
            if (this.IsAddToDataQueueAllowed)
            {
                this.ContinuousWorkItems.Add(eventTimestampsEventArgs);
            }
        }

        public void OnEvtDataSegment(DataSegmentEventArgs dataSegmentEventArgs)
        {
            if (this.IsAddToDataQueueAllowed)
            {
                this.ContinuousWorkItems.Add(dataSegmentEventArgs);
            }
        }

        public void OnEvtDataSweeps(DataSweepsEventArgs dataSweepsEventArgs)
        {
            if (this.IsAddToDataQueueAllowed)
            {
                this.ContinuousWorkItems.Add(dataSweepsEventArgs);
            }
        }

        /// <summary>
        /// Feeds trigger events into the interval handlers; the lock keeps concurrent callers from
        /// interleaving additions to the same handlers.
        /// </summary>
        public void OnEvtTriggerEvent(TriggerEventArgs args)
        {
            if (this.triggerSetups == null)
            {
                return;
            }

            lock (this.syncLockEvents)
            {
                for (int i = 0; i < this.triggerSetups.Count; i++)
                {
                    // IsTrigger reports both trigger flags at once, so when config 1 is
                    // event-driven this block already feeds both handler lists.
                    if (this.triggerSetups[i].TriggerConfig1.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                    {
                        if (this.triggerSetups[i].IsTrigger(args.StreamID, args.EventID, out bool trigger1, out bool trigger2))
                        {
                            if (trigger1)
                            {
                                this.TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }

                            if (trigger2)
                            {
                                this.TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }
                        }
                    }

                    // Config 2 is only checked when config 1 is not event-driven, which keeps an
                    // event from being added twice to the same handlers.
                    if (this.triggerSetups[i].TriggerConfig2.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event
                        && this.triggerSetups[i].TriggerConfig1.GetTriggerMode() != Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                    {
                        if (this.triggerSetups[i].IsTrigger(args.StreamID, args.EventID, out bool trigger1, out bool trigger2))
                        {
                            if (trigger1)
                            {
                                this.TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }

                            if (trigger2)
                            {
                                this.TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                            }
                        }
                    }

                    // Start and stop events go to the shared start and stop handlers, which the
                    // trigger worker reads through FindTrigger.
                    if (this.triggerSetups[i].StartTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                    {
                        if (this.triggerSetups[i].IsStartTriggerStreamID(args.StreamID, args.EventID))
                        {
                            this.TriggerIntervalHandlerStart.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                        }
                    }

                    if (this.triggerSetups[i].StopTriggerConfiguration.GetTriggerMode() == Core.Instruments.TriggerHandling.EnTriggerMode.Event)
                    {
                        if (this.triggerSetups[i].IsStopTriggerStreamID(args.StreamID, args.EventID))
                        {
                            this.TriggerIntervalHandlerStop.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
                        }
                    }
                }
            }
        }

        public void OnEvtFirstData(Ports.ProgressEventArgs progressEventArgs)
        {
            this.HandleEvtFirstData(progressEventArgs);
        }

        protected virtual void HandleEvtFirstData(Ports.ProgressEventArgs progressEventArgs) { }

        /// <summary>
        /// The stored progress feeds GetMinimalProgress, which drives both worker loops, before
        /// subclasses see the event.
        /// </summary>
        public void OnEvtProgress(Ports.ProgressEventArgs progressEventArgs)
        {
            this.progressHandler.SetProgress(progressEventArgs);

            this.HandleEvtProgress(progressEventArgs);
        }

        protected virtual void HandleEvtProgress(Ports.ProgressEventArgs progressEventArgs) { }

        public void OnEvtExplorerXAxisPosition(Ports.ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            this.HandleEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        protected virtual void HandleEvtExplorerXAxisPosition(Ports.ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition) { }

        /// <summary>
        /// By default a change on the trigger in port is not forwarded to the out ports.
        /// </summary>
        public virtual void HandleTriggerInPortStreamSettingsChanged(Ports.StreamSettingsChangedEventArgs args,
                    Ports.EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize,
                    Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPorts = false;
        }

        /// <summary>
        /// Stops further queueing and drains the continuous queue item by item; the workers keep
        /// running until processing is stopped.
        /// </summary>
        public virtual void HandleDataAcquisitionCanceled(Ports.DataOutPort.EnCancelReason cancelReason)
        {
            this.IsDataAcquisitionCanceled = true;
            this.IsAddToDataQueueAllowed = false;

            // start emptying the queue..
            while (ContinuousWorkItems.Count > 0)
            {
                ContinuousWorkItems.TryTake(out DataEventArgs _);
            }
        }

        #endregion

        /// <summary>
        /// Reads the current queue, which SetDataQueue replaces on every start and resume.
        /// </summary>
        public bool IsDataQueueEmpty()
        {
            return ContinuousWorkItems.Count == 0;
        }

        #region Abstract methods from InstrumentBase

        public abstract void HandleInPortStreamSettingsChanged(Ports.StreamSettingsChangedEventArgs streamSettingsChangedEventArgs,
                    Ports.EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID);

        public void HandleAddedDataInPortConnection(Streams.StreamSettings inPortStreamSettings) { }

        public void HandleRemovedDataInPortConnection(Streams.StreamSettings streamSettings) { }

        #endregion


        #region Explorer Handling

        public void OnEvtExplorerData(DataEventArgs dataEventArgs)
        {
            this.HandleExplorerDataPacket(dataEventArgs);
        }

        public void OnEvtExplorerStarted(long startTime)
        {
            this.HandleExplorerStarted(startTime);
        }

        public void OnEvtExplorerFinished()
        {
            this.HandleExplorerFinished();
        }

        protected virtual void HandleExplorerStarted(long startTime) { }

        protected virtual void HandleExplorerFinished() { }

        protected virtual void HandleExplorerDataPacket(DataEventArgs dataEventArgs) { }

        /// <summary>
        /// Recorder timing stays off unless a subclass enables it; when off, SetDataQueue sets both
        /// recorder times to -1.
        /// </summary>
        protected virtual bool IsRecorderEnabled()
        {
            return false;
        }

        #endregion
    }
}
