using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Yields a single open-ended interval that starts at the first trigger and then keeps
    /// extending with each later window.
    /// </summary>
    public class StartTriggerIntervalHandler : TriggerIntervalHandler
    {
        private ConcurrentQueue<(long, Guid?)> startTriggerEventQueue;
        private bool isStarted;
        private object syncLock;

        public override void Init()
        {
            isStarted = false;
            syncLock = new object();
            startTriggerEventQueue = new ConcurrentQueue<(long, Guid?)>();
            // Starting from 0 means a first call with to <= 0 returns null.
            lastStartTimestamp = 0;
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

            WorkingInterval workingInterval;
            List<WorkingInterval> retVal = new List<WorkingInterval>();

            // Once started, each call covers the previous end up to the new end. For example,
            // after a start at 400 with to 1000, a call with to 1500 yields [1000, 1500].
            // TriggerStart -1 marks it as a continuation.
            if (isStarted)
            {
                // Adds working interval that ended last time the function was called and was open.
                workingInterval = new WorkingInterval
                {
                    TriggerStart = -1,
                    TriggerStop = -1,

                    CurrentStart = lastStartTimestamp,
                    CurrentStop = to
                };
                retVal.Add(workingInterval);
            }
            else
            {
                // Only the oldest queued event earlier than to can start the run. Any later events
                // stay queued.
                var startTimestamp = FindEvent(to).Item1;
                if (startTimestamp != -1)
                {
                    isStarted = true;
                    workingInterval = new WorkingInterval
                    {
                        CurrentStart = startTimestamp,
                        TriggerStart = startTimestamp,

                        CurrentStop = to,
                        TriggerStop = -1
                    };
                    retVal.Add(workingInterval);
                }
            }
            // Advances even when no trigger was found, so the next call only looks further ahead.
            lastStartTimestamp = to;

            return retVal;
        }

        /// <summary>
        /// Adds an event to a buffer, executed from MeaData, from <see cref="StreamBuilder"/> call.
        /// </summary>
        /// <param name="timestamp">Event timestamp</param>
        /// <param name="guidFromEventInfo">New implementation of triggering, see <see cref="Guid"/></param>
        public override void AddTriggerEvent(long timestamp, Guid? guidFromEventInfo = null)
        {
            // After the start, new triggers are dropped instead of queued.
            if (isStarted)
                return;

            lock (syncLock)
            {
                startTriggerEventQueue.Enqueue((timestamp, guidFromEventInfo));
            }
        }

        /// <summary>
        /// Returns the working interval that begins with the start trigger, once it is found.
        /// Is used during online processing.
        /// </summary>
        /// <param name="to">End of the current time window</param>
        /// <returns></returns>
        public override WorkingInterval FindTrigger(long to)
        {
            if (lastStartTimestamp >= to)
                return null;

            WorkingInterval retVal = null;
            // The interval is returned only on the call that finds the trigger. While started,
            // later calls return null, but the end still advances.
            if (!isStarted)
            {
                var triggerTimestampAndId = FindEvent(to);
                var startTimestamp = triggerTimestampAndId.Item1;
                if (startTimestamp != -1)
                {
                    isStarted = true;
                    retVal = new WorkingInterval
                    {
                        CurrentStart = startTimestamp,
                        TriggerStart = startTimestamp,

                        CurrentStop = to,
                        TriggerStop = -1,
                        GuidFromEventInfo = triggerTimestampAndId.Item2
                    };
                }
            }
            lastStartTimestamp = to;

            return retVal;
        }

        /// <summary>
        /// Removes the time stamps smaller than the current one from the start triggerEvents queue.
        /// </summary>
        /// <param name="timestamp"></param>
        private void RemoveOldEvents(long timestamp)
        {
            while (startTriggerEventQueue.TryPeek(out var tmp) && tmp.Item1 < timestamp)
            {
                startTriggerEventQueue.TryDequeue(out var _);
            }
        }

        /// <summary>
        /// Removes pending timestamps
        /// </summary>
        public override void ClearEvents()
        {
            // Empties the queue and also clears the started state.
            while (startTriggerEventQueue.TryDequeue(out var _)) { }
            isStarted = false;
        }

        /// <summary>
        /// Resets handler to initial state
        /// </summary>
        public override void Reset()
        {
            // Clears only the started state. Queued events remain and can start a new run on the
            // next call.
            isStarted = false;
        }

        /// <summary>
        /// Takes the oldest trigger event from the queue if it lies before the input timestamp
        /// </summary>
        /// <param name="time">Exclusive time to end the search</param>
        private (long, Guid?) FindEvent(long time)
        {
            // Returns timestamp -1 with Guid.Empty when no queued event lies strictly before time.
            var tuple = (-1L, Guid.Empty as Guid?);
            if (startTriggerEventQueue.TryPeek(out var tmp) && tmp.Item1 < time)
            {
                startTriggerEventQueue.TryDequeue(out tmp);
                tuple = tmp;
            }
            return tuple;
        }
    }
}
