namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// How a trigger fires (TriggerConfiguration.GetTriggerMode). None is the default: the instrument
    /// starts without waiting. The recorder's names are one value with the modes they mean:
    /// Manual = None, HDF5StackEvent = Triggered = Event, Software = Timer.
    /// </summary>
    public enum EnTriggerMode
    {
        None = 0,
        Event,
        Timer,

        /// <summary>
        /// Aliases share the values above, so Manual == None and a switch can list only one name
        /// per value.
        /// </summary>
        Manual = None,
        HDF5StackEvent = Event,
        Triggered = Event,
        Software = Timer
    }
}
