using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// An event generator generated an event, raised by IEventGenerator.EvtGeneratedEvent
    /// </summary>
    public class GeneratedEventArgs : EventArgs
    {
    }
}
