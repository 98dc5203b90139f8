/*
 * Implements an input port of a data-processing instrument that receives trigger timestamps,
 * progress, stream-settings changes and event bundles from connected data out-ports. On connect it
 * stores a copy of the out-port's stream settings made by CopyForNewPort, subscribes to four
 * out-port events and reports ConnectionAdded. On disconnect it removes that copy, reports
 * ConnectionRemoved and then unsubscribes. OnSettingsChanged refreshes the stored copy, writes the
 * device ID onto every out-port of the parent instrument and lets the parent handle the change. If
 * the parent asks for it, the change is raised again on each out-port. The event handlers pass
 * their data to the parent instrument cast to a concrete instrument type.
 */
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    public class TriggerInPort : InputPort, IDataInPort
    {
        /// <summary>
        /// Holds one copy per connected out-port. Updates find a copy by StreamID.Guid and removal
        /// finds it by OriginPortID.
        /// </summary>
        public List<StreamSettings> InPortStreamSettings { get; set; }

        public TriggerInPort(PortID portID, EnPortMultiplicity multiplicity)
        {
            InPortStreamSettings = new List<StreamSettings>();
            ID = portID;
            PortMultiplicity = multiplicity;
        }

        public override void HandleConnectToOutPort(ISolnenorSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
        {
            NumberOfConnections++;
            if (outPort.OutPortStreamSettings != null)
            {
                // The copy must be added before OnSettingsChanged runs, because the
                // ConnectionAdded path looks up an existing entry with the same Guid.
                ConvertOutPortStreamSettingsToInPortStreamSettings(outPort, inInstrument);
            }

            outPort.EvtTriggerTimestamps += OnEvtTriggerTimestamps;
            outPort.EvtProgress += OnEvtProgress;
            outPort.EvtStreamSettingsChanged += OnEvtOutPortStreamSettingsChanged;
            outPort.EvtExplorerEventBundlesFromFile += OnEvtExplorerEventBundlesFromFile;

            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
            // With ConnectionAdded, OnSettingsChanged replaces the entry just added with a fresh
            // copy and spreads deviceID to the parent's out-ports.
            OnSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
        }

        public override void HandleDisconnectFromOutPort(PortID outPortID)
        {
            NumberOfConnections--;
            // The copied settings are removed before the change is reported, and the events are
            // detached only after it.
            RemoveStreamSettingsFromInPortSettings(outPortID);

            var outPort = outPortID.ParentInstrument.Ports.GetDataOutPorts().Find(a => a.ID.Equals(outPortID));

            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionRemoved);
            // No deviceID is passed, so OnSettingsChanged sets every out-port's DeviceID to null
            // on disconnect.
            OnSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionRemoved, false);

            outPort.EvtTriggerTimestamps -= OnEvtTriggerTimestamps;
            outPort.EvtProgress -= OnEvtProgress;
            outPort.EvtStreamSettingsChanged -= OnEvtOutPortStreamSettingsChanged;
            outPort.EvtExplorerEventBundlesFromFile -= OnEvtExplorerEventBundlesFromFile;
        }

        private void OnSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction action, bool isFromDeserialization, DeviceID deviceID = null)
        {
            // Only these three actions refresh the stored copy; other actions leave it unchanged
            // and only propagate.
            if ((action == EnStreamSettingsChangedAction.ConnectionAdded ||
                action == EnStreamSettingsChangedAction.StreamSelectionChanged ||
                action == EnStreamSettingsChangedAction.EventChannelChanged))
            {
                // An entry with the same Guid must already exist. FindIndex returns -1 otherwise,
                // and the indexer then throws.
                var index = InPortStreamSettings.FindIndex(a => a.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                InPortStreamSettings[index] = args.StreamSettings.CopyForNewPort(this, args.SourcePort, ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);
            }
            
            // Every data out-port of the parent gets this device ID, including null.
            foreach (var outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                outPort.OutPortStreamSettings.DeviceID = deviceID;
            }
            
            ((DataProcessingInstrument)ID.ParentInstrument).HandleTriggerInPortStreamSettingsChanged(args, action, out var forceNew, isFromDeserialization, deviceID);

            if (forceNew)
            {
                foreach (var outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
                {
                    // Array-index and layout actions pass through unchanged, and any other action
                    // is sent as SettingsChanged. For example, an incoming StreamSelectionChanged
                    // reaches downstream ports as SettingsChanged.
                    switch (action)
                    {
                        case EnStreamSettingsChangedAction.ArrayIndexChanged:
                        case EnStreamSettingsChangedAction.MeaLayoutChangedStart:
                        case EnStreamSettingsChangedAction.MeaLayoutChangedFinished:
                            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, action));
                            break;
                        default:
                            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.SettingsChanged));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a TriggerEventArgs from the event's timestamp, the stream ID and the event ID.
        /// </summary>
        private void OnEvtTriggerTimestamps(TriggerTimestampsEventArgs timestampsEventArgs)
        {
            ((DataProcessingInstrument)this.ID.ParentInstrument).OnEvtTriggerEvent(new TriggerEventArgs(timestampsEventArgs.Event.TimeStamp, timestampsEventArgs.StreamID, timestampsEventArgs.Event.EventID));
        }

        private void OnEvtProgress(ProgressEventArgs progressEventArgs)
        {
            ((DataProcessingInstrument)this.ID.ParentInstrument).OnEvtProgress(progressEventArgs);
        }

        private void OnEvtOutPortStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            // The device ID is taken from the source out-port's current settings.
            OnSettingsChanged(args, args.ChangedAction, false, args.SourcePort.OutPortStreamSettings.DeviceID);
        }

        /// <summary>
        /// The null-conditional only skips a null parent; a parent of another type makes the cast
        /// throw.
        /// </summary>
        private void OnEvtExplorerEventBundlesFromFile(EventBundlesFromFileEventArgs obj)
        {
            ((DataAndEventProcessingInstrument)this.ID.ParentInstrument)?.OnEvtExplorerEventDataFromFile(obj);
        }

        private void RemoveStreamSettingsFromInPortSettings(PortID outPortID)
        {
            // Find returns the first copy from this out-port, or null. Remove(null) then finds
            // nothing and leaves the list unchanged.
            var setting = InPortStreamSettings.Find(p => p.OriginPortID.Equals(outPortID));
            InPortStreamSettings.Remove(setting);
        }

        private void ConvertOutPortStreamSettingsToInPortStreamSettings(DataOutPort outPort, ISolnenorSuiteInstrument inInstrument)
        {
            var newInPortStreamSettings = outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings);
            InPortStreamSettings.Add(newInPortStreamSettings);
        }
    }
}
