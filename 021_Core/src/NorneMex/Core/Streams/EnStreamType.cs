namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Short type name of a stream (the StreamType of a StreamID and of a PortID).
    /// Holds every name the parts of the program use; names that are only spellings of one another
    /// (TimeStamp/Timestamps, SpikeTimeStamps/SpikeTimestamps, TriggerEvents/TriggerEvent) are one value.
    /// </summary>
    public enum EnStreamType
    {
        /// <summary>
        /// NotSpecified is the first member and so the value 0, the value an unset field holds.
        /// </summary>
        NotSpecified,
        GenericContinuous,
        GenericTriggered,
        CombinedTimestampsAndSegments,
        Analog,
        AuxData,
        AUXSignal,
        Current,
        DigitalData,
        EnAnalogInStream,
        EnDigitalInStream,
        EnElectrodeStream,
        EnEventStream,
        EnSegmentStream,
        EnTimeStampStream,
        Event,
        Framelike,
        LevelStream,
        Nx1,
        Quality,
        SamplingAttributeStream,
        Segment,
        Spike,
        SpikeDetector,
        Sweep,
        Tags,
        TbsiQuality,
        TemporalAttributeStream,
        Timestamps,
        Trigger,
        TriggerEvent,
        Voltage,

        TimeStamp = Timestamps,
        /// <summary>
        /// SpikeTimestamps is itself an alias of Timestamps, so SpikeTimeStamps, TimeStamp,
        /// EnSpikeTimestamps and DetectedSpikesWaveform8 are all the one value Timestamps.
        /// </summary>
        SpikeTimeStamps = SpikeTimestamps,
        TriggerEvents = TriggerEvent,

        // what the ports of the explorers and instruments name the same data by (EnStreamSpecificType tells them apart further):
        // electrode data (filter, spike detector, cross-channel; MellaNo's instruments look the ports up as EnRawData, Electrode)
        AnalogData = Analog,
        /// <summary>
        /// Inserting a base member above shifts the numbers of all later members and of the aliases
        /// that refer to them.
        /// </summary>
        Sampled = Analog,
        EnRawData = Analog,
        Electrode = Analog,
        // the electrode stream of a recording (015's settings file; RawDataExplorer finds its out-port as Hardware,
        // its view model picks the file's streams as Data)
        ElectrodeRawData = Analog,
        Hardware = Analog,
        Data = Analog,
        // spike cutouts out of the spike detector (EnSpikeSweeps in MellaNo) and the SpikeExplorer, into the spike sorter
        EnSpikeSweeps = Segment,
        SPIKE_CUT_OUT = Segment,
        Sampled16BitData = Segment,
        // the spike cutouts of a recording (015; the SpikeExplorer's open-file dialog lists them as DetectedSpikes)
        SpikeCutouts = Segment,
        DetectedSpikes = Segment,
        // spike timestamps out of the spike detector (EnSpikeTimestamps in MellaNo)
        EnSpikeTimestamps = Timestamps,
        // the spike timestamps of a recording (015; the SpikeExplorer's open-file dialog lists them as DetectedSpikesWaveform8)
        SpikeTimestamps = Timestamps,
        DetectedSpikesWaveform8 = Timestamps,
        // sweeps out of the SweepExplorer, into the sweep analyzer
        StreamDFx = Sweep,
        // the sweeps of a recording (015; the SweepExplorer's open-file dialog lists them as Waveform32)
        StimSpikeCutouts = Sweep,
        Waveform32 = Sweep
    }
}
