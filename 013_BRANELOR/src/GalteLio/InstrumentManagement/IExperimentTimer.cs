/*
 * Lets callers allow or forbid a timer; enable changes arrive through EvtTimerEnabled.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public interface IExperimentTimer
    {
        event Action<ExperimentTimerChangedEventArgs> EvtTimerEnabled;
        
        void AllowTimer(bool allow);
    }
}
