using System.Collections.Concurrent;
using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Cuts a sweep around each trigger: preTrigger before it and postTrigger after it. Triggers
    /// that fall inside a running sweep are discarded.
    /// </summary>
    public class SweepTriggerIntervalHandler : TriggerIntervalHandler
    {
        private ConcurrentQueue<long> startTriggerEventQueue;
        private long stopTriggerTime;
        private object syncLock;
        private readonly long postTrigger;

        public SweepTriggerIntervalHandler(long postTrigger, long preTrigger)
        {
            // Both windows are scaled by 1000. For example, arguments 5 and 1 give a postTrigger
            // of 5000 and a preTrigger of 1000 timestamp units.
            this.preTrigger = preTrigger * 1000;
            this.postTrigger = postTrigger * 1000;

            syncLock = new object();
            Init();
        }

        public override void Init()
        {
            lastIntervalWasOpen = false;
            // Starting from -1 lets a first call with to = 0 pass the check in GetIntervalsUpTo.
            lastStartTimestamp = -1;
            startTriggerEventQueue = new ConcurrentQueue<long>();
        }

        /// <summary>
        /// Should pass to DataProcessor all times windows, that happen in the StartTiggerType.
        /// Is used during batch processing from explorer, in online mode we get time windows of incoming data as from the communication.
        /// </summary>
        /// <param name="to">Total time window end timestamp.</param>
        /// <returns>List of working interval of current trigger calltype for the following processing step.</returns>
        public override List<WorkingInterval> GetIntervalsUpTo(long to)
        {
            // Returns null, not an empty list, when the window does not move forward.
            if (lastStartTimestamp >= to)
                return null;

            var retVal = new List<WorkingInterval>();
            WorkingInterval workingInterval;

            // Each pass emits at most one interval. Closed sweeps loop on to the next trigger, and
            // an open sweep ends the loop.
            while (true)
            {
                // Continues a sweep cut at the previous end. TriggerStart -1 marks the
                // continuation.
                if (lastIntervalWasOpen)
                {
                    // Continues the interval that was still open when the function was called last time.
                    workingInterval = new WorkingInterval
                    {
                        CurrentStart = lastStartTimestamp,
                        TriggerStart = -1
                    };

                    // Using pre 1000 and post 5000, a trigger at 2000 with to 10000 gives [1000,
                    // 7000], and the events before 7000 are dropped. A trigger at 8000 instead
                    // leaves [7000, 10000] open.
                    if (stopTriggerTime < to)
                    {
                        RemoveEventsBefore(Math.Min(stopTriggerTime, to));
                        lastIntervalWasOpen = false;
                        workingInterval.TriggerStop = stopTriggerTime;
                        workingInterval.CurrentStop = stopTriggerTime;
                        retVal.Add(workingInterval);

                        // seek for next event
                        continue;
                    }

                    RemoveEventsBefore(to);
                    lastIntervalWasOpen = true;
                    workingInterval.TriggerStop = -1;
                    workingInterval.CurrentStop = to;
                    retVal.Add(workingInterval);
                    break;
                }

                var startTimestamp = FindOldestEventForInterval(to);
                if (startTimestamp == -1)
                    break;

                stopTriggerTime = startTimestamp + postTrigger;
                workingInterval = new WorkingInterval();
                // A trigger whose pre-trigger window would begin at or before 0 is skipped. Its
                // event has already been dequeued.
                if (startTimestamp - preTrigger <= 0)
                    continue;

                workingInterval.TriggerStart = startTimestamp;
                workingInterval.CurrentStart = startTimestamp - preTrigger;

                if (stopTriggerTime < to)
                {
                    RemoveEventsBefore(Math.Min(stopTriggerTime, to));
                    lastIntervalWasOpen = false;
                    workingInterval.TriggerStop = stopTriggerTime;
                    workingInterval.CurrentStop = stopTriggerTime;
                    retVal.Add(workingInterval);

                    // seek for next event
                    continue;
                }

                RemoveEventsBefore(to);
                lastIntervalWasOpen = true;
                workingInterval.TriggerStop = -1;
                workingInterval.CurrentStop = to;
                retVal.Add(workingInterval);
                break;
            }

            lastStartTimestamp = to;

            return retVal;
        }

        /// <summary>
        /// Removes all trigger events prior to input timestamp
        /// </summary>
        /// <param name="time">Exclusive time to end the removal</param>
        private void RemoveEventsBefore(long time)
        {
            // Discards every queued event with a timestamp strictly below time.
            while (FindOldestEventForInterval(time) != -1) { }
        }

        /// <summary>
        /// Takes the oldest trigger event from the queue if it lies before the input timestamp
        /// </summary>
        /// <param name="time">Exclusive time to end the search</param>
        private long FindOldestEventForInterval(long time)
        {
            long retVal = -1;
            // Peeks only the head, so triggers must be enqueued in ascending order. An earlier
            // event behind a later one stays hidden until the later one is removed.
            if (startTriggerEventQueue.TryPeek(out var tmp) && tmp < time)
            {
                startTriggerEventQueue.TryDequeue(out tmp);
                retVal = tmp;
            }

            return retVal;
        }

        /// <summary>
        /// Adds an event to a buffer, executed from MeaData, from <see cref="StreamBuilder"/> call.
        /// </summary>
        /// <param name="timestamp">Event timestamp</param>
        /// <param name="guidFromEventInfo">New implementation of triggering, see <see cref="Guid"/></param>
        public override void AddTriggerEvent(long timestamp, Guid? guidFromEventInfo)
        {
            // The Guid is not kept. Sweeps carry only timestamps.
            lock (syncLock)
            {
                startTriggerEventQueue.Enqueue(timestamp);
            }
        }

        /// <summary>
        /// Used during online processing.
        /// </summary>
        /// <param name="minimalProgress"></param>
        /// <returns></returns>
        public override WorkingInterval FindTrigger(long minimalProgress)
        {
            // Always null. This handler produces intervals only through GetIntervalsUpTo.
            return null;
        }

        /// <summary>
        /// Removes pending timestamps
        /// </summary>
        public override void ClearEvents()
        {
            // Leaves an open sweep open. Reset is what closes it.
            while (startTriggerEventQueue.TryDequeue(out var tmp)) { }
        }

        /// <summary>
        /// Resets handler to initial state
        /// </summary>
        public override void Reset()
        {
            // Closes any open sweep but keeps queued triggers.
            lastIntervalWasOpen = false;
        }
    }
}
