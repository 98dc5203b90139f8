/*
 * Turns one stream of trigger timestamps into working intervals by treating the timestamps as
 * alternating start and stop triggers, starting with a start. AddTriggerEvent routes each
 * timestamp into the start or stop queue. GetIntervalsUpTo drains both queues up to a bound and
 * emits a closed interval for each start/stop pair, plus at most one open interval that ends at
 * the bound. The inherited lastIntervalWasOpen and lastStartTimestamp carry state between calls,
 * so the next call continues an open interval from the previous bound. Queued timestamps must be
 * in ascending order, since only the head of each queue is examined.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    public class ToggleTriggerIntervalHandler : TriggerIntervalHandler
    {
        /// <summary>
        /// Toggle used by AddTriggerEvent: false means the next event is a start trigger.
        /// </summary>
        private bool lastTriggerWasStartTrigger;
        private ConcurrentQueue<long> startTriggerEventQueue;
        private ConcurrentQueue<long> stopTriggerEventQueue;


        private object syncLock;

        public ToggleTriggerIntervalHandler()
        {
            syncLock = new object();
            lastStartTimestamp = -1;
            lastIntervalWasOpen = false;
            startTriggerEventQueue = new ConcurrentQueue<long>();
            stopTriggerEventQueue = new ConcurrentQueue<long>();
        }
        
        /// <summary>
        /// Full restart: unlike Reset, it also forgets the last bound and replaces both queues,
        /// discarding any queued triggers.
        /// </summary>
        public override void Init()
        {
            lastTriggerWasStartTrigger = false;
            lastStartTimestamp = -1;
            lastIntervalWasOpen = false;
            startTriggerEventQueue = new ConcurrentQueue<long>();
            stopTriggerEventQueue = new ConcurrentQueue<long>();
        }

        private void AddStartTrigger(long a)
        {
            lock (syncLock)
            {
                this.startTriggerEventQueue.Enqueue(a);
            }
        }

        private void AddStopTrigger(long a)
        {
            lock (syncLock)
            {
                this.stopTriggerEventQueue.Enqueue(a);
            }
        }

        /// <summary>
        /// Alternates by call count alone. With events at 100, 300 and 500, the values 100 and 500
        /// go to the start queue and 300 goes to the stop queue. guidFromEventInfo is ignored.
        /// </summary>
        public override void AddTriggerEvent(long timestamp, Guid? guidFromEventInfo)
        {
            if (lastTriggerWasStartTrigger)
            {
                lastTriggerWasStartTrigger = false;
                AddStopTrigger(timestamp);
                return;
            }
            else
            {
                AddStartTrigger(timestamp);
            }
            lastTriggerWasStartTrigger = true;
        }

        /// <summary>
        /// Always returns null; this handler produces intervals only through GetIntervalsUpTo.
        /// </summary>
        public override WorkingInterval FindTrigger(long minimalProgress)
        {
            return null;
        }

        public override void ClearEvents()
        {
            long ts;
            while (startTriggerEventQueue.TryDequeue(out ts)) ;
            while (stopTriggerEventQueue.TryDequeue(out ts)) ;
        }

        /// <summary>
        /// Clears only the toggle and the open-interval flag. Queued triggers and
        /// lastStartTimestamp stay as they are.
        /// </summary>
        public override void Reset()
        {
            lastTriggerWasStartTrigger = false;
            lastIntervalWasOpen = false;
        }

        /// <summary>
        /// Returns null when to is not beyond the previous bound; otherwise returns a list, which
        /// may be empty. Example with starts at 100 and 500, a stop at 300, and to = 400: 100 and
        /// 300 form a closed interval, and 500 is not below 400, so it stays queued. A later call
        /// with to = 600 opens an interval at 500 with CurrentStop 600 and TriggerStop -1. The call
        /// after that continues it from CurrentStart 600 with TriggerStart -1.
        /// </summary>
        public override List<WorkingInterval> GetIntervalsUpTo(long to)
        {
            long lst = to;
            long myLastStartTimestamp = this.lastStartTimestamp;
            if (lst <= myLastStartTimestamp)
            {
                return null;
            }
            List<WorkingInterval> result = new List<WorkingInterval>();
            while (true)
            {
                // Continues the interval left open by the previous call; once it closes, the loop
                // goes round to look for new starts.
                if (lastIntervalWasOpen)
                {
                    WorkingInterval interval = new WorkingInterval();
                    interval.TriggerStart = -1;
                    interval.CurrentStart = lastStartTimestamp;
                    long endTrigger = GetNextStopTrigger(to);
                    bool intervalClosed = false;
                    if (endTrigger != -1)
                    {
                        // Drops start triggers that arrived before this stop, so they can't open
                        // further intervals.
                        MoveStartTriggerTillBefore(Math.Min(endTrigger, to));
                        this.lastIntervalWasOpen = false;
                        interval.TriggerStop = endTrigger;
                        interval.CurrentStop = endTrigger;
                        result.Add(interval);
                        intervalClosed = true;
                    }
                    else
                    {
                        MoveStartTriggerTillBefore(to);
                        this.lastIntervalWasOpen = true;
                        interval.CurrentStop = to;
                        interval.TriggerStop = -1;
                    }
                    if (!intervalClosed)
                    {
                        result.Add(interval);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    long startTrigger;
                    while ((startTrigger = GetNextStartTrigger(to)) != -1)
                    {
                        if (!lastIntervalWasOpen)
                        {
                            WorkingInterval start = new WorkingInterval();
                            start.TriggerStart = startTrigger;
                            start.CurrentStart = startTrigger;
                            // Stop triggers older than this start have no matching start, so they
                            // are dropped before the stop is looked up.
                            MoveStopTriggerTillBefore(startTrigger);
                            long endTrigger = GetNextStopTrigger(to);
                            bool intervalClosed = false;
                            if (endTrigger != -1)
                            {
                                MoveStartTriggerTillBefore(Math.Min(endTrigger, to));
                                this.lastIntervalWasOpen = false;
                                start.TriggerStop = endTrigger;
                                start.CurrentStop = endTrigger;
                                result.Add(start);
                                intervalClosed = true;
                            }
                            else
                            {
                                MoveStartTriggerTillBefore(to);
                                this.lastIntervalWasOpen = true;
                                start.TriggerStop = -1;
                                start.CurrentStop = to;
                            }
                            if (!intervalClosed)
                            {
                                result.Add(start);
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            // The bound becomes the start of any continued open interval and the threshold for the
            // null return above.
            this.lastStartTimestamp = to;
            return result;
        }

        /// <summary>
        /// Drops every queued start trigger below timestamp.
        /// </summary>
        private void MoveStartTriggerTillBefore(long timestamp)
        {
            long ret;
            while ((ret = GetNextStartTrigger(timestamp)) != -1);
        }

        private void MoveStopTriggerTillBefore(long timestamp)
        {
            long ret;
            while ((ret = GetNextStopTrigger(timestamp)) != -1) ;
        }

        /// <summary>
        /// Dequeues and returns the head only if it is strictly below timestamp, and returns -1
        /// otherwise, so a trigger exactly at the bound waits for the next call.
        /// </summary>
        private long GetNextStopTrigger(long timestamp)
        {
            long ret = -1;
            long trigger;
            if (stopTriggerEventQueue.TryPeek(out trigger))
            {
                if (trigger < timestamp)
                {
                    stopTriggerEventQueue.TryDequeue(out trigger);
                    ret = trigger;
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the same rule as GetNextStopTrigger to the start queue.
        /// </summary>
        private long GetNextStartTrigger(long timestamp)
        {
            long ret = -1;
            long trigger;
            if (startTriggerEventQueue.TryPeek(out trigger))
            {
                if (trigger < timestamp)
                {
                    startTriggerEventQueue.TryDequeue(out trigger);
                    ret = trigger;
                }
            }
            return ret;
        }
    }
}
