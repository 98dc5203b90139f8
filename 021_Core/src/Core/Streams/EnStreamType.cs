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
        AuxData,
        AUXSignal,
        Current,
        Data,
        DetectedSpikes,
        DetectedSpikesWaveform8,
        DigitalData,
        ElectrodeRawData,
        EnAnalogInStream,
        EnDigitalInStream,
        EnElectrodeStream,
        EnEventStream,
        EnSegmentStream,
        EnTimeStampStream,
        Event,
        Framelike,
        Hardware,
        LevelStream,
        Nx1,
        Quality,
        SamplingAttributeStream,
        Segment,
        Spike,
        SpikeCutouts,
        SpikeDetector,
        SpikeTimestamps,
        StimSpikeCutouts,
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
        TriggerEvents = TriggerEvent,

        // what the ports of the explorers and instruments name the same data by (EnStreamSpecificType tells them apart further):
        // electrode data (filter, spike detector, cross-channel; MellaNo's instruments look the ports up as EnRawData, Electrode)
        AnalogData = Analog,
        Sampled = Analog,
        EnRawData = Analog,
        Electrode = Analog,
        // spike cutouts out of the spike detector (EnSpikeSweeps in MellaNo) and the SpikeExplorer, into the spike sorter
        EnSpikeSweeps = Segment,
        SPIKE_CUT_OUT = Segment,
        Sampled16BitData = Segment,
        // spike timestamps out of the spike detector (EnSpikeTimestamps in MellaNo)
        EnSpikeTimestamps = Timestamps,
        // sweeps out of the SweepExplorer, into the sweep analyzer
        StreamDFx = Sweep
    }
}
