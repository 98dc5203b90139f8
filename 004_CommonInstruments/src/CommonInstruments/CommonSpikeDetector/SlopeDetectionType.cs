namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Defines slope detection type
    /// </summary>
    public enum SlopeDetectionType
    {
        /// <summary>
        /// Peak-to-peak
        /// </summary>
        SlopeAmplitude,

        /// <summary>
        /// Standard deviation
        /// </summary>
        SlopeStdDev,

        /// <summary> Name SpikeDetectorBase uses for SlopeAmplitude </summary>
        Amplitude = SlopeAmplitude,
    }
}
