/*
 * Defines the event data sent when one hardware channel in a port's ChannelStateMap is enabled or
 * disabled, and ConnectionPorts, which groups an instrument's ports. ConnectionPorts passes every
 * data in and out port call straight to one DataPorts collection created in its constructor, so
 * all adds, removals and lookups act on that single store. The trigger input port is kept apart in
 * its own field: it is null until AddTriggerInPort runs, each call replaces the previous port, and
 * RemoveTriggerInPort sets it back to null.
 */
namespace NorneMex.Core.Ports
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class represents an event that is raised when the state of one channel within the ChannelStateMap of a port changes.
    /// </summary>
    public class ChannelStateMapChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The output port whose stream's channel map changed; ToDebugString reads its ID, so it
        /// must be non-null before that call.
        /// </summary>
        public DataOutPort SourcePort { get; set; }
        /// <summary>
        /// Hardware id of the channel whose state changed, paired with Enabled for its new state.
        /// </summary>
        public int HwId { get; set; }
        public bool Enabled { get; set; }

        public ChannelStateMapChangedEventArgs(
            DataOutPort sourcePort,
            int hwid,
            bool enabled)
        {
            this.SourcePort = sourcePort;
            this.HwId = hwid;
            this.Enabled = enabled;
        }

        public string ToDebugString()
        {
            return string.Format("ChannelStateMapChangedEvent: source port: {0}, HwId: {1}, Enabled: {2}",
                this.SourcePort.ID.ToDebugString(), this.HwId, this.Enabled);
        }
    }

    /// <summary>
    /// Encapsulates InPorts and OutPorts, and TriggerInPorts of ISolnenorSuiteInstruments
    /// </summary>
    public class ConnectionPorts
    {
        /// <summary>
        /// Single store for all data in and out ports; every data port method below delegates to
        /// it, and any duplicate checks happen there.
        /// </summary>
        private DataPorts dataPorts;
        /// <summary>
        /// Holds at most one trigger input port; null before AddTriggerInPort and after
        /// RemoveTriggerInPort.
        /// </summary>
        private TriggerInPort triggerInPort;

        public ConnectionPorts()
        {
            this.dataPorts = new DataPorts();
        }

        #region for instrument developer

        public void AddDataOutPort(
            Instruments.Contracts.ISolnenorSuiteInstrument dataProcessingInstrument,
            EnPortMultiplicity multiplicity,
            Streams.StreamSettings streamSettings)
        {
            this.dataPorts.AddOutPort(dataProcessingInstrument, multiplicity, streamSettings);
        }

        public void RemoveDataOutPort(Port outPort)
        {
            this.dataPorts.RemoveOutPort(outPort);
        }

        public void AddDataInPort(
            Instruments.Contracts.ISolnenorSuiteInstrument dataProcessingInstrument,
            EnPortMultiplicity multiplicity,
            Streams.StreamSettings streamSettings)
        {
            this.dataPorts.AddInPort(dataProcessingInstrument, multiplicity, streamSettings);
        }

        /// <summary>
        /// Continuous and triggered in ports take a list of stream settings rather than the single
        /// settings that AddDataInPort takes.
        /// </summary>
        public void AddContinuousDataInPort(
            Instruments.Contracts.ISolnenorSuiteInstrument dataProcessingInstrument,
            EnPortMultiplicity multiplicity,
            List<Streams.StreamSettings> allStreamSettings)
        {
            this.dataPorts.AddContinuousDataInPort(dataProcessingInstrument, multiplicity, allStreamSettings);
        }

        public void AddTriggeredDataInPort(
            Instruments.Contracts.ISolnenorSuiteInstrument dataProcessingInstrument,
            EnPortMultiplicity multiplicity,
            List<Streams.StreamSettings> allStreamSettings)
        {
            this.dataPorts.AddTriggeredDataInPort(dataProcessingInstrument, multiplicity, allStreamSettings);
        }

        /// <summary>
        /// Matches on stream type alone; which port comes back when several share that type is
        /// decided by DataPorts.FindOutPort.
        /// </summary>
        public DataOutPort GetDataOutPort(Streams.EnStreamType portStreamType)
        {
            return this.dataPorts.FindOutPort(portStreamType);
        }

        /// <summary>
        /// Narrower lookup that also requires the specific stream type to match.
        /// </summary>
        public DataOutPort GetDataOutPort(Streams.EnStreamType portStreamType,
            Streams.EnStreamSpecificType portStreamSpecificType)
        {
            return this.dataPorts.FindOutPort(portStreamType, portStreamSpecificType);
        }

        public DataInPort GetDataInPort(Streams.EnStreamType portStreamType)
        {
            return this.dataPorts.FindInPort(portStreamType);
        }

        public DataInPort GetDataInPort(Streams.EnStreamType portStreamType,
                                        Streams.EnStreamSpecificType portStreamSpecificType)
        {
            return this.dataPorts.FindInPort(portStreamType, portStreamSpecificType);
        }

        public DataInPort GetTriggeredDataInPort()
        {
            return this.dataPorts.FindTriggeredDataInPort();
        }

        public List<DataInPort> GetDataInPorts()
        {
            return this.dataPorts.GetDataInPorts();
        }

        public List<DataOutPort> GetDataOutPorts()
        {
            return this.dataPorts.GetDataOutPorts();
        }

        /// <summary>
        /// gets the TriggerPort
        /// </summary>
        public TriggerInPort GetTriggerInPort()
        {
            return this.triggerInPort;
        }

        /// <summary>
        /// removes the TriggerPort
        /// </summary>
        public void RemoveTriggerInPort()
        {
            this.triggerInPort = null;
        }

        /// <summary>
        /// adds a TriggerPort
        /// </summary>
        public void AddTriggerInPort(Instruments.Contracts.ISolnenorSuiteInstrument parentInstrument,
            Streams.StreamSettings streamSettings, EnPortMultiplicity multiplicity)
        {
            // The trigger port's ID takes the stream type and specific type from the given
            // settings and marks the port as TriggerInput; the settings object itself is not
            // stored on the port.
            PortID triggerPortID = new PortID(parentInstrument, streamSettings.StreamID.StreamType,
                streamSettings.StreamID.SpecificType, Port.EnPortType.TriggerInput);
            triggerPortID.Name = "Trigger Input Port";
            // Replaces any existing trigger port; the old instance is simply dropped from this
            // object.
            this.triggerInPort = new TriggerInPort(triggerPortID, multiplicity);
        }
        #endregion for instrument developer
    }
}
