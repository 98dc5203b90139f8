using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using CaldaNor;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.DataInterface
{
    public class SettingsFileTests
    {
        /// <summary>
        /// Both streams of the fixture recording must survive: electrode raw data and spike
        /// timestamps.
        /// </summary>
        private static void AssertSameRecording(StreamSettingsPersistent read)
        {
            Assert.Equal(2, read.AllSettings.Count);

            SampledDataStreamSettings electrodes = read.GetElectrodeRawDataSettings();
            Assert.NotNull(electrodes);
            Assert.Equal((SettingsRecording.Electrodes, "Electrode Raw Data"), (electrodes.StreamID.Guid, electrodes.StreamID.Name));
            Assert.Equal(SettingsRecording.SelectedChannels, electrodes.ChannelStateMap.GetSelectedChannelIDs());
            Assert.Equal(60, electrodes.ChannelStateMap.GetNumberOfChannels());
            Assert.Equal(SettingsRecording.SelectedChannels, ((InfoStreamAnalog)electrodes.InfoStream).Entities.GetItems().Keys);
            Assert.Equal(10000m, electrodes.PhysicalUnitInfoHandler.GetSampleRate());
            // 60 electrodes, of which 59 record; the reference is the one that does not.
            Assert.Equal(("MEA60", "60 Electrode MEA", 60, 59),
                (electrodes.MeaLayout.MeaID, electrodes.MeaLayout.MeaName, electrodes.MeaLayout.GetNumberOfAllElectrodes(), electrodes.MeaLayout.GetNumberOfRecordingElectrodes()));

            Assert.True(read.HasSpikeTimestamps());
            StreamSettings spikes = read.GetTimestampSettings().Single();
            Assert.Equal("Spike Timestamps", spikes.StreamID.Name);
            Assert.Equal("MEA60", spikes.MeaLayout.MeaID);

            Assert.True(read.RecorderDataFileSettings.AllInOneFile);
            Assert.Equal(SettingsRecording.Start, read.RecorderDataFileSettings.DateTimeRecorderStart);
            Assert.Equal(("2.1.0", "MEA2100"), (read.RecorderDataFileSettings.SwVersion, read.RecorderDataFileSettings.DataSource));
        }

        [Fact]
        public void SettingsRoundTripThroughXmlAndTheSettingsFile()
        {
            StreamSettingsPersistent written = SettingsRecording.Settings(SettingsRecording.Mea60());

            // First in memory through XML, then on disk through the settings file.
            Assert.True(StreamSettingsPersistent.FromXmlString(written.ToXmlString(), out StreamSettingsPersistent fromXml, string.Empty).IsOK());
            AssertSameRecording(fromXml);

            using var recording = new SettingsRecording();
            var fileGuid = Guid.NewGuid();
            // The name is given without an extension, both here and to OpenSettingsFile.
            recording.WriteSettingsFile("2024-03-01T12-00-00_rec", written, fileGuid);

            var handler = new SettingsFileHandler(recording.Folder, string.Empty);
            ResultTuple result = handler.OpenSettingsFile("2024-03-01T12-00-00_rec", out StreamSettingsPersistent fromFile);

            Assert.True(result.IsOK(), result.Message);
            AssertSameRecording(fromFile);
            Assert.Equal((fileGuid, SettingsRecording.Start, "de-DE"),
                (fromFile.RecorderDataFileSettings.FileGuid, fromFile.RecorderDataFileSettings.FileDate, fromFile.RecorderDataFileSettings.CultureName));
            Assert.Equal("test recording", handler.RecorderSettingsHeader.Description);
        }

        private static MeaLayout TwoWellLayout()
        {
            var recording = MeaElectrode.EnElectrodeType.Recording;
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                new List<(string, int, List<MeaElectrode.EnElectrodeType>)>
                {
                    ("HS-A", 2, new List<MeaElectrode.EnElectrodeType> { recording, recording }),
                    ("HS-B", 2, new List<MeaElectrode.EnElectrodeType> { recording, recording }),
                },
                out MultiLinearLayoutInfo multiLinear, 64);
            // Two wells of two recording electrodes each. Each head-stage name becomes an array
            // name and the suffix of a raw data file, as in C_HS-A.msrd.
            return DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "W2100-", "Wireless", multiLinear, true);
        }

        [Fact]
        public void FileListGivesEachRecordingsStreamsLayoutAndRawDataSize()
        {
            using var folder = new SettingsRecording();
            var guidA = Guid.NewGuid();
            folder.WriteSettingsFile("A", SettingsRecording.Settings(SettingsRecording.Mea60()), guidA);
            long sizeA = new FileInfo(folder.WriteRawDataFile("A.msrd")).Length;
            folder.WriteSettingsFile("B", SettingsRecording.Settings(SettingsRecording.Mea60()), Guid.NewGuid());
            // one raw data file per well: C_HS-A.msrd and C_HS-B.msrd; electrode raw data only, no spike streams
            StreamSettingsPersistent settingsC = SettingsRecording.Settings(TwoWellLayout(), false, 1, new[] { 1, 64 });
            settingsC.AllSettings.RemoveAll(stream => stream.StreamID.StreamType == EnStreamType.SpikeTimestamps);
            folder.WriteSettingsFile("C", settingsC, Guid.NewGuid());
            // FileSize of a multi-file recording is the sum of its well files.
            long sizeC = new FileInfo(folder.WriteRawDataFile("C_HS-A.msrd")).Length + new FileInfo(folder.WriteRawDataFile("C_HS-B.msrd")).Length;
            // D has only the HS-A file, so its raw data counts as missing.
            folder.WriteSettingsFile("D", SettingsRecording.Settings(TwoWellLayout(), false, 1, new[] { 1, 64 }), Guid.NewGuid());
            folder.WriteRawDataFile("D_HS-A.msrd");

            // Directory.GetFiles gives no fixed order; sorting puts infos in the order A, B, C, D.
            var infos = Directory.GetFiles(folder.Folder, "*." + SettingsFileHandler.SettingsExtension).OrderBy(f => f).Select(file =>
            {
                ResultTuple result = SettingsFileInfo.GetSettingsFileInfoForFileList(file, string.Empty, out SettingsFileInfo info);
                Assert.True(result.IsOK(), result.Message);
                return info;
            }).ToList();

            Assert.Equal(new[] { "A", "B", "C", "D" }, infos.Select(i => i.BaseFileName));
            SettingsFileInfo a = infos[0];
            Assert.Equal((guidA, folder.Folder, SettingsFileInfo.EnDataFileErrorType.Ok), (a.FileGuid, a.PathToDataFiles, a.DataFileErrorType));
            Assert.Equal(sizeA, a.FileSize);
            // Electrode raw data first, then the spike timestamp stream.
            Assert.Equal(new[] { SettingsRecording.Electrodes, new Guid("33333333-0000-0000-0000-000000000004") }, a.StreamIDs.Select(s => s.Guid));
            Assert.True(a.HasElectrodeRawData && a.HasSpikeTimestamps && !a.HasAnalogRawData && !a.HasDigitalRawData);
            // The total counts the 59 recording electrodes, not all 60; 4 of them are selected.
            Assert.Equal((10000m, 59, 4), (a.ElectrodeDataSampleRate, a.TotalElectrodeChannels, a.SelectedElectrodeChannels));
            Assert.Equal(("MEA60", "60 Electrode MEA", false, false), (a.MeaLayout.MeaID, a.MeaName, a.IsMultiwellLayout, a.IsMultiFile));
            Assert.Equal(new[] { "60 Electrode MEA" }, a.ArrayNames);
            // 10 s between first and last recorded data
            Assert.Equal("00:00:10", a.Duration);

            // B has a settings file but no raw data file, so its size is 0.
            Assert.Equal((SettingsFileInfo.EnDataFileErrorType.NoRawDataFile, 0L), (infos[1].DataFileErrorType, infos[1].FileSize));
            // This and the assert above both hold only while NoData and NoRawDataFile share one
            // value.
            Assert.Equal(SettingsFileInfo.EnDataFileErrorType.NoData, infos[1].DataFileErrorType);

            SettingsFileInfo c = infos[2];
            Assert.Equal((true, true, 2), (c.IsMultiFile, c.IsMultiwellLayout, c.MeaLayout.GetNumberOfArrays()));
            Assert.Equal(new[] { "HS-A", "HS-B" }, c.ArrayNames);
            // With both well files present the error type is NoError, and the size is their sum.
            Assert.Equal((SettingsFileInfo.EnDataFileErrorType.NoError, sizeC), (c.DataFileErrorType, c.FileSize));

            Assert.Equal(SettingsFileInfo.EnDataFileErrorType.NoRawDataFile, infos[3].DataFileErrorType);
        }

        [Fact]
        public void RawDataSizeOfAMultiFileRecordingIsZeroWhicheverWellFileIsMissing()
        {
            using var folder = new SettingsRecording();
            folder.WriteSettingsFile("A", SettingsRecording.Settings(TwoWellLayout(), false, 1, new[] { 1, 64 }), Guid.NewGuid());
            folder.WriteRawDataFile("A_HS-B.msrd");
            folder.WriteSettingsFile("B", SettingsRecording.Settings(TwoWellLayout(), false, 1, new[] { 1, 64 }), Guid.NewGuid());
            folder.WriteRawDataFile("B_HS-A.msrd");

            foreach (string name in new[] { "A", "B" })
            {
                string file = Path.Combine(folder.Folder, name + "." + SettingsFileHandler.SettingsExtension);
                Assert.True(SettingsFileInfo.GetSettingsFileInfoForFileList(file, string.Empty, out SettingsFileInfo info).IsOK());
                Assert.Equal((SettingsFileInfo.EnDataFileErrorType.NoRawDataFile, 0L), (info.DataFileErrorType, info.FileSize));
            }
        }
    }
}
