/*
 * Checks that ME2100 signal collector settings and a property device configuration come back
 * unchanged after being written to XML and read again, and that a headstage scan refuses a
 * repeated serial number. The tests build settings from a scan list of headstages made by
 * Headstage, then change channel selection, headstage flags and mode flags. RoundTrip writes the
 * settings into an in-memory XmlWriter, reads them into a fresh Me2100ScuSettings, and the test
 * compares the result field by field. One test repeats the round trip without indentation, and the
 * duplicate test checks both the error message and what the settings still hold afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Branelor.DeviceTools;
using Xunit;

namespace SolneNor.Tests.DeviceTools
{
    public class DeviceConfigurationTests
    {
        /// <summary>
        /// Every headstage made here has label "HS", 32 channels and ID Me2100, and only the serial
        /// differs; the tests expect such a headstage to read back with the label "HS 32".
        /// </summary>
        private static Me2100HeadstageSetting Headstage(string serial)
        {
            return new Me2100HeadstageSetting("HS", 32, serial, 16, DeviceID.EnScuHeadstageId.Me2100);
        }

        /// <summary>The settings written with Write and read back with Read.</summary>
        private static Me2100ScuSettings RoundTrip(Me2100ScuSettings settings)
        {
            // Write must finish inside the using block, because disposing the XmlWriter flushes it
            // into the StringBuilder; only after the block ends is the text complete.
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                settings.Write(writer);
            }
            // The settings are read into a new instance built with the parameterless constructor,
            // so every asserted value has to come from the XML and not from the original object.
            var read = new Me2100ScuSettings();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                read.Read(reader);
            }
            return read;
        }

        [Fact]
        public void Me2100SettingsAndDeviceConfigurationRoundTripThroughXml()
        {
            var settings = new Me2100ScuSettings("ME2100-System");
            Me2100HeadstageSetting second = Headstage("4712");
            // The second headstage gets connector 1, consecutive index 1 and multi instance array
            // index 2, so the tuple asserted at the end can match only if all three indices are
            // stored and read back.
            second.HeadstageConnectorIndex = 1;
            second.ConsecutiveHeadstageIndex = 1;
            second.MultiInstanceArrayIndex = 2;
            // The scan must succeed first; the serials 4711 and 4712 then become the keys of
            // HeadstageSettings in scan order, as the Keys assert shows.
            Assert.True(settings.CreateHeadstageSettingsFromScan(new List<Me2100HeadstageSetting> { Headstage("4711"), second }).IsOK());
            // Turns off channel 3 of headstage 4712 only; after the round trip, exactly index 3 of
            // its 32 flags must be false.
            settings.SetChannelSelected("4712", false, 3);
            settings.MultiHeadstageMode = false;
            settings.IsMe2100MultiInstanceMode = true;
            settings.SelectedMultiInstanceSerialNumber = "4712";

            Me2100ScuSettings read = RoundTrip(settings);

            Assert.False(read.MultiHeadstageMode);
            Assert.True(read.IsMe2100MultiInstanceMode);
            Assert.Equal("4712", read.SelectedMultiInstanceSerialNumber);
            Assert.Equal("ME2100-System", read.DeviceName);
            Assert.Equal(new[] { "4711", "4712" }, read.HeadstageSettings.Keys);
            Me2100HeadstageSetting readSecond = read.HeadstageSettings["4712"];
            Assert.Equal("HS 32", readSecond.Label);
            Assert.Equal(32, readSecond.NumberOfChannels);
            // Collects the indices 0..31 whose flag is false; the expected { 3 } checks that
            // channel 3 stayed off and that no other channel was switched off.
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 32).Where(i => !readSecond.ChannelSelection[i]));
            Assert.Equal((1, 1, 2, DeviceID.EnScuHeadstageId.Me2100),
                (readSecond.HeadstageConnectorIndex, readSecond.ConsecutiveHeadstageIndex, readSecond.MultiInstanceArrayIndex, readSecond.ScuHeadstageId));

            // Each property gets a different value, so if reading swapped two fields the tuple
            // comparison below would fail.
            var config = new PropertyDeviceConfig
            {
                AdapterType = DeviceID.EnAdapterType.MEA120,
                VirtualDevice = 2,
                ConsecutiveHeadstageIndex = 1,
                HeadstageConnectorIndex = 3,
                ChannelCountHS1 = 64,
                ChannelCountHS2 = 32,
                NumVirtualDevicesConfiguration = 4,
                HeadstageId = DeviceID.EnHeadstageId.Me2100SignalCollectorUnit
            };
            var readConfig = new PropertyDeviceConfig();
            readConfig.FromXmlString(config.GetXmlString());
            // ChannelCountIF is never set above but is expected to read back as 4, and the cast to
            // byte gives the expected tuple the same element type as
            // NumVirtualDevicesConfiguration for Assert.Equal.
            Assert.Equal((DeviceID.EnAdapterType.MEA120, 2, 1, 3, 64, 32, 4, (byte)4, DeviceID.EnHeadstageId.Me2100SignalCollectorUnit),
                (readConfig.AdapterType, readConfig.VirtualDevice, readConfig.ConsecutiveHeadstageIndex, readConfig.HeadstageConnectorIndex,
                 readConfig.ChannelCountHS1, readConfig.ChannelCountHS2, readConfig.ChannelCountIF, readConfig.NumVirtualDevicesConfiguration, readConfig.HeadstageId));
            // lock masks of virtual device 2: MEA bit 1 and STG bit 16, each shifted by 2
            Assert.Equal((4u, 64u), (readConfig.LockMaskDataSource, readConfig.LockMaskStg));
        }

        [Fact]
        public void HeadstageConnectedAndSelectedSurviveTheXmlRoundTrip()
        {
            var settings = new Me2100ScuSettings("ME2100-System");
            Me2100HeadstageSetting second = Headstage("4712");
            second.HeadstageConnectorIndex = 1;
            // 4712 is scanned as not selected and 4713 as not connected, which places one of each
            // flag combination next to the fully active 4711.
            second.Selected = false;
            Me2100HeadstageSetting third = Headstage("4713");
            third.HeadstageConnectorIndex = 2;
            third.Connected = false;
            Assert.True(settings.CreateHeadstageSettingsFromScan(new List<Me2100HeadstageSetting> { Headstage("4711"), second, third }).IsOK());

            Me2100ScuSettings read = RoundTrip(settings);

            // Values follow key order, so the pairs belong to 4711, 4712 and 4713 in turn.
            Assert.Equal(new[] { (true, true), (true, false), (false, true) }, read.HeadstageSettings.Values.Select(hs => (hs.Connected, hs.Selected)));
            // 4711 and 4713 are selected, so the count is 2 even though 4713 is not connected.
            Assert.Equal(2, read.GetNumberOfSelectedMe2100Headstages());
            // The expected slots are 0 and 1 for 4711 and 4712, including the unselected 4712, and
            // -1 for the disconnected 4713.
            Assert.Equal(new[] { 0, 1, -1 }, read.GetMe2100StgInfos().Select(stg => stg.TimeslotNumber));
        }

        [Fact]
        public void SettingsWrittenWithoutIndentationReadBack()
        {
            var settings = new Me2100ScuSettings("ME2100-System");
            Assert.True(settings.CreateHeadstageSettingsFromScan(new List<Me2100HeadstageSetting> { Headstage("4711"), Headstage("4712") }).IsOK());
            settings.SetChannelSelected("4712", false, 3);
            var text = new StringBuilder();
            // This writer has no Indent, so elements follow each other without whitespace and Read
            // must find them without whitespace nodes in between.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                settings.Write(writer);
            }
            var read = new Me2100ScuSettings();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                read.Read(reader);
            }

            Assert.Equal(new[] { "4711", "4712" }, read.HeadstageSettings.Keys);
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 32).Where(i => !read.HeadstageSettings["4712"].ChannelSelection[i]));
            Assert.Equal("HS 32", read.HeadstageSettings["4712"].Label);
        }

        [Fact]
        public void HeadstageScanWithADuplicateSerialIsRejected()
        {
            var settings = new Me2100ScuSettings("ME2100-System");

            // The third entry repeats 4711.
            DeviceResult result = settings.CreateHeadstageSettingsFromScan(
                new List<Me2100HeadstageSetting> { Headstage("4711"), Headstage("4712"), Headstage("4711") });

            Assert.False(result.IsOK());
            Assert.Contains("4711", result.Message);
            // The message names only the repeated serial, and the settings still hold the two
            // distinct serials after the failure.
            Assert.DoesNotContain("4712", result.Message);
            Assert.Equal(new[] { "4711", "4712" }, settings.HeadstageSettings.Keys);
        }
    }
}
