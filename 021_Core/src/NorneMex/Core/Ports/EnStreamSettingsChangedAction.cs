namespace NorneMex.Core.Ports
{
    /// <summary>
    /// What changed in the stream settings of an out-port, handed with StreamSettingsChangedEventArgs
    /// to DataProcessingInstrument.HandleInPortStreamSettingsChanged of every connected instrument.
    /// <para>
    /// The DataInPort raises ConnectionAdded and ConnectionRemoved itself, updates its copy of the settings for
    /// ChannelChanged (with the ChannelChangedActionInfo) and DacqSettingsChanged, and after a handled change
    /// tells the instruments further down with ArrayIndexChanged, MeaLayoutChangedStart, MeaLayoutChangedFinished
    /// as they came, and with SettingsChanged for all else. The instruments and explorers raise and switch on
    /// names of their own; the names that mean the same event are one value:
    /// </para>
    /// <code>
    /// value                     the event                       raised as (sender)                     handled as (receiver)
    /// ConnectionAdded           in-port connected to out-port   DataInPort, TriggerInPort              InPortConnected (Filter), MeaLayout (CrossChannel),
    ///                                                                                                  EnPhysicalUnit (SpikeDetector), Added (SpikeAnalyzer,
    ///                                                                                                  BurstAnalyzer), Add (SpikeSorter, SweepAnalyzer),
    ///                                                                                                  StreamConnected (BetaScreen)
    /// ConnectionRemoved         connection removed              DataInPort, TriggerInPort              InPortDisconnected (Filter), SwitchOff (CrossChannel),
    ///                                                                                                  EnSetLastStreamSettings (SpikeDetector), Removed
    ///                                                                                                  (SpikeAnalyzer, BurstAnalyzer), Remove (SpikeSorter,
    ///                                                                                                  SweepAnalyzer), StreamRemoved (BetaScreen)
    /// SettingsChanged           settings of the stream changed  DataInPort (forwarding), Changed       StreamRenamed (Filter), NewStreamSettings (CrossChannel),
    ///                                                           (RawDataExplorer array), Edit          EnLayout (SpikeDetector), Changed (SpikeAnalyzer,
    ///                                                           (CrossChannel), SetChannelMapInfo-     BurstAnalyzer), Update (SpikeSorter, SweepAnalyzer)
    ///                                                           FromInstrument (BetaScreen)
    /// ArrayIndexChanged         selected electrode array        DataInPort (forwarding), Selected-     SelectedMeaAreaChanged (Filter), SelectedArrayIndex
    ///                                                           ArrayChanged (SpikeExplorer),          (CrossChannel, SweepAnalyzer), EnReset (SpikeDetector),
    ///                                                           ArrayChanged (SweepExplorer)           SelectedArrayIndexChanged (SpikeAnalyzer), SelectedArray-
    ///                                                                                                  IndexChangedFromToolMessage (BurstAnalyzer), ArrayChanged
    ///                                                                                                  (SpikeSorter)
    /// MeaLayoutChangedStart     layout change begins            DataInPort (forwarding), Configure
    ///                                                           (CrossChannel)
    /// MeaLayoutChangedFinished  layout change done              DataInPort (forwarding), SPGDialog     MeaLayoutChanged (Filter, SpikeAnalyzer), UpdateStream-
    ///                                                           (CrossChannel)                         Settings (CrossChannel), EnMultiwellUpdated (SpikeDetector),
    ///                                                                                                  MultiwellLayout (SweepAnalyzer), UpdateMeaLayout (BetaScreen)
    /// ChannelChanged            channel selection changed       HardwareIDsChanged (RawDataExplorer),  ChannelStateMapChanged (Filter, SpikeAnalyzer), ChannelStateMap
    ///                                                           ChannelStateChanged (SpikeExplorer),   (CrossChannel), EnChannelState (SpikeDetector), Channels-
    ///                                                           ChannelsSelectionChanged (Sweep-       SelectionChanged (BurstAnalyzer), ChannelStateMapUpdated
    ///                                                           Explorer), ChannelSelection (Spike-    (SpikeSorter), UpdateChannelMapInfo (BetaScreen)
    ///                                                           DetectorBase)
    /// DacqSettingsChanged       sample rate / physical units    EnSampleInterval (SpikeDetector)       SampledDataSettingsChanged (Filter), SettingStreamSettings
    ///                                                                                                  (CrossChannel), EnSampleInterval (SpikeDetector),
    ///                                                                                                  PhysicalUnitChanged (SpikeSorter)
    /// InfoStreamChanged         info stream / label changed     ALL (SpikeDetectorBase, on rename)     InfoStreamChanged (SpikeAnalyzer), InfoStreamUpdated
    ///                                                                                                  (SpikeSorter), DisplayedNameChanged (BurstAnalyzer),
    ///                                                                                                  InfoChanged (CrossChannel), UpdateStreamInfo (BetaScreen)
    /// </code>
    /// The other names are used by one part only and are values of their own.
    /// </summary>
    public enum EnStreamSettingsChangedAction
    {
        /// <summary>
        /// None is 0, the value of an unset field.
        /// </summary>
        None,
        /// <summary>
        /// The values after None are numbered implicitly from 1: ConnectionAdded is 1 and
        /// EventChannelChanged is 11. Inserting a member shifts every later number, and any stored
        /// or exchanged number with it.
        /// </summary>
        ConnectionAdded,
        ConnectionRemoved,
        SettingsChanged,
        ArrayIndexChanged,
        MeaLayoutChangedStart,
        MeaLayoutChangedFinished,
        ChannelChanged,
        DacqSettingsChanged,
        InfoStreamChanged,
        StreamSelectionChanged,
        EventChannelChanged,

        /// <summary>
        /// These names are used by one part only. Attached is 12 and SourceStreamStoppedinReadMode
        /// is 43, so none of them equals a shared event.
        /// </summary>
        Attached,
        BackgroundColourUpdated,
        BackgroundReset,
        BackgroundUpdated,
        ClearStreams,
        ConnectStream,
        ElectrodeDataUpdated,
        EnDataValidityChange,
        EnMarkerColor,
        EnMarkerFixPosition,
        EnMarkerLabel,
        EnMarkerRemoved,
        EnTemperatureValidityState,
        EnUnsolicitedData,
        FixRoisUnchecked,
        Init,
        McRackInstrumentTuple,
        NameUpdate,
        PortCardinalitySettings,
        RecCmdSaveOfflineConfig,
        RecCmdSelectElectrodes,
        RecCmdSelectMea,
        RecCmdSelectMeaGroup,
        RecCmdSelectStimulusElectrodeArray,
        RecCmdStartRecording,
        RecCmdStopRecording,
        ScalingInfoUpdated,
        /// <summary>
        /// Unlike SelectedArrayIndexChangedFromToolMessage, this name is its own value. A receiver
        /// testing for ArrayIndexChanged does not see it.
        /// </summary>
        SelectedArrayIndexChangedFromGui,
        SerializedLayout,
        SessionInfo,
        SetInitialChannelMapInfoFromDevice,
        SourceStreamStoppedinReadMode,

        /// <summary>
        /// Every alias below has an explicit value equal to a canonical member. Comparing against
        /// any of them matches all names of that event. A switch may hold only one case label per
        /// value, so an alias and its canonical name cannot both be labels. ToString and
        /// Enum.GetName return one of the names for a shared value, and which one is not specified.
        /// </summary>
        InPortConnected = ConnectionAdded,
        /// <summary>
        /// MeaLayout and EnPhysicalUnit mean ConnectionAdded here, not a layout or unit change.
        /// </summary>
        MeaLayout = ConnectionAdded,
        EnPhysicalUnit = ConnectionAdded,
        Added = ConnectionAdded,
        Add = ConnectionAdded,
        StreamConnected = ConnectionAdded,

        InPortDisconnected = ConnectionRemoved,
        SwitchOff = ConnectionRemoved,
        /// <summary>
        /// EnSetLastStreamSettings is ConnectionRemoved.
        /// </summary>
        EnSetLastStreamSettings = ConnectionRemoved,
        Removed = ConnectionRemoved,
        Remove = ConnectionRemoved,
        StreamRemoved = ConnectionRemoved,

        StreamRenamed = SettingsChanged,
        NewStreamSettings = SettingsChanged,
        EnLayout = SettingsChanged,
        Changed = SettingsChanged,
        Update = SettingsChanged,
        Edit = SettingsChanged,
        SetChannelMapInfoFromInstrument = SettingsChanged,

        SelectedMeaAreaChanged = ArrayIndexChanged,
        SelectedArrayIndex = ArrayIndexChanged,
        /// <summary>
        /// EnReset is ArrayIndexChanged.
        /// </summary>
        EnReset = ArrayIndexChanged,
        SelectedArrayIndexChanged = ArrayIndexChanged,
        SelectedArrayIndexChangedFromToolMessage = ArrayIndexChanged,
        ArrayChanged = ArrayIndexChanged,
        SelectedArrayChanged = ArrayIndexChanged,

        /// <summary>
        /// Configure is the only second name for MeaLayoutChangedStart.
        /// </summary>
        Configure = MeaLayoutChangedStart,

        MeaLayoutChanged = MeaLayoutChangedFinished,
        /// <summary>
        /// UpdateStreamSettings is the end of a layout change, not SettingsChanged.
        /// </summary>
        UpdateStreamSettings = MeaLayoutChangedFinished,
        EnMultiwellUpdated = MeaLayoutChangedFinished,
        MultiwellLayout = MeaLayoutChangedFinished,
        UpdateMeaLayout = MeaLayoutChangedFinished,
        SPGDialog = MeaLayoutChangedFinished,

        ChannelStateMapChanged = ChannelChanged,
        ChannelStateMap = ChannelChanged,
        EnChannelState = ChannelChanged,
        ChannelsSelectionChanged = ChannelChanged,
        ChannelStateMapUpdated = ChannelChanged,
        UpdateChannelMapInfo = ChannelChanged,
        HardwareIDsChanged = ChannelChanged,
        ChannelStateChanged = ChannelChanged,
        ChannelSelection = ChannelChanged,

        SampledDataSettingsChanged = DacqSettingsChanged,
        /// <summary>
        /// SettingStreamSettings is DacqSettingsChanged, not SettingsChanged.
        /// </summary>
        SettingStreamSettings = DacqSettingsChanged,
        EnSampleInterval = DacqSettingsChanged,
        PhysicalUnitChanged = DacqSettingsChanged,

        InfoStreamUpdated = InfoStreamChanged,
        DisplayedNameChanged = InfoStreamChanged,
        InfoChanged = InfoStreamChanged,
        UpdateStreamInfo = InfoStreamChanged,
        /// <summary>
        /// ALL is only InfoStreamChanged, 9, not a catch-all. A member added after it without a
        /// value would get 10 and collide with StreamSelectionChanged.
        /// </summary>
        ALL = InfoStreamChanged
    }
}
