/*
 * Checks the port model that instruments connect through. ConnectionPorts holds data out-ports,
 * data in-ports and a trigger in-port and finds them by stream type, with some types that match
 * any port. DataInPort.CanConnectToOutPort checks stream type, specific type and multiplicity in
 * turn, and each refusal has its own message. SynchronizationPorts pair sync out-ports and
 * in-ports by sync channel type and allow one connection. The ports are built with a null owner.
 */
using System.Collections.Generic;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.Core
{
    public class PortConnectionTests
    {
        /// <summary>
        /// Each out-port is Multiple and named after its stream type, and ports are added in the
        /// given order. A lookup by stream type alone returns the first port that matches in that
        /// order.
        /// </summary>
        private static ConnectionPorts PortsWithOutPorts(params (EnStreamType type, EnStreamSpecificType specificType)[] outPorts)
        {
            var ports = new ConnectionPorts();
            foreach (var outPort in outPorts)
            {
                ports.AddDataOutPort(null, EnPortMultiplicity.Multiple, new StreamSettings(outPort.type, outPort.specificType, outPort.type.ToString(), false));
            }
            return ports;
        }

        /// <summary>
        /// Builds the in-port in its own ConnectionPorts and fetches it again with the same type
        /// pair.
        /// </summary>
        private static DataInPort InPort(EnStreamType type, EnStreamSpecificType specificType, EnPortMultiplicity multiplicity)
        {
            var ports = new ConnectionPorts();
            ports.AddDataInPort(null, multiplicity, new StreamSettings(type, specificType, "in", false));
            return ports.GetDataInPort(type, specificType);
        }

        [Fact]
        public void InPortAcceptsMatchingOutPortAndRefusesOtherTypes()
        {
            ConnectionPorts source = PortsWithOutPorts((EnStreamType.Analog, EnStreamSpecificType.ElectrodeData),
                                                       (EnStreamType.Analog, EnStreamSpecificType.FilteredData),
                                                       (EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps));
            DataOutPort electrode = source.GetDataOutPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData);
            DataOutPort filtered = source.GetDataOutPort(EnStreamType.Analog, EnStreamSpecificType.FilteredData);
            DataOutPort spikes = source.GetDataOutPort(EnStreamType.Timestamps);

            DataInPort filterIn = InPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortMultiplicity.Single);

            Assert.Equal(EnStreamSpecificType.FilteredData, filtered.ID.StreamSpecificType);
            Assert.Equal(Port.EnPortType.Out, electrode.ID.PortType);
            Assert.Equal(Port.EnPortType.In, filterIn.ID.PortType);
            // Stream type and specific type both match, so the connection is accepted.
            Assert.True(filterIn.CanConnectToOutPort(electrode).IsOK());
            // electrode data in-ports also take filtered data
            Assert.True(filterIn.CanConnectToOutPort(filtered).IsOK());
            // The stream type is compared first. A Timestamps out-port fails there, with a message
            // that differs from the specific type one.
            Assert.Equal("Cannot connect: Port stream types do not match", filterIn.CanConnectToOutPort(spikes).Message);

            DataInPort filteredIn = InPort(EnStreamType.Analog, EnStreamSpecificType.FilteredData, EnPortMultiplicity.Single);
            // The acceptance of filtered data goes one way only: a FilteredData in-port refuses
            // electrode data.
            Assert.Equal("Cannot connect: Port stream specific types do not match", filteredIn.CanConnectToOutPort(electrode).Message);
        }

        [Fact]
        public void SpecificTypeRulesOfTheInPort()
        {
            ConnectionPorts source = PortsWithOutPorts((EnStreamType.Analog, EnStreamSpecificType.CrossChannelData),
                                                       (EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents));

            // an electrode data in-port takes cross channel data; DontCare takes any specific type, the other way round is refused
            Assert.True(InPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortMultiplicity.Single)
                .CanConnectToOutPort(source.GetDataOutPort(EnStreamType.Analog)).IsOK());
            // DontCare accepts the DigitalEvents out-port.
            Assert.True(InPort(EnStreamType.Timestamps, EnStreamSpecificType.DontCare, EnPortMultiplicity.Single)
                .CanConnectToOutPort(source.GetDataOutPort(EnStreamType.Timestamps)).IsOK());
            // A CrossChannelData in-port refuses an ElectrodeData out-port, even though the
            // reverse connection is accepted.
            Assert.False(InPort(EnStreamType.Analog, EnStreamSpecificType.CrossChannelData, EnPortMultiplicity.Single)
                .CanConnectToOutPort(PortsWithOutPorts((EnStreamType.Analog, EnStreamSpecificType.ElectrodeData)).GetDataOutPort(EnStreamType.Analog)).IsOK());
            // the explorers' spelling TimeStamp is the same stream type as Timestamps
            Assert.True(InPort(EnStreamType.TimeStamp, EnStreamSpecificType.DontCare, EnPortMultiplicity.Single)
                .CanConnectToOutPort(source.GetDataOutPort(EnStreamType.Timestamps)).IsOK());
        }

        [Fact]
        public void MultiplicityLimitsConnections()
        {
            DataOutPort outPort = PortsWithOutPorts((EnStreamType.Analog, EnStreamSpecificType.ElectrodeData)).GetDataOutPort(EnStreamType.Analog);

            DataInPort single = InPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortMultiplicity.SingleInstance);
            // Setting the count directly stands in for an existing connection. A SingleInstance
            // port with one connection refuses a second.
            single.NumberOfConnections = 1;
            Assert.Equal("Only one connection is allowed", single.CanConnectToOutPort(outPort).Message);

            DataInPort multiple = InPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortMultiplicity.m_n);
            // m_n accepts another connection even with three already counted.
            multiple.NumberOfConnections = 3;
            Assert.True(multiple.CanConnectToOutPort(outPort).IsOK());

            DataInPort unknown = InPort(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortMultiplicity.Unknown);
            // Unknown multiplicity is refused before any type is compared.
            Assert.Equal("Connection not allowed. Port is not initialized", unknown.CanConnectToOutPort(outPort).Message);
        }

        [Fact]
        public void ConnectionPortsFindPortsByType()
        {
            ConnectionPorts ports = PortsWithOutPorts((EnStreamType.Analog, EnStreamSpecificType.ElectrodeData),
                                                      (EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps),
                                                      (EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents));

            Assert.Equal(EnStreamSpecificType.DigitalEvents, ports.GetDataOutPort(EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents).ID.StreamSpecificType);
            // With no specific type given, the SpikeTimestamps port is returned because it was
            // added before DigitalEvents.
            Assert.Equal(EnStreamSpecificType.SpikeTimestamps, ports.GetDataOutPort(EnStreamType.Timestamps).ID.StreamSpecificType);
            Assert.Null(ports.GetDataOutPort(EnStreamType.Segment));
            // The stream type matches but the specific type does not, so the lookup returns null.
            Assert.Null(ports.GetDataOutPort(EnStreamType.Analog, EnStreamSpecificType.FilteredData));
            // GenericContinuous stands for any out-port
            Assert.Same(ports.GetDataOutPorts()[0], ports.GetDataOutPort(EnStreamType.GenericContinuous));
            Assert.Equal(3, ports.GetDataOutPorts().Count);
            // A ConnectionPorts made only of out-ports has no data in-ports and no trigger in-port
            // until they are added.
            Assert.Empty(ports.GetDataInPorts());
            Assert.Null(ports.GetTriggerInPort());

            ports.AddDataInPort(null, EnPortMultiplicity.Single, new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "in", false));
            ports.AddTriggerInPort(null, new StreamSettings(EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, "trigger", false), EnPortMultiplicity.Multiple);
            Assert.Equal(EnStreamType.Analog, ports.GetDataInPort(EnStreamType.Analog).ID.StreamType);
            Assert.Null(ports.GetDataInPort(EnStreamType.Segment));
            // only an instrument whose one in-port is triggered has a triggered in-port
            Assert.Null(ports.GetTriggeredDataInPort());
            // The trigger in-port takes the type Trigger and its own name, not the "trigger" name
            // in the stream settings passed to it.
            Assert.Equal(Port.EnPortType.Trigger, ports.GetTriggerInPort().ID.PortType);
            Assert.Equal("Trigger Input Port", ports.GetTriggerInPort().ID.Name);

            // Analog was the only out-port of that type, so after it is removed the lookup finds
            // nothing.
            ports.RemoveDataOutPort(ports.GetDataOutPort(EnStreamType.Analog));
            Assert.Null(ports.GetDataOutPort(EnStreamType.Analog));
        }

        [Fact]
        public void ContinuousAndTriggeredInPortsAreFoundForAnyType()
        {
            var streams = new List<StreamSettings> { new StreamSettings(EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps, "spikes", false) };

            var continuous = new ConnectionPorts();
            continuous.AddContinuousDataInPort(null, EnPortMultiplicity.Dual, streams);
            // The continuous in-port is of the combined timestamps and segments type. A Segment
            // query finds it even though its stream list holds only spike timestamps.
            Assert.Equal(EnStreamType.CombinedTimestampsAndSegments, continuous.GetDataInPort(EnStreamType.Segment).ID.StreamType);
            Assert.Null(continuous.GetTriggeredDataInPort());

            var triggered = new ConnectionPorts();
            triggered.AddTriggeredDataInPort(null, EnPortMultiplicity.Multiple, streams);
            Assert.Equal(EnStreamType.GenericTriggered, triggered.GetTriggeredDataInPort().ID.StreamType);
            // A triggered in-port is GenericTriggered, and a query for Analog returns the same
            // object.
            Assert.Same(triggered.GetTriggeredDataInPort(), triggered.GetDataInPort(EnStreamType.Analog));
        }

        [Fact]
        public void SyncPortsOfExplorerAndVideoPlayerMeet()
        {
            // as RawDataExplorer, the video player and OfflineSweepAnalyzer add their sync ports
            var explorer = new SynchronizationPorts();
            var videoPlayer = new SynchronizationPorts();
            var sweepAnalyzer = new SynchronizationPorts();
            // The out-port is added with Slave as its type, yet it reports Output.
            explorer.AddSyncOutPort(null, new SyncChannelSettings(), SyncPort.EnSyncChannelType.Standard, SyncPort.EnSyncPortType.Slave);
            videoPlayer.AddSyncInPort(null, new SyncChannelSettings(), SyncPort.EnSyncChannelType.Single, SyncPort.EnSyncPortType.Analysis);
            sweepAnalyzer.AddSyncInPort(null, new SyncChannelSettings(), SyncPort.EnSyncChannelType.DigitalBased, SyncPort.EnSyncPortType.Input);
            SyncPort outPort = explorer.GetSyncOutPort();
            SyncPort inPort = videoPlayer.GetSyncInPort();

            Assert.Equal(SyncPort.EnSyncPortType.Output, outPort.SyncPortID.SyncPortType);
            Assert.Null(explorer.GetSyncInPort());
            // A Standard out-port and a Single in-port connect. The DigitalBased in-port is
            // refused on its sync channel type.
            Assert.True(inPort.CanConnectToSyncOutPort(outPort).IsOK());
            Assert.Equal("Cannot connect: Port SyncChannelType do not match", sweepAnalyzer.GetSyncInPort().CanConnectToSyncOutPort(outPort).Message);

            inPort.HandleConnectToOutPort(null, outPort, false);
            // After one connection the sync in-port refuses the same out-port again, so it holds
            // only one connection.
            Assert.Equal("Only one connection is allowed", inPort.CanConnectToSyncOutPort(outPort).Message);
        }
    }
}
