namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// How the raw data displays are down-sampled.
    /// </summary>
    public enum enDownSamplingMode
    {
        /// <summary>
        /// Live acquisition: down-sampled to the fixed rates 100, 10 and 2 Hz.
        /// </summary>
        Acquisition,

        /// <summary>
        /// Data from file: down-sampled to one rate set from the expected duration.
        /// </summary>
        Offline,

        /// <summary>
        /// The name the down-sampler asks for: the fixed rates of the acquisition.
        /// </summary>
        downSampleToMultipleSampleRates = Acquisition,
    }
}
