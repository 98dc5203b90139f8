/*
 * Round-trip tests for stream descriptions and the identifiers inside them. StreamSettings and
 * SampledDataStreamSettings are written to XML with their own Write and read into a fresh instance
 * with Read, while StreamID, PortID, ChannelStateMap and InstrumentIdentifier go through their XML
 * strings and a TriggerSetup goes through YaxSerialization. ElectrodeStream builds the shared
 * fixture, Write and Read wrap the XML plumbing, and AssertSameStream checks what the fixture put
 * in. Each test expects reading to report success through IsOK and the values to come back, or
 * expects failure on a malformed document.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using YaxSerialization = NorneMex.Utilities.YaxSerialization;
using Xunit;

namespace SolneNor.Tests.Core
{
    public class StreamPersistenceTests
    {
        /// <summary>
        /// Serializes the settings to a string. The XmlWriter is disposed before ToString so that
        /// its buffered output reaches the StringWriter. The XML declaration is left out, so the
        /// text holds just what the settings wrote.
        /// </summary>
        private static string Write(StreamSettings settings)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                settings.Write(writer);
            return text.ToString();
        }

        /// <summary>
        /// Parses the text into the given, freshly made settings object and returns the ResultTuple
        /// of its Read, which the tests check with IsOK.
        /// </summary>
        private static ResultTuple Read(string xml, StreamSettings settings)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent skips the document start and places the reader on the root
                // element, where Read expects to begin.
                reader.MoveToContent();
                return settings.Read(reader);
            }
        }

        /// <summary>
        /// An electrode stream of the explorer as it stands at its out-port: info stream, channel map, layout, origin port.
        /// </summary>
        private static T ElectrodeStream<T>(T settings, ConnectionPorts ports) where T : StreamSettings
        {
            // Instance 2 of the explorer, which matches the "(2)" in the info stream label below.
            settings.StreamID.SetSourceInstrument(TestInstruments.Explorer(2));
            var info = new InfoStreamAnalog { Stream = settings.StreamID.Guid, StreamType = enStreamType.Analog, Label = "Raw Data Explorer (2) Electrodes", DataSubType = enAnalogSubType.Electrode };
            // A single channel with ID 4, so exactly this key must survive the round trip.
            info.Entities.Add(new InfoChannel { ID = 4, GroupID = 1, Label = "E4", Tick = 40, ADZero = 0, ConversionFactor = 59605, RawDataType = enRawDataType.Int, Unit = new Unit(enUnit.V, -12) });
            settings.InfoStream = info;
            settings.ChannelStateMap = new ChannelStateMap();
            // Hardware IDs 3, 4 and 5 with only 4 selected, so the map read back must report three
            // channels and the selection { 4 }.
            settings.ChannelStateMap.GenerateMapFromHwIDs(new[] { 3, 4, 5 }.ToList(), new[] { 4 }.ToList());
            // The dummy 60MEA layout, whose 60 recording electrodes AssertSameStream counts after
            // reading.
            settings.MeaLayout = MeaLayout.GetDummyLayout("60MEA");
            // The settings must be registered as a data out-port before GetDataOutPort can find
            // that port by the stream's type and specific type and set it as origin; after
            // reading, the origin is expected as an Analog/ElectrodeData Output port.
            ports.AddDataOutPort(null, EnPortMultiplicity.Multiple, settings);
            settings.SetOriginPort(ports.GetDataOutPort(settings.StreamID.StreamType, settings.StreamID.SpecificType));
            return settings;
        }

        /// <summary>
        /// Compares the settings read back with those written. The label, channel IDs, map size,
        /// electrode count and origin port are checked against the fixed values from
        /// ElectrodeStream, so this only fits settings built by that helper.
        /// </summary>
        private static void AssertSameStream(StreamSettings expected, StreamSettings actual)
        {
            Assert.Equal(expected.StreamID.Guid, actual.StreamID.Guid);
            // Whole-StreamID equality is checked besides the Guid, because Equals also weighs the
            // source instrument, as AStreamIDWithoutSourceInstrumentIsCopiedAndCompared shows.
            Assert.True(expected.StreamID.Equals(actual.StreamID));
            Assert.Equal(expected.StreamID.Name, actual.StreamID.Name);
            Assert.Equal("Raw Data Explorer (2) Electrodes", actual.InfoStream.Label);
            Assert.Equal(new[] { 4 }, ((InfoStreamAnalog)actual.InfoStream).Entities.GetItems().Keys);
            Assert.Equal(new[] { 4 }, actual.ChannelStateMap.GetSelectedChannelIDs());
            Assert.Equal(3, actual.ChannelStateMap.GetNumberOfChannels());
            Assert.Equal(60, actual.MeaLayout.GetNumberOfRecordingElectrodes());
            Assert.Equal((EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, Port.EnPortType.Output),
                         (actual.OriginPortID.StreamType, actual.OriginPortID.StreamSpecificType, actual.OriginPortID.PortType));
        }

        [Fact]
        public void StreamSettingsWriteAndReadBack()
        {
            // Plain StreamSettings first; the same fixture then runs through the sampled subclass
            // to show that its PhysicalUnitInfoHandler is written and read as well.
            StreamSettings written = ElectrodeStream(new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes", false), new ConnectionPorts());
            var read = new StreamSettings();
            Assert.True(Read(Write(written), read).IsOK());
            AssertSameStream(written, read);

            SampledDataStreamSettings sampled = ElectrodeStream(new SampledDataStreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes", false), new ConnectionPorts());
            // A sample rate of 25000 as a decimal, ADC zero 32768 and 16 bits; all three must come
            // back unchanged, the rate through GetSampleRate.
            sampled.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler { SampleRate = 25000m, AdcZero = 32768, NumberOfAdcBits = 16 };
            var sampledRead = new SampledDataStreamSettings();
            Assert.True(Read(Write(sampled), sampledRead).IsOK());
            AssertSameStream(sampled, sampledRead);
            Assert.Equal((25000m, 32768, 16), (sampledRead.PhysicalUnitInfoHandler.GetSampleRate(), sampledRead.PhysicalUnitInfoHandler.AdcZero, sampledRead.PhysicalUnitInfoHandler.NumberOfAdcBits));
        }

        [Fact]
        public void AStreamWithoutChannelMapAndLayoutIsWrittenAndReadBack()
        {
            StreamSettings written = ElectrodeStream(new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes", false), new ConnectionPorts());
            // With the map and the layout removed after building, the reader is expected to give
            // an empty map rather than null, while the layout stays null.
            written.ChannelStateMap = null;
            written.MeaLayout = null;
            var read = new StreamSettings();
            // The version is set on the reader before Read; the assertions below hold for reading
            // with version 1.
            read.SetVersion(1);
            Assert.True(Read(Write(written), read).IsOK());
            Assert.True(written.StreamID.Equals(read.StreamID));
            Assert.Empty(read.ChannelStateMap.ChannelIDs);
            Assert.Null(read.MeaLayout);
        }

        [Fact]
        public void ReadRefusesWhatIsNotAStreamDescription()
        {
            StreamSettings written = ElectrodeStream(new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes", false), new ConnectionPorts());
            string xml = Write(written);
            // The StreamID's own XML text, which is cut out of the written document below.
            string streamID = written.StreamID.GetXmlString();

            // without its StreamID the channel map stands where the StreamID belongs
            ResultTuple result = Read(xml.Replace(streamID, string.Empty), new StreamSettings());
            // Failure is expected through the returned ResultTuple, not through an exception,
            // which would fail the test.
            Assert.False(result.IsOK());
        }

        [Fact]
        public void IdsAndMapsRoundTripThroughXml()
        {
            // Instance 3 of the explorer; its label with "(3)" is checked at the end of the test.
            InstrumentIdentifier explorer = TestInstruments.Explorer(3);
            StreamID streamID = TestInstruments.Stream(explorer, EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps, "Spikes");
            // FromXmlString returns its status and hands the parsed object out through the out
            // parameter.
            Assert.True(StreamID.FromXmlString(streamID.GetXmlString(), out StreamID streamIDRead).IsOK());
            Assert.Equal((streamID.Guid, "Spikes", EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps),
                         (streamIDRead.Guid, streamIDRead.Name, streamIDRead.StreamType, streamIDRead.SpecificType));
            Assert.True(streamIDRead.Equals(streamID));

            // A port with no owner instrument, made as TriggerInput.
            var portID = new PortID(null, EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, Port.EnPortType.TriggerInput) { Name = "Trigger Input Port" };
            Assert.True(PortID.FromXmlString(portID.GetXmlString(), out PortID portIDRead).IsOK());
            // The port type read back is expected to be Trigger, although the port was made as
            // TriggerInput; the test pins this reading of the type.
            Assert.Equal(("Trigger Input Port", EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, Port.EnPortType.Trigger),
                         (portIDRead.Name, portIDRead.StreamType, portIDRead.StreamSpecificType, portIDRead.PortType));

            var map = new ChannelStateMap();
            // One channel in each of the three states, plus a head-stage entry keyed 0 with
            // connector index 1 and consecutive index 0.
            map.Add(1, ChannelStateMap.EnChannelState.Selected);
            map.Add(2, ChannelStateMap.EnChannelState.Unselected);
            map.Add(3, ChannelStateMap.EnChannelState.Disabled);
            map.HeadstageInfos.Add(0, new ChannelStateMap.HeadstageInfo("HS-0815", 1, 0));
            Assert.True(ChannelStateMap.FromXmlString(map.GetXmlString(), out ChannelStateMap mapRead).IsOK());
            // Only the channel IDs are compared here; the states of the channels are not checked.
            Assert.Equal(map.ChannelIDs, mapRead.ChannelIDs);
            Assert.Equal(("HS-0815", 1, 0), (mapRead.HeadstageInfos[0].HeadstageSerialNumber, mapRead.HeadstageInfos[0].HeadstageConnectorIndex, mapRead.HeadstageInfos[0].ConsecutiveHeadstageIndex));

            // the host reads the instrument ID back with YaxSerialization
            Assert.True(YaxSerialization.FromXmlString(explorer.GetXmlString(), out InstrumentIdentifier explorerRead).IsOK());
            Assert.True(explorerRead.Equals(explorer));
            Assert.Equal(("RawDataExplorer", "Raw Data Explorer", "Data Sources", "DataSource", 1, "1.6.0.0", "Raw Data Explorer (3)"),
                         (explorerRead.UniqueName, explorerRead.DisplayName, explorerRead.PaletteCategory, explorerRead.DeviceCategory, explorerRead.Version,
                          explorerRead.GetStandardVersionString(), explorerRead.GetLabel()));
            // Another instance of the same plug-in is a different instrument for Equals but the
            // same one for EqualsWithoutInstance.
            Assert.False(explorerRead.Equals(TestInstruments.Explorer(4)));
            Assert.True(explorerRead.EqualsWithoutInstance(TestInstruments.Explorer(4)));
        }

        [Fact]
        public void AStreamIDWithoutSourceInstrumentIsCopiedAndCompared()
        {
            // A StreamID that has no source instrument yet.
            var streamID = new StreamID(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes");
            Assert.True(streamID.Copy().Equals(streamID));

            // Only the copy gets a source instrument, so Equals must tell the two apart in both
            // directions.
            StreamID placed = streamID.Copy();
            placed.SetSourceInstrument(TestInstruments.Explorer());
            Assert.False(streamID.Equals(placed));
            Assert.False(placed.Equals(streamID));
        }

        [Fact]
        public void TriggerSetupRoundTripsThroughYax()
        {
            InstrumentIdentifier explorer = TestInstruments.Explorer();
            StreamID startEvents = TestInstruments.Stream(explorer, EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, "Digital Events");
            StreamID sweepEvents = TestInstruments.Stream(explorer, EnStreamType.Timestamps, EnStreamSpecificType.EventChannel, "Stimulus Events");
            StreamID electrodes = TestInstruments.Stream(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes");
            // Info for the sweep event stream, tied to its Guid, with one event entity of ID 3
            // that is looked up after the round trip.
            var infoEvents = new InfoStreamEvent { Stream = sweepEvents.Guid, StreamType = enStreamType.Event, Label = "Stimulus Events" };
            infoEvents.Entities.Add(new InfoEvent { ID = 3, GroupID = 1, Label = "Bit 0", RawDataType = enRawDataType.Long });

            // Start trigger on the digital events, sweep config 1 on the stimulus events, the
            // electrodes first added as continuous and then made triggered, and the stimulus
            // events offered as an available trigger stream.
            var setup = new TriggerSetup();
            setup.SetStartTriggerEventStreamID(startEvents);
            setup.TriggerConfig1.EventStreamIDStart = sweepEvents;
            setup.TriggerConfig1.InfoEventStart = infoEvents;
            setup.AddContinuousStream(electrodes);
            // After this call, the setup read back reports the electrodes as triggered with first
            // true and second false, and no longer as continuous.
            setup.SetTriggerConfiguration(electrodes, false, true, 0);
            setup.AddAvailableTriggerStream(sweepEvents, explorer, infoEvents);

            // Round trip through YaxSerialization; everything below is checked on the deserialized
            // copy only.
            Assert.True(YaxSerialization.FromXmlString(YaxSerialization.ToXmlString(setup), out TriggerSetup read).IsOK());

            Assert.Equal(2, read.Version);
            Assert.True(read.IsTriggeredStreamID(electrodes, out bool first, out bool second) && first && !second);
            Assert.False(read.IsContinuousStream(electrodes));
            Assert.True(read.IsStartTriggerStreamID(startEvents));
            Assert.False(read.IsStopTriggerStreamID(startEvents));
            Assert.Equal(EnTriggerMode.Event, read.StartTriggerConfiguration.GetTriggerMode());
            // No stop trigger was configured, so its mode stays None and its StopTime keeps the
            // value 100000000000.
            Assert.Equal(EnTriggerMode.None, read.StopTriggerConfiguration.GetTriggerMode());
            Assert.Equal(100000000000L, read.StopTriggerConfiguration.StopTime);
            Assert.True(read.IsSweepTrigger(sweepEvents, out first, out second) && first && !second);
            Assert.Equal(EnTriggerMode.Event, read.TriggerConfig1.GetTriggerMode());
            // The test never sets the trigger times of config 1; they come back as 500 ms
            // post-trigger and 0 pre-trigger.
            Assert.Equal((500L, 0), (read.TriggerConfig1.PostTriggerTimeMilliSec, read.TriggerConfig1.PreTriggerTimeMilliSec));
            Assert.Equal("Bit 0", read.TriggerConfig1.InfoEventStart.Entities.GetItems()[3].Label);
            Assert.Equal(new[] { "Stimulus Events (1)" }, read.AvailableTriggerStreams.DisplayNames);
            // The info stream given to AddAvailableTriggerStream is kept with the available
            // stream, entity 3 included.
            Assert.Equal(3, read.AvailableTriggerStreams.AvailableTriggerStreams[0].InfoTriggerStream.Entities.GetItems()[3].ID);
        }
    }
}
