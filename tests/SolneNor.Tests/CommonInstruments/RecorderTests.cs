using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using CommonInstruments.CommonRecorder;
using GalteLio.Persistance;
using SolneNor.Tests.DataInterface;
using SolneNor.Tests.MeaConfigurations;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 6: record. The recorder writes the packets it receives with the <see cref="RecordingFileWriter"/>
    /// (RecorderBase.DoContinuousWork, StartRecorder/StopRecorder) into a recording that 020's Reader and 015's
    /// settings file handler read back, with the device the data came from; the recording is named by the recorder settings;
    /// the settings page beside it links the raw data file and shows the instruments' settings.
    /// </summary>
    public class RecorderTests
    {
        [Fact]
        public void WritesReceivedPacketsIntoARecordingTheReaderReadsBack()
        {
            // The folder is removed when the test ends.
            using var folder = new SettingsRecording();
            StreamSettingsPersistent streams = SettingsRecording.Settings(SettingsRecording.Mea60());
            var recorderSettings = new RecorderSettings { PathToDataFiles = folder.Folder, BaseFileName = "rec", Prefix = EnFilenamePrefixSuffix.None };
            var fileGuid = Guid.NewGuid();
            // The first packet starts at 5 s; with the first time stamp subtracted it is written
            // at 0.
            var writer = new RecordingFileWriter { SubtractFirstTimeStamp = true };

            writer.Open(recorderSettings.CreateActualFileNameWithPath(), streams.AllSettings, fileGuid, "SolneNor Analyzer", "2.1.0", "test");
            for (int packet = 0; packet < 3; packet++)
            {
                // Packets are 1000 µs apart and each holds 10 samples of 100 µs, so there are no
                // gaps. The recording lasts 3000 µs.
                long from = 5_000_000 + packet * 1000;
                // Sample value = channel * 100 + packet * 10 + index. Channel 4 therefore reads
                // 400..429 across the three packets.
                var data = SettingsRecording.SelectedChannels.ToDictionary(ch => ch, ch => new DataChunk<int>(ch, from, false, Enumerable.Range(0, 10).Select(i => ch * 100 + packet * 10 + i).ToArray()));
                writer.WritePacket(SettingsRecording.Electrodes, new RawDataPacket<int>(from, from + 1000, data));
            }
            var dataFileInfo = new DataFileInfo { AllInOneFile = true, DateTimeRecorderStart = SettingsRecording.Start, DeviceID = ConfigFolder.Mea2100(Branelor.DeviceTools.DeviceID.EnAdapterType.None) };
            writer.Close(dataFileInfo, new RecorderSettingsXmlHeader { ProgramName = "SolneNor Analyzer", FileDate = SettingsRecording.Start }, null);
            // instruments without settings to show give an empty snippet
            writer.WriteSettingsHtml("rec", new List<string> { string.Empty, "<div>Filter: 100 Hz</div>" });

            // With no prefix, the data file is the base name plus ".msrd" in the chosen folder.
            Assert.Equal(Path.Combine(folder.Folder, "rec.msrd"), writer.DataFileName);
            var reader = new Reader();
            Assert.Equal(RecordingFileWriter.FileMagic, reader.GetFileInfo(writer.DataFileName).Magic);
            reader.FileOpen(writer.DataFileName);
            Assert.Equal(3000, reader.RecordingHdr[0].Duration);
            Assert.Equal(SettingsRecording.SelectedChannels, reader.RecordingHdr[0].AnalogStreams[SettingsRecording.Electrodes].Entities.GetItems().Keys.OrderBy(k => k));
            var channel = reader.GetChannelData<int>(0, SettingsRecording.Electrodes, 4);
            // the first time stamp is subtracted; the three packets follow each other (tick 100 µs) and are read as one block
            Assert.Equal(new long[] { 0 }, channel.Keys);
            Assert.Equal(Enumerable.Range(400, 30), channel[0]);
            reader.FileClose();

            // The settings file is found again by the recording's name in the same folder.
            var handler = new SettingsFileHandler(folder.Folder, string.Empty);
            Assert.True(handler.OpenSettingsFile("rec", out StreamSettingsPersistent read).IsOK());
            Assert.Equal(fileGuid, read.RecorderDataFileSettings.FileGuid);
            Assert.Equal(SettingsRecording.SelectedChannels, read.GetElectrodeRawDataSettings().ChannelStateMap.GetSelectedChannelIDs());
            Assert.Equal("MEA2100-System", read.RecorderDataFileSettings.DeviceID.DeviceName);

            string html = File.ReadAllText(Path.Combine(folder.Folder, "rec.html"));
            Assert.StartsWith("<!DOCTYPE html", html);
            Assert.Contains("<a href=\"rec.msrd\">rec.msrd</a>", html);
            Assert.Contains("<div>Filter: 100 Hz</div>", html);
        }

        [Fact]
        public void SettingsNameTheRecording()
        {
            var settings = new RecorderSettings { PathToDataFiles = Path.GetTempPath(), BaseFileName = "My/Rec", Prefix = EnFilenamePrefixSuffix.Date };
            string path = settings.CreateActualFileNameWithPath();
            // The date prefix comes first as yyyy-MM-dd, and the '/' in the base name becomes '_'.
            Assert.Equal(Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyy-MM-dd") + "My_Rec"), path);
            // With name creation skipped, ActualFileName is used exactly as set.
            settings.SkipFileNameCreation = true;
            settings.ActualFileName = "fixed";
            Assert.Equal(Path.Combine(Path.GetTempPath(), "fixed"), settings.CreateActualFileNameWithPath());
        }
    }
}
