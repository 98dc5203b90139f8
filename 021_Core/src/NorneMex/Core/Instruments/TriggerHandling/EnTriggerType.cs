namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Kind of a TriggerConfiguration; TriggerConfiguration.GetTriggerMode tells from it how the trigger fires.
    /// The recorder's and the trigger dialog's names are one value with the kinds they mean:
    /// HDF5Stack = EventStart and HDF5StackEventIncl = EventStop (event when a trigger stream is set, else none),
    /// Software = TimerStart, RecordingTime = TimerStop, EnfTriggerEvtActionAquisitionSweep = EventSweep,
    /// EnfTriggerEvtActionAquisition = EventDuration, EnfTriggerEvtActionNone = NoTrigger.
    /// </summary>
    public enum EnTriggerType
    {
        /// <summary>
        /// Declaration order fixes the values. NoTrigger is 0 and therefore the default.
        /// </summary>
        NoTrigger,
        Continuous,
        EventStart,
        EventStop,
        EventStartStop,
        EventSweep,
        EventDuration,
        TimerStart,
        TimerStop,

        /// <summary>
        /// Aliases share values with the kinds above. A switch may name only one of each pair, and
        /// ToString, as used in GetDisplayString, may print either name.
        /// </summary>
        HDF5Stack = EventStart,
        HDF5StackEventIncl = EventStop,
        Software = TimerStart,
        RecordingTime = TimerStop,
        EnfTriggerEvtActionAquisitionSweep = EventSweep,
        EnfTriggerEvtActionAquisition = EventDuration,
        EnfTriggerEvtActionNone = NoTrigger
    }
}
