namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Specific type of a stream, goes further than EnStreamType (the SpecificType of a StreamID and the
    /// StreamSpecificType of a PortID). DontCare on an in-port accepts any specific type.
    /// Holds every name the parts of the program use; names that are only spellings of one another
    /// (SpikeTimestamp/SpikeTimestamps, SpikeCutout/SpikeCutouts, Tbsi/TBSI) are one value.
    /// </summary>
    public enum EnStreamSpecificType
    {
        /// <summary>
        /// DontCare is the first member and so the value 0, which is what an unset field of this
        /// type holds.
        /// </summary>
        DontCare,
        Undefiend,
        /// <summary>
        /// Members without an explicit value are numbered in order, and every alias below points at
        /// one of them. Inserting a member renumbers all later members and their aliases.
        /// </summary>
        AccelerationData,
        Accelerometer,
        AnalogRawData,
        AUX_ANALOG,
        ChannelMapping,
        Client,
        CrossChannelData,
        DACq,
        DataStreamType_Videolystore,
        DigitalEvents,
        DigitalRawData,
        DigitalTtlLevel,
        ElectrodeData,
        ElectrodeData_SourceStream_Copy,
        ElectrodeData_Trace,
        ElectrodeData_Trace_Downsampled,
        EnAnalog,
        EnAnalogEvent,
        EnAnalogIn,
        EnAuxiliaryEvent,
        EnDigitalEvent,
        EnDigitalIn,
        EnFiltered,
        EnSegment,
        EnTimeStamp,
        Event,
        EventChannel,
        EventStore,
        ExtEventChange,
        FilteredData,
        Gyroscope,
        GyroscopeData,
        HighpassFiltered,
        HwAnalog,
        HwDigitalIn,
        HwDigitalOut,
        HwDigitalOutMe2100of30,
        HwDigitalOutMea2100,
        HwDigitalOutW2100,
        ImpedanceData,
        IntegerSegment,
        LL,
        NeuroRadiusExtractedSpikes,
        Nx1Diagnostic,
        Nx1DigitalIo,
        Nx1Impedance,
        Nx1Quality,
        Nx1Sterg,
        Nx1TsbiElectrodeQuality,
        OfflineSpikeDetectorCutout,
        OptogeneticStimulation,
        OptoStim,
        Quality,
        QualityData,
        RawData,
        ScuSidebandData,
        Server,
        Short,
        SidebandData,
        SingleStream,
        SmG,
        SourceStreamSpecific_electrode_Filtered,
        SpikeTimestamps,
        Sweeps,
        TBSI,
        Temperature,
        TemperatureData,
        TrendData,
        TriggeredRawData,
        Vega,
        VegaTriggered,

        /// <summary>
        /// The forward reference is allowed: SpikeCutout takes the value that SpikeCutouts gets
        /// further down, which is IntegerSegment, so all three compare equal. A switch cannot list
        /// two names of one value as separate cases.
        /// </summary>
        SpikeTimestamp = SpikeTimestamps,
        SpikeCutout = SpikeCutouts,
        Tbsi = TBSI,

        // what the ports of the explorers and instruments name the same data by (the in-port takes the out-port's data):
        // electrode data from the RawDataExplorer (its open-file dialog, 024's saved connections), into and out of the filter,
        // into the spike detector, the cross-channel instrument and BetaScreen
        Analog = ElectrodeData,
        ElectrodeRaw = ElectrodeData,
        ElectrodeRaw2 = ElectrodeData,
        RawDataAnalog = ElectrodeData,
        Sampled_Voltage = ElectrodeData,
        // the electrode raw data stream of a recording (015's settings file), as the RawDataExplorer picks it (AnalogData)
        // and as its out-port stands before a file is opened (SingleChannel)
        Default = ElectrodeData,
        AnalogData = ElectrodeData,
        SingleChannel = ElectrodeData,
        /// <summary>
        /// Filter output names map to FilteredData, not ElectrodeData, so filtered and raw
        /// electrode streams stay distinguishable.
        /// </summary>
        FilterUnits = FilteredData,
        // the electrode streams of a recording as StreamSettings.GetMeaLayout looks for them (015 writes them as above)
        RawSignals = ElectrodeData,
        FilteredSignals = FilteredData,
        ConstantSweeps = Sweeps,
        // out of the cross-channel instrument
        Sampled_XC = CrossChannelData,
        // spike timestamps out of the spike detector and the SpikeExplorer, into the spike and burst analyzers
        IntegerTimeStamp = SpikeTimestamps,
        SpikeTimestampStream = SpikeTimestamps,
        DigitalEventData = SpikeTimestamps,
        Spike = SpikeTimestamps,
        // the spike timestamps of a recording as the SpikeExplorer's open-file dialog and view model pick them
        TimestampsCutoutValuesFilteredInt32 = SpikeTimestamps,
        Timestamps = SpikeTimestamps,
        // spike cutouts out of the spike detector and the SpikeExplorer, into the spike sorter
        CutoutStream = IntegerSegment,
        DataSpikeContainerDescriptor = IntegerSegment,
        // the spike cutouts of a recording (015), as the SpikeExplorer's open-file dialog and view model pick them
        SpikeCutouts = IntegerSegment,
        CutoutValuesFilteredInt32 = IntegerSegment,
        Cutouts = IntegerSegment,
        // sweeps out of the SweepExplorer, into the sweep analyzer
        FloatingPointSegment = Sweeps,
        // the sweeps of a recording (015), as the SweepExplorer's open-file dialog picks them
        StimSpikeCutouts = Sweeps,
        ValuesInt32 = Sweeps
    }
}
