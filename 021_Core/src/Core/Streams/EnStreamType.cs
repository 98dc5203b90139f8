namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Short type name of a stream (the StreamType of a StreamID and of a PortID).
    /// Holds every name the parts of the program use; names that are only spellings of one another
    /// (TimeStamp/Timestamps, SpikeTimeStamps/SpikeTimestamps, TriggerEvents/TriggerEvent) are one value.
    /// </summary>
    public enum EnStreamType
    {
        NotSpecified,
        GenericContinuous,
        GenericTriggered,
        CombinedTimestampsAndSegments,
        Analog,
        AnalogData,
        AuxData,
        AUXSignal,
        Current,
        Data,
        DetectedSpikes,
        DetectedSpikesWaveform8,
        DigitalData,
        Electrode,
        ElectrodeRawData,
        EnAnalogInStream,
        EnDigitalInStream,
        EnElectrodeStream,
        EnEventStream,
        EnRawData,
        EnSegmentStream,
        EnSpikeSweeps,
        EnSpikeTimestamps,
        EnTimeStampStream,
        Event,
        Framelike,
        Hardware,
        LevelStream,
        Nx1,
        Quality,
        Sampled,
        Sampled16BitData,
        SamplingAttributeStream,
        Segment,
        Spike,
        SPIKE_CUT_OUT,
        SpikeCutouts,
        SpikeDetector,
        SpikeTimestamps,
        StimSpikeCutouts,
        StreamDFx,
        Sweep,
        Tags,
        TbsiQuality,
        TemporalAttributeStream,
        Timestamps,
        Trigger,
        TriggerEvent,
        Voltage,
        Waveform32,

        TimeStamp = Timestamps,
        SpikeTimeStamps = SpikeTimestamps,
        TriggerEvents = TriggerEvent
    }
}
