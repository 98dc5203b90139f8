namespace NorneMex.Core.Ports
{
    /// <summary>
    /// What a synchronization message (SyncMessageEventArgs) asks for.
    /// <para>
    /// Senders and receivers name the same message differently; these names are one value:
    /// </para>
    /// <code>
    /// value               raised as (sender)                                         handled as (receiver)
    /// Open                OpenFile (RawDataExplorer), OpenVideoFilename (SpikeExplorer),
    ///                     OpenMedia (analyzer main window), Open (video player)       Open (video player)
    /// Close               Send (ExplorerWithEvents.SendSyncVideoClose)               Close (video player)
    /// TimeChanged         SkipToTimestamp (RawDataExplorer), SetSyncTime (SpikeExplorer)  TimeChanged (video player)
    /// MessageInformation  MessageInformation (video player annotation)                SkipToTrigger (RawDataExplorer),
    ///                                                                                 Annotation (SpikeExplorer)
    /// TimeInformation     TimeInformation (video player), SeekTime (OfflineSweepAnalyzer)  any other action (explorers)
    /// </code>
    /// </summary>
    public enum EnSyncMessageAction
    {
        /// <summary>
        /// Open is 0, so an unset action reads as Open.
        /// </summary>
        Open,
        Close,
        TimeChanged,
        TimeInformation,
        MessageInformation,

        /// <summary>
        /// The aliases share their canonical values, and ToString may give either name. A member
        /// added last without a value gets 5, which is still unused.
        /// </summary>
        OpenFile = Open,
        OpenVideoFilename = Open,
        OpenMedia = Open,
        Send = Close,
        SkipToTimestamp = TimeChanged,
        SetSyncTime = TimeChanged,
        SeekTime = TimeInformation,
        Annotation = MessageInformation,
        SkipToTrigger = MessageInformation
    }
}
