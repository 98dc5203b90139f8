/*
 * Defines the contract for turning trigger events into WorkingInterval lists. It holds shared
 * fields for the pre-trigger amount, the last bound processed and whether an interval was left
 * open.
 */
using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    public abstract class TriggerIntervalHandler
    {
        protected long preTrigger;

        public long PreTrigger
        {
            get { return preTrigger; }
        }

        protected long lastStartTimestamp;
        protected bool lastIntervalWasOpen;

        public abstract void Init();
        public abstract List<WorkingInterval> GetIntervalsUpTo(long to);

        public abstract void AddTriggerEvent(long timestamp, Guid? guidFromEventInfo);
        public abstract WorkingInterval FindTrigger(long minimalProgress);
        public abstract void ClearEvents();

        public abstract void Reset();
    }
}
