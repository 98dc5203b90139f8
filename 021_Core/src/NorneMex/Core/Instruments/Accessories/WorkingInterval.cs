/*
 * Holds one interval's trigger bounds and current bounds; GetIntervalsUpTo uses -1 for a bound
 * that has no trigger.
 */
using System;

namespace NorneMex.Core.Instruments.Accessories
{
    public class WorkingInterval
    {
        public long TriggerStart { get; set; }
        public long CurrentStart { get; set; }
        public long CurrentStop { get; set; }
        public long TriggerStop { get; set; }
        public Guid? GuidFromEventInfo { get; set; }
    }
}
