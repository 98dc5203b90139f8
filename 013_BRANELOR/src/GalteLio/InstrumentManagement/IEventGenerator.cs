/*
 * Publishes each generated event to subscribers as a GeneratedEventArgs through a single event.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public interface IEventGenerator
    {
        event Action<GeneratedEventArgs> EvtGeneratedEvent;
    }
}
