/*
 * Models an instrument's sync port and links output sync ports to input sync ports through events.
 * A connection is first checked with CanConnectToSyncOutPort, which tests multiplicity and then
 * channel type. HandleConnectToOutPort, called on the in-port, counts the connection and
 * subscribes in both directions: the in-port listens to the out-port's EvtOutPortMessage, and the
 * out-port listens to the in-port's EvtInPortMessage. Each handler hands the message to its own
 * port's parent instrument, cast to InstrumentBase. HandleDisconnectFromOutPort removes both
 * subscriptions and lowers the count.
 */
using System;
using System.Linq;
using CaldaNor;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using YAXLib;

namespace NorneMex.Core.Ports
{
    public class SyncPort
    {
        /// <summary>
        /// The aliases share values: Single, Standard and Transmitter equal VideoCommand, and
        /// TimeCode and DigitalBased equal OfflineSweepAnalyzer, so the channel-type comparison
        /// treats them as the same channel.
        /// </summary>
        public enum EnSyncChannelType
        {
            VideoCommand,
            Stg2100Channel,
            OfflineSweepAnalyzer,

            // the explorers' video sync out-ports and the video player's in-port
            Single = VideoCommand,
            Standard = VideoCommand,
            Transmitter = VideoCommand,

            // the sweep explorer's out-port and the sweep analyzer's in-port
            TimeCode = OfflineSweepAnalyzer,
            DigitalBased = OfflineSweepAnalyzer
        }

        public enum EnSyncPortType
        {
            Unknown,
            Input,
            Output,
            OutIn,
            Analysis,
            DataFile,
            General,
            Slave,

            /// <summary>
            /// TriggerPortOutput has the same value as Output.
            /// </summary>
            TriggerPortOutput = Output
        }

        public SyncPortID SyncPortID { get; set; }
        public EnPortMultiplicity PortMultiplicity { get; protected set; }
        public SyncChannelSettings SyncChannelSettings { get; set; }

        /// <summary>
        /// Raised by HandleConnectToOutPort and lowered by HandleDisconnectFromOutPort and
        /// RemoveOutgoingConnection; it is only consulted for Single multiplicity.
        /// </summary>
        private int numberOfConnections;

        #region EvtOutPortMessage
        public event Action<SyncMessageEventArgs> EvtOutPortMessage;
        public virtual void OnEvtOutPortMessage(SyncMessageEventArgs obj)
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var evtHandler = EvtOutPortMessage;
            evtHandler?.Invoke(obj);
        }
        #endregion

        #region EvtInPortMessage
        public event Action<SyncMessageEventArgs> EvtInPortMessage;
        public virtual void OnEvtInPortMessage(SyncMessageEventArgs obj)
        {
            var evtHandler = EvtInPortMessage;
            evtHandler?.Invoke(obj);
        }
        #endregion

        public SyncPort(SyncPortID portID, EnPortMultiplicity multiplicity, SyncChannelSettings syncChannelSettings)
        {
            numberOfConnections = 0;
            SyncPortID = portID;
            PortMultiplicity = multiplicity;
            SyncChannelSettings = syncChannelSettings;
        }

        /// <summary>
        /// Example: a Single port that already has one connection fails whatever the channel types
        /// are. Otherwise an in-port of type VideoCommand accepts an out-port of type Transmitter
        /// because both hold the same enum value.
        /// </summary>
        public ResultTuple CanConnectToSyncOutPort(SyncPort outPort)
        {
            ResultTuple canConnect =  CanConnectBasedOnMultiplicity();

            if(canConnect.IsOK())
            {
                if (SyncPortID.SyncChannelType == outPort.SyncPortID.SyncChannelType)
                    canConnect = ResultTuple.CreateOkTuple();
                else
                    canConnect = ResultTuple.CreateFailTuple("Cannot connect: Port SyncChannelType do not match");
            }

            return canConnect;
        }

        private ResultTuple CanConnectBasedOnMultiplicity()
        {
            switch (PortMultiplicity)
            {
                case EnPortMultiplicity.Single:
                    {
                        // A Single port accepts a connection only while its count is zero.
                        return numberOfConnections == 0 ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("Only one connection is allowed");
                    }
                case EnPortMultiplicity.Multiple:
                    return ResultTuple.CreateOkTuple();
                case EnPortMultiplicity.Unknown:
                    return ResultTuple.CreateFailTuple("Connection not allowed. Port is not initialized");
                default:
                    return ResultTuple.CreateFailTuple("Connection not allowed.");
            }
        }

        public void HandleConnectToOutPort(ISolnenorSuiteInstrument inInstrument, SyncPort outPort, bool isFromDeserialize)
        {
            numberOfConnections++;
            outPort.EvtOutPortMessage += HandleOutputSyncPortMessage;
            // Gives the out-port a handler on this in-port's EvtInPortMessage, so messages raised
            // on the in-port reach the out-port's parent instrument.
            outPort.StartListeningForInPortMessages(this);
        }

        private void StartListeningForInPortMessages(SyncPort inPort)
        {
            inPort.EvtInPortMessage += HandleInputSyncPortMessage;
        }

        /// <summary>
        /// The cast requires the parent instrument to be an InstrumentBase; any other type throws
        /// InvalidCastException.
        /// </summary>
        private void HandleInputSyncPortMessage(SyncMessageEventArgs args)
        {
            ((InstrumentBase)SyncPortID.ParentInstrument).HandleSyncInportMessage(args);
        }

        private void HandleOutputSyncPortMessage(SyncMessageEventArgs args)
        {
            ((InstrumentBase)SyncPortID.ParentInstrument).HandleSyncOutportMessage(args);
        }

        public void HandleDisconnectFromOutPort(SyncPortID outPortID)
        {
            // The out-port object is found by matching its ID with Equals among its parent
            // instrument's sync out-ports.
            var outPort = outPortID.ParentInstrument.SyncPorts.GetSyncOutPorts().ToList().Find(a => a.SyncPortID.Equals(outPortID));
            if (outPort != null)
            {
                outPort.EvtOutPortMessage -= HandleOutputSyncPortMessage;
                // This reverses StartListeningForInPortMessages by detaching the out-port's
                // handler from this in-port's event.
                EvtInPortMessage -= outPort.HandleInputSyncPortMessage;
            }

            // The count is lowered even when the out-port was not found and no handlers were
            // detached.
            numberOfConnections--;
        }

        /// <summary>
        /// Only lowers the count and detaches no event handlers.
        /// </summary>
        public void RemoveOutgoingConnection()
        {
            numberOfConnections--;
        }
    }
}
