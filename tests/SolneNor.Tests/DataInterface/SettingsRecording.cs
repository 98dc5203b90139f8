using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using SolneNor.Tests.MeaConfigurations;
using Xunit;

namespace SolneNor.Tests.DataInterface
{
    /// <summary>
    /// A folder of recordings as the recorder leaves them: per recording a settings file (.msrs) written with 015's own
    /// writers (RecorderSettingsXmlHeader.GetXmlString, StreamSettingsPersistent.ToXmlString) and a raw data file (.msrd)
    /// written with 020's Writer. A recording has an electrode raw data stream (10 kHz, channels 3, 4, 5 and 10 of the
    /// layout selected) and a spike time stamp stream on the same layout.
    /// </summary>
    internal sealed class SettingsRecording : IDisposable
    {
        /// <summary>
        /// Hardware IDs of the layout, selected when Settings gets no others. WriteRawDataFile
        /// writes samples only for 3, 4 and 5, so 10 is selected in the settings but has no data in
        /// the raw data file.
        /// </summary>
        public static readonly int[] SelectedChannels = { 3, 4, 5, 10 };
        /// <summary>
        /// Used by the data file info, the settings header and the raw data file header, so all
        /// three carry the same start.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2024, 3, 1, 12, 0, 0);

        // streams of the raw data file: electrodes, the recorder's start and stop trigger events
        public static readonly Guid Electrodes = new Guid("33333333-0000-0000-0000-000000000001");
        /// <summary>
        /// Each trigger GUID is used both as an event stream of the raw data file and in
        /// RecorderTriggerExperiment. Changing one changes both files together.
        /// </summary>
        public static readonly Guid StartTrigger = new Guid("33333333-0000-0000-0000-000000000002");
        public static readonly Guid StopTrigger = new Guid("33333333-0000-0000-0000-000000000003");
        /// <summary>
        /// Both trigger events lie inside Duration. The electrode data runs from 0 to 5000: 10
        /// chunks start 500 apart (0 .. 4500), and each holds 5 samples of tick 100.
        /// </summary>
        public const long StartTriggerTime = 1000;
        public const long StopTriggerTime = 4000;
        public const long Duration = 5000;

        public string Folder { get; }

        public SettingsRecording()
        {
            // A fresh folder per instance, so tests running side by side never share files.
            // Dispose deletes it.
            Folder = Path.Combine(Path.GetTempPath(), "SolneNorSettings_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public static MeaLayout Mea60()
        {
            Assert.True(DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(ConfigFolder.Path, "MEA60", out MeaLayout layout).IsOK());
            return layout;
        }

        /// <summary>
        /// The settings of a recording on the given layout (channels 3, 4, 5 and 10 selected unless others are given):
        /// all in one file, or one file per array of a multiwell layout.
        /// </summary>
        public static StreamSettingsPersistent Settings(MeaLayout layout, bool allInOneFile = true, int multiwellType = 0, int[] selectedChannels = null)
        {
            // Null selects the default channels 3, 4, 5 and 10.
            selectedChannels = selectedChannels ?? SelectedChannels;
            var dataFileInfo = new DataFileInfo
            {
                AllInOneFile = allInOneFile,
                MultiwellType = multiwellType,
                DateTimeRecorderStart = Start,
                DateTimeRecorderStop = Start.AddSeconds(10),
                TimeOffsetFirstRecordedData = 0,
                TimeOffsetLastRecordedData = 10000000,
                SwVersion = "2.1.0",
                DataSource = "MEA2100",
            };
            var settings = new StreamSettingsPersistent(dataFileInfo);
            var ports = new ConnectionPorts();

            var electrodes = new SampledDataStreamSettings(EnStreamType.ElectrodeRawData, EnStreamSpecificType.Default, "Electrode Raw Data", false);
            // The same GUID names the electrode stream in the raw data file. This is what ties the
            // settings stream to the data written by WriteRawDataFile.
            electrodes.StreamID.Guid = Electrodes;
            var analog = new InfoStreamAnalog { Stream = Electrodes, StreamType = enStreamType.Analog, Label = "Electrode Raw Data", DataSubType = enAnalogSubType.Electrode };
            foreach (int id in selectedChannels)
            {
                // Every selected ID must be a hardware ID of the layout, because its label comes
                // from the layout's electrode. Tick 100 matches the sample rate below: 1 / 10000
                // Hz = 100 µs.
                analog.Entities.Add(new InfoChannel { ID = id, Label = layout.GetElectrodeFromHardwareID(id).Name, Tick = 100, RawDataType = enRawDataType.Int, Unit = new Unit(enUnit.V, -12), ConversionFactor = 59605 });
            }
            electrodes.InfoStream = analog;
            // AdcZero 32768 is the middle of the 16-bit range (2^16 / 2).
            electrodes.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler { SampleRate = 10000m, AdcZero = 32768, NumberOfAdcBits = 16 };
            AddStream(settings, ports, electrodes, layout, selectedChannels);

            var spikes = new StreamSettings(EnStreamType.SpikeTimestamps, EnStreamSpecificType.SpikeTimestamps, "Spike Timestamps", false);
            spikes.StreamID.Guid = new Guid("33333333-0000-0000-0000-000000000004");
            var timeStamps = new InfoStreamTimeStamp { Stream = spikes.StreamID.Guid, StreamType = enStreamType.TimeStamp, Label = "Spike Timestamps" };
            // One time stamp entity, on channel 3, the first default channel.
            timeStamps.Entities.Add(new InfoTimeStamp { ID = 3, Label = "Spikes 3" });
            spikes.InfoStream = timeStamps;
            AddStream(settings, ports, spikes, layout, selectedChannels);

            return settings;
        }

        private static void AddStream(StreamSettingsPersistent settings, ConnectionPorts ports, StreamSettings stream, MeaLayout layout, int[] selectedChannels)
        {
            stream.ChannelStateMap = new ChannelStateMap();
            stream.ChannelStateMap.GenerateMapFromHwIDs(layout.GetElectrodeHardwareIDs().ToList(), selectedChannels.ToList());
            stream.MeaLayout = layout;
            ports.AddDataOutPort(null, EnPortMultiplicity.Multiple, stream);
            // The port is looked up by stream type and specific type, so it has to be added first.
            // The two streams here differ in both.
            stream.SetOriginPort(ports.GetDataOutPort(stream.StreamID.StreamType, stream.StreamID.SpecificType));
            settings.AllSettings.Add(stream);
        }

        /// <summary>
        /// Writes the settings file of a recording as the recorder does: the recorder header and the stream settings,
        /// and optionally the experiment with the recorder's trigger setup.
        /// </summary>
        public string WriteSettingsFile(string baseName, StreamSettingsPersistent settings, Guid fileGuid, string experimentXml = null)
        {
            var header = new RecorderSettingsXmlHeader
            {
                ProgramName = "SolneNor Analyzer",
                ProgramVersion = "2.1.0",
                Guid = fileGuid,
                FileDate = Start,
                CultureName = "de-DE",
                Description = "test recording",
            };
            string path = Path.Combine(Folder, baseName + "." + SettingsFileHandler.SettingsExtension);
            // XElement.Parse needs each string to be a single well-formed element. A malformed
            // experimentXml throws XmlException before anything is saved.
            var root = new XElement("Recording", XElement.Parse(header.GetXmlString()), XElement.Parse(settings.ToXmlString()));
            if (experimentXml != null)
            {
                root.Add(XElement.Parse(experimentXml));
            }
            new XDocument(root).Save(path);
            return path;
        }

        /// <summary>
        /// The experiment section of a settings file with the recorder's trigger setup: start and stop trigger event streams.
        /// </summary>
        public static string RecorderTriggerExperiment(string originalFileName)
        {
            // The file name goes into the XML unescaped, so it must not contain markup characters,
            // or parsing in WriteSettingsFile fails. The trigger GUIDs are written in Guid's
            // default format.
            return "<Experiment><OriginalFileName>" + originalFileName + "</OriginalFileName><Instruments>"
                 + "<Instrument><ID><UniqueName>RawDataExplorer</UniqueName></ID></Instrument>"
                 + "<Instrument><ID><UniqueName>Recorder</UniqueName></ID><Settings><RecorderSettings><TriggerSetup>"
                 + "<StartTriggerConfiguration><TriggerType>EventStart</TriggerType><EventStreamIDStart><Guid>" + StartTrigger + "</Guid></EventStreamIDStart></StartTriggerConfiguration>"
                 + "<StopTriggerConfiguration><TriggerType>EventStop</TriggerType><EventStreamIDStop><Guid>" + StopTrigger + "</Guid></EventStreamIDStop></StopTriggerConfiguration>"
                 + "</TriggerSetup></RecorderSettings></Settings></Instrument>"
                 + "</Instruments></Experiment>";
        }

        /// <summary>
        /// Writes a raw data file with 020's Writer: 3 electrode channels (10 chunks of 5 samples, tick 100 µs, sample value
        /// 100 * channel + sample index) and the start and stop trigger events of the recorder (digital, one event each).
        /// </summary>
        public string WriteRawDataFile(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            var writer = new Writer { Magic = "SOLNENOR_SUITE" };
            writer.Open(path);
            writer.WriteFileHdr(new FileHeader
            {
                MeaName = "MEA60",
                MeaSN = "4711",
                MeaLayout = "MEA60",
                DateTicks = Start.Ticks,
                ProgramName = "SolneNor Analyzer",
                ProgramVersion = "2.1.0",
                Guid = Guid.NewGuid(),
                Comment = "test recording",
            });

            // A single recording, ID 0, starting at time 0.
            var hdr = new RecordingHeader { RecordingID = 0, RecordingType = "Continuous", Label = "Rec 0", TimeStamp = 0 };
            hdr.AddAnalogStream(Electrodes, Guid.Empty, enAnalogSubType.Electrode, "Electrode Raw Data");
            // Only 3 of the 4 selected channels get a raw data stream channel.
            foreach (int ch in new[] { 3, 4, 5 })
            {
                hdr.AddAnalogStreamChannel(Electrodes, new InfoChannel { ID = ch, Label = "E" + ch, RawDataType = enRawDataType.Int, Tick = 100, Unit = new Unit(enUnit.V, -12), ConversionFactor = 59605 });
            }
            foreach (var trigger in new[] { (StartTrigger, "Start Trigger"), (StopTrigger, "Stop Trigger") })
            {
                hdr.AddEventStream(trigger.Item1, Guid.Empty, enEventSubType.Digital, trigger.Item2);
                // Entity ID 1 is the one WriteEvent addresses below.
                hdr.AddEventStreamEntity(trigger.Item1, new InfoEvent { ID = 1, Label = "Bit 1", RawDataType = enRawDataType.Int });
            }
            writer.WriteRecordingHdr(hdr);

            for (int chunk = 0; chunk < 10; chunk++)
            {
                foreach (int ch in new[] { 3, 4, 5 })
                {
                    // Chunk k starts at k * 500, with samples 100 apart. For example, channel 4,
                    // chunk 2, sample 1 lies at 1100 with value 400 + 10 + 1 = 411. The element
                    // size sizeof(int) matches RawDataType Int.
                    writer.WriteAnalog(Electrodes, ch, chunk * 500, Enumerable.Range(0, 5).Select(i => 100 * ch + chunk * 5 + i).ToArray(), sizeof(int));
                }
            }
            writer.WriteEvent(StartTrigger, 1, StartTriggerTime, 0, new[] { 1 }, sizeof(int));
            writer.WriteEvent(StopTrigger, 1, StopTriggerTime, 0, new[] { 1 }, sizeof(int));
            // 5000 is where the last chunk ends: 4500 + 5 * 100.
            writer.FinishRecording(Duration);
            writer.Close();
            return path;
        }

        public void Dispose()
        {
            try
            {
                // An IOException, for example from a file still open, leaves the folder behind
                // instead of failing the test. Other exceptions are not caught.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
