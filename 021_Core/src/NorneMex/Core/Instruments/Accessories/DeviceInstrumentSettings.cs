namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Tailored pro plug-ins adjusting physical properties of a device. Timing parameters such as StreamBuilder and Stimulation.
    /// </summary>
    public abstract class DeviceInstrumentSettings : InstrumentSettings
    {
        /// <summary>
        /// Protected, so only derived device settings can be created.
        /// </summary>
        protected DeviceInstrumentSettings()
        {
        }
    }
}
