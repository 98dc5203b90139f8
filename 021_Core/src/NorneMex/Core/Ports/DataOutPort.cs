/*
 * A port that carries one configured data stream out to its subscribers. It holds the stream
 * settings and a connection count, and exposes events that producers raise by calling the matching
 * Send methods. Live data and stop packets form one group of events. The data-explorer group
 * covers explorer start and finish, file event bundles, timestamps, segments, sweeps, settings
 * changes, cancellation, progress and x-axis position. Each Send method raises its event only when
 * a handler is attached, so sending with no subscriber does nothing.
 */
using System;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Implementation of the IPort interface for binary data output (DataOutPort).
    /// </summary>
    public class DataOutPort : Port, IDataOutPort
    {
        /// <summary>
        /// This is the stream settings object which defines the data stream which should be provided through this port.
        /// </summary>
        public StreamSettings OutPortStreamSettings { get; set; }

        /// <summary>
        /// Constructur.
        /// </summary>
        public DataOutPort(PortID portID, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            ID = portID;
            PortMultiplicity = multiplicity;
            OutPortStreamSettings = streamSettings;
            // The description is copied from the stream's ID name, so a null streamSettings throws
            // here.
            Description = streamSettings.StreamID.Name;
        }

        public void RemoveOutgoingConnection()
        {
            // Lowers the inherited connection count by one on each call, with no other
            // bookkeeping.
            NumberOfConnections--;
        }

        #region events
        #region live-data events
        public event Action<DataPacketEventArgs> EvtData;

        public event Action<StopPacketEventsArgs> EvtStopPacket;

        /// <summary>
        /// Send argumnets.
        /// </summary>
        public void SendEvtNewData(DataPacketEventArgs args)
        {
            // The null-conditional invoke reads the delegate once, so a handler removed on another
            // thread between the check and the call cannot cause a null reference. Handlers run
            // synchronously on the caller's thread in subscription order, and an exception from
            // one handler skips the handlers after it. The same pattern holds for every Send
            // method below.
            EvtData?.Invoke(args);
        }

        /// <summary>
        /// Raised when a stop packet has been processed by the upstream stream
        /// </summary>
        /// <param name="args"></param>
        public void SendEvtStopPacket(StopPacketEventsArgs args)
        {
            EvtStopPacket?.Invoke(args);
        }
        #endregion live-data-events

        #region data-explorer-events

        public event Action<DataEventArgs> EvtExplorerDataPacket;

        public event Action<EventBundlesFromFileEventArgs> EvtExplorerEventBundlesFromFile;

        /// <summary>
        /// The long argument is the start time passed to SendEvtExplorerStarted.
        /// </summary>
        public event Action<long> EvtExplorerStarted;

        public event Action EvtExplorerFinished;

        public event Action<SpikeTimestampsEventArgs> EvtSpikeTimestamps;

        public event Action<EventTimestampsEventArgs> EvtEventTimestamps;

        public event Action<TriggerTimestampsEventArgs> EvtTriggerTimestamps;

        public event Action<DataSegmentEventArgs> EvtDataSegments;

        public event Action<DataSweepsEventArgs> EvtDataSweeps;

        public event Action<StreamSettingsChangedEventArgs> EvtStreamSettingsChanged;

        public event Action<EnCancelReason> EvtDataAcquisitionCanceled;

        /// <summary>
        /// Reasons carried by EvtDataAcquisitionCanceled, distinguishing a manual stop from a
        /// hardware error.
        /// </summary>
        public enum EnCancelReason { ManualStop, HardwareError };

        public event Action<ProgressEventArgs> EvtFirstData;

        public event Action<ProgressEventArgs> EvtProgress;

        public event Action<ExplorerXAxisPositionEventArgs> EvtExplorerXAxisPosition;

#region mapping to interface functions
        public void SendEvtExplorerDatapacket(DataEventArgs args)
        {
            EvtExplorerDataPacket?.Invoke(args);
        }

        public void SendEvtExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
        {
            EvtExplorerEventBundlesFromFile?.Invoke(args);
        }

        public void SendEvtExplorerStarted(long startTime)
        {
            EvtExplorerStarted?.Invoke(startTime);
        }

        public void SendEvtExplorerFinished()
        {
            EvtExplorerFinished?.Invoke();
        }

        public void SendEvtNewSpikeTimestamps(SpikeTimestampsEventArgs args)
        {
            EvtSpikeTimestamps?.Invoke(args);
        }

        public void SendEvtNewEventTimestamps(EventTimestampsEventArgs args)
        {
            EvtEventTimestamps?.Invoke(args);
        }

        public void SendEvtNewTriggerTimestamps(TriggerTimestampsEventArgs args)
        {
            EvtTriggerTimestamps?.Invoke(args);
        }

        public void SendEvtNewDataSegemnts(DataSegmentEventArgs args)
        {
            EvtDataSegments?.Invoke(args);
        }

        public void SendEvtNewDataSweeps(DataSweepsEventArgs args)
        {
            EvtDataSweeps?.Invoke(args);
        }

        public void SendEvtStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            EvtStreamSettingsChanged?.Invoke(args);
        }

        /// <summary>
        /// Forwards the cancel reason unchanged to every subscriber.
        /// </summary>
        public void SendEvtDataAcquisitionCanceled(EnCancelReason cancelReason)
        {
            EvtDataAcquisitionCanceled?.Invoke(cancelReason);
        }

        /// <summary>
        /// These three senders are virtual, so a derived port can change how first-data, progress
        /// and x-axis position notifications are raised. The other Send methods cannot be
        /// overridden.
        /// </summary>
        public virtual void SendEvtFirstData(ProgressEventArgs obj)
        {
            EvtFirstData?.Invoke(obj);
        }

        public virtual void SendEvtProgress(ProgressEventArgs obj)
        {
            EvtProgress?.Invoke(obj);
        }

        public virtual void SendEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs obj)
        {
            EvtExplorerXAxisPosition?.Invoke(obj);
        }
        #endregion mapping to interfaces
        #endregion data-explorer-events
        #endregion events
    }
}
