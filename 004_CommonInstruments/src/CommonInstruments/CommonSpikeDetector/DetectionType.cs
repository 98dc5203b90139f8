using System.ComponentModel;


namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// <para>Defines type of dependency between current and baseline voltages</para>
    /// </summary>
    /// <para>
    ///   <para>If Threshold is chosen, this means that counting of spikes starts between every ThresholdRefractoryPeriod and is based on Threshold parameter:</para>
    ///   <list type="bullet">
    ///     <item>If current voltage goes below -Threshold parameter then spike is detected</item>
    ///     <item>Or if current voltage goes above +Threshold parameter then spike is detected.</item>
    ///   </list>
    ///   <para>NOTE that spikes are detected either if current voltage goes below -Threshold parameter or goes above +Threshold, or both directions at the same time if spikes polarity is Both</para>
    /// </para>
    /// <para>
    ///   <para>If Slope is chosen, this means that jump between current and baseline voltages is calculated and spike detection is based on jump parameters:</para>
    ///   <list type="bullet">
    ///     <item>If jump value goes below -Peak-to-peak amplitude parameter or Standard deviation threshold parameter, then spike is detected</item>
    ///     <item>Or if jump value goes above +Peak-to-peak amplitude parameter or Standard deviation threshold parameter, then spike is detected.</item>
    ///   </list>
    ///   <para>
    ///     NOTE that spikes are detected either if jump value goes below -Peak-to-peak amplitude parameter or Standard deviation threshold parameter,
    ///     or goes above +Peak-to-peak amplitude parameter or Standard deviation threshold parameter,
    ///     or both directions at the same time if spikes polarity is Both
    ///   </para>
    /// </para>
    public enum DetectionType
    {
        /// <summary>
        /// Threshold value is used to detect spikes
        /// </summary>
        [Description("Threshold")]
        Threshold,
        /// <summary>
        /// Manual threshold value is used to detect spikes
        /// </summary>
        [Description("Manual Threshold")]
        ManualThreshold,
        /// <summary>
        /// Slope value is used to detect spikes
        /// </summary>
        [Description("Slope")]
        Slope,

        /// <summary> Name SpikeDetectorBase uses for the threshold from the noise statistics </summary>
        StatisticalValues = Threshold,

        /// <summary> Names the offline spike detector view model (014) offers, numbered as Threshold, ManualThreshold, Slope </summary>
        none = Threshold,
        /// <summary>
        /// These names share numeric values with the members above, so equality cannot tell them
        /// apart: negative equals ManualThreshold and positive equals Slope. ToString may return
        /// either name. A switch cannot list two names of one value, because the case labels would
        /// be duplicates. Only the first three members carry a Description.
        /// </summary>
        negative = ManualThreshold,
        positive = Slope
    }
}
