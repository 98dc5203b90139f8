/*
 * Connects an instrument's input to upstream DataOutPorts and forwards their traffic to the parent
 * instrument. On connect, it copies the out port's stream settings into InPortStreamSettings,
 * subscribes handlers to all of the out port's events, and announces the new connection;
 * disconnect undoes these steps. Most handlers cast ID.ParentInstrument to
 * DataProcessingInstrument and forward the event unchanged. Stream settings changes update the
 * local copy, stamp the device ID on the parent's out ports, go to the instrument, and, if the
 * instrument handled them, are re-raised on every parent out port so they travel further
 * downstream.
 */
using System;
using System.Collections.Generic;
using NorneMex.Core;
using NorneMex.Core.Streams;
using Branelor.DeviceTools;
using NorneMex.Utilities;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Represents a port that is able to acquire data, handle events or send / receive other informations
    /// </summary>
    public class DataInPort : InputPort, IDataInPort
    {
        #region Public Properties

        /// <summary>
        /// Array containing all in-port's stream settings
        /// </summary>
        public List<StreamSettings> InPortStreamSettings { get; set; }

        #endregion

        /// <summary>
        /// The settings list starts empty. It gains one entry per connect whose out port carries
        /// settings.
        /// </summary>
        public DataInPort(PortID portID, EnPortMultiplicity multiplicity)
        {
            InPortStreamSettings = new List<StreamSettings>();
            ID = portID;
            PortMultiplicity = multiplicity;
        }

        /// <summary>
        /// The connection is counted even when the out port has no stream settings. In that case no
        /// local copy is stored, and the change event is still built from the null settings.
        /// </summary>
        public override void HandleConnectToOutPort(ISolnenorSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // add out port to number of connections
            NumberOfConnections++;

            // if the streamsettings of the port got sent and are not null, add one to this ports streamsettings lists
            if (outPort.OutPortStreamSettings != null)
                AddStreamSettingsToPort(outPort, inInstrument);

            // bind all out port events in the instrument's reaction - method (to callback from out port)
            outPort.EvtData += reactionOnDataInPortEvtData;
            // Each subscription in this block has a matching unsubscription in
            // HandleDisconnectFromOutPort. A newly added event needs both lines, or its handler
            // stays attached after disconnect.
            outPort.EvtStopPacket += reactionOnDataInPortEvtStopPacket;
            outPort.EvtExplorerDataPacket += reactionOnDataInPortEvtExplorerDataPacket;
            outPort.EvtExplorerStarted += reactionOnDataInPortEvtExplorerStarted;
            outPort.EvtExplorerFinished += reactionOnDataInPortEvtExplorerFinished;
            outPort.EvtSpikeTimestamps += reactionOnDataInPortEvtSpikeTimestamps;
            outPort.EvtEventTimestamps += reactionOnDataInPortEvtTimestamps;
            outPort.EvtDataSegments += reactionOnDataInPortEvtDataSegment;
            outPort.EvtDataSweeps += reactionOnDataInPortEvtDataSweeps;
            outPort.EvtStreamSettingsChanged += reactionOnDataInPortEvtStreamSettingsChanged;
            outPort.EvtDataAcquisitionCanceled += reactionOnDataInPortEvtDataAcquisitionCanceled;
            outPort.EvtFirstData += reactionOnProgressEventFirstData;
            outPort.EvtProgress += reactionOnProgressEvtProgress;
            outPort.EvtExplorerXAxisPosition += reactionOnExplorerXAxisPosition;
            outPort.EvtTriggerTimestamps += reactionOnTriggerTimestamps;

            // send evt stream settings changed (with event args containing all settings)
            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
            // ConnectionAdded falls into the default branch of sendStreamSettingsChanged, so no
            // lookup in InPortStreamSettings happens. The deserialize flag and device ID are
            // passed straight through to the instrument.
            sendStreamSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
        }

        /// <summary>
        /// Every forwarder below needs the parent instrument to be a DataProcessingInstrument.
        /// Otherwise the cast throws InvalidCastException.
        /// </summary>
        private void reactionOnDataInPortEvtExplorerDataPacket(DataEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerData(a);
        }

        private void reactionOnDataInPortEvtExplorerStarted(long a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerStarted(a);
        }

        private void reactionOnDataInPortEvtExplorerFinished()
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerFinished();
        }

        /// <summary>
        /// The parent instrument handles the cancel first. The same reason is then relayed through
        /// each of the parent's out ports, so cancellation cascades to every instrument further
        /// downstream.
        /// </summary>
        private void reactionOnDataInPortEvtDataAcquisitionCanceled(DataOutPort.EnCancelReason a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).HandleDataAcquisitionCanceled(a);
            foreach (DataOutPort dataOutPort in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                dataOutPort.SendEvtDataAcquisitionCanceled(a);
            }
        }

        /// <summary>
        /// Runs four steps in order: refresh the local copy for channel or acquisition changes,
        /// stamp deviceID on the parent's out ports, let the instrument react, then re-raise on the
        /// out ports only if the instrument set handled.
        /// </summary>
        private void sendStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction action, bool isFromDeserialize, DeviceID deviceID)
        {
            switch (action)
            {
                case EnStreamSettingsChangedAction.ChannelChanged:
                case EnStreamSettingsChangedAction.DacqSettingsChanged:
                    {
                        // find the according stream settings to update
                        var tmpIndex = InPortStreamSettings.FindIndex(a => a.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

                        if (action == EnStreamSettingsChangedAction.ChannelChanged)
                        {
                            var result = InPortStreamSettings[tmpIndex].ChannelStateMap.CompareSelectedHwIDs(args.StreamSettings.ChannelStateMap);
                            ChannelChangedActionInfo channelChangedActionInfo = new ChannelChangedActionInfo(result.Item1, result.Item2);
                            args.ChannelChangedActionInfo = channelChangedActionInfo;
                        }

                        // ... and update it to the new settings
                        InPortStreamSettings[tmpIndex] = args.StreamSettings.CopyForNewPort(this, args.SourcePort, ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);
                    }
                    break;
                default:
                    break;
            }

            // Runs for every action. On ConnectionRemoved, deviceID is null, so each out port's
            // DeviceID is cleared.
            foreach (DataOutPort item in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                item.OutPortStreamSettings.DeviceID = deviceID;
            }

            // handle changes on in port (in child instrument)
            ((DataProcessingInstrument)ID.ParentInstrument).HandleInPortStreamSettingsChanged(args, action, out bool handled, isFromDeserialize, deviceID);

            // after they are updated, raise the stream setting changed event in out port
            // (to tell its following instruments, what has changed)
            if (handled)
            {
                // ArrayIndexChanged and the two MeaLayout actions keep their own action type
                // downstream. Every other action is re-raised as SettingsChanged. For example, a
                // ChannelChanged arriving here leaves each out port as SettingsChanged, carrying
                // that out port's own settings rather than the incoming ones.
                foreach (DataOutPort item in ID.ParentInstrument.Ports.GetDataOutPorts())
                {
                    if (action == EnStreamSettingsChangedAction.ArrayIndexChanged
                        || action == EnStreamSettingsChangedAction.MeaLayoutChangedStart
                        || action == EnStreamSettingsChangedAction.MeaLayoutChangedFinished)
                        item.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(item.OutPortStreamSettings, item, action));
                    else
                        item.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(item.OutPortStreamSettings, item, EnStreamSettingsChangedAction.SettingsChanged));
                }
            }
        }

        private void reactionOnTriggerTimestamps(TriggerTimestampsEventArgs a)
        {
            // A Guid is built only when Event.Info holds at least one element. A null or empty
            // Info gives a null guid in the TriggerEventArgs.
            Guid? guid = a?.Event?.Info?.Length > 0 ? GuidConverter.GuidFromIntArray(a.Event.Info) : (Guid?)null;
            TriggerEventArgs args = new TriggerEventArgs(a.Event.TimeStamp, a.StreamID, a.Event.EventID, guid);
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtTriggerEvent(args);
        }

        /// <summary>
        /// Changes arriving from upstream are always treated as not from deserialization. The
        /// device ID comes from the source out port's current settings.
        /// </summary>
        private void reactionOnDataInPortEvtStreamSettingsChanged(StreamSettingsChangedEventArgs a)
        {
            sendStreamSettingsChanged(a, a.ChangedAction, false, a.SourcePort.OutPortStreamSettings.DeviceID);
        }

        /// <summary>
        /// Plain forwarders follow. Each passes its event args unchanged to the matching handler on
        /// the parent instrument.
        /// </summary>
        private void reactionOnDataInPortEvtData(DataPacketEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtData(a);
        }

        private void reactionOnDataInPortEvtStopPacket(StopPacketEventsArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtStopPacket(a);
        }

        private void reactionOnDataInPortEvtSpikeTimestamps(SpikeTimestampsEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtSpikeTimestamps(a);
        }

        private void reactionOnDataInPortEvtTimestamps(EventTimestampsEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtTimestamps(a);
        }

        private void reactionOnDataInPortEvtDataSegment(DataSegmentEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtDataSegment(a);
        }

        private void reactionOnDataInPortEvtDataSweeps(DataSweepsEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtDataSweeps(a);
        }

        private void reactionOnProgressEventFirstData(ProgressEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtFirstData(a);
        }

        private void reactionOnProgressEvtProgress(ProgressEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtProgress(a);
        }

        private void reactionOnExplorerXAxisPosition(ExplorerXAxisPositionEventArgs a)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerXAxisPosition(a);
        }

        /// <summary>
        /// The whole disconnect, including the connection count and unsubscription, runs only if a
        /// settings entry with this origin port is found. Otherwise the call does nothing.
        /// </summary>
        public override void HandleDisconnectFromOutPort(PortID outPort)
        {
            // unbind the out ports events in this instruments reaction - method
            if (removeStreamSettingsForPort(outPort))
            {
                // remove out port from number of connections
                NumberOfConnections--;

                // Only the PortID is passed in, so the actual DataOutPort object is looked up
                // among its own instrument's out ports. That object is needed to read its settings
                // and to detach the handlers.
                var tmpOutPort = outPort.ParentInstrument.Ports.GetDataOutPorts().Find(a => a.ID.Equals(outPort));
                var args = new StreamSettingsChangedEventArgs(tmpOutPort.OutPortStreamSettings, tmpOutPort, EnStreamSettingsChangedAction.ConnectionRemoved);
                // The removal is announced while the handlers are still attached. Passing null as
                // deviceID clears DeviceID on this instrument's out ports.
                sendStreamSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionRemoved, false, null);

                // These lines mirror the subscriptions made in HandleConnectToOutPort, one for
                // one.
                tmpOutPort.EvtData -= reactionOnDataInPortEvtData;
                tmpOutPort.EvtStopPacket -= reactionOnDataInPortEvtStopPacket;
                tmpOutPort.EvtExplorerDataPacket -= reactionOnDataInPortEvtExplorerDataPacket;
                tmpOutPort.EvtExplorerStarted -= reactionOnDataInPortEvtExplorerStarted;
                tmpOutPort.EvtExplorerFinished -= reactionOnDataInPortEvtExplorerFinished;
                tmpOutPort.EvtSpikeTimestamps -= reactionOnDataInPortEvtSpikeTimestamps;
                tmpOutPort.EvtEventTimestamps -= reactionOnDataInPortEvtTimestamps;
                tmpOutPort.EvtDataSegments -= reactionOnDataInPortEvtDataSegment;
                tmpOutPort.EvtDataSweeps -= reactionOnDataInPortEvtDataSweeps;
                tmpOutPort.EvtStreamSettingsChanged -= reactionOnDataInPortEvtStreamSettingsChanged;
                tmpOutPort.EvtDataAcquisitionCanceled -= reactionOnDataInPortEvtDataAcquisitionCanceled;
                tmpOutPort.EvtFirstData -= reactionOnProgressEventFirstData;
                tmpOutPort.EvtProgress -= reactionOnProgressEvtProgress;
                tmpOutPort.EvtExplorerXAxisPosition -= reactionOnExplorerXAxisPosition;
                tmpOutPort.EvtTriggerTimestamps -= reactionOnTriggerTimestamps;
            }
        }

        /// <summary>
        /// Find returns the first entry with this origin port, so only one entry is removed per
        /// call. The instrument is told which settings were removed after they leave the list.
        /// </summary>
        private bool removeStreamSettingsForPort(PortID outPort)
        {
            StreamSettings settings = InPortStreamSettings.Find(a => a.OriginPortID.Equals(outPort));
            if (settings == null)
                return false;

            InPortStreamSettings.Remove(settings);
            ((DataProcessingInstrument)ID.ParentInstrument).HandleRemovedDataInPortConnection(settings);

            return true;
        }

        /// <summary>
        /// Stores a per-port copy, so later changes on this instrument's settings do not alter the
        /// source out port's object.
        /// </summary>
        private void AddStreamSettingsToPort(DataOutPort outPort, ISolnenorSuiteInstrument inInstrument)
        {
            // the arriving "outport" references the source port (since it is the source of the incoming events after all)
            // its streamsettings have to be copied, since we want to have each layer its own streamsettings
            var tmp = outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings);
            // Entries are appended, so the list order follows connection order. The instrument is
            // notified only after the copy is in the list.
            InPortStreamSettings.Add(tmp);
            // handle the settings added. child instruments overwrite this method to provide functionality related to this port
            ((DataProcessingInstrument)ID.ParentInstrument).HandleAddedDataInPortConnection(tmp);
        }
    }
}
