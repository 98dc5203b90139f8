/*
 * Exports event and spike time stamps from a recording written by RawRecording and compares the
 * text output line by line. Each test builds providers from two event series, one visible and one
 * not. To these it adds either the spike time-stamp stream of channels 1 and 2 or the cutout
 * segment stream of channel 1, then runs ExportHandler.ExportAsync into a StringWriter. The
 * constructor writes and opens the recording, and Dispose closes the reader before disposing the
 * recording. As xUnit builds a new instance for each test, each test has its own file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using BranelorDisplayControls.EventExplorerDisplay;
using CaldaNor;
using ExplorerPlugins.EvraNo.Export;
using NorneMex.Core.Streams;
using SolneNor.Tests.DataInterface;
using SolneNor.Tests.RawDataFileIO;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Job 4: the Spike Explorer's timestamp export (SpikeExplorer.ExportAsync / GetExportData): the events of the event
    /// display and the spike time stamps of the selected channels, read from a recording written with 020's Writer
    /// (RawRecording: spikes of channel 1 at 700, 1800, 3300 µs, of channel 2 at 1600, 4400 µs).
    /// </summary>
    public class TimestampExportTests : IDisposable
    {
        /// <summary>
        /// These three lines start every export, so the column header is always at index 3.
        /// </summary>
        private static readonly string[] Header = { "#SolneNor Analyzer Event Export", "#Version: 1", "#Time Unit: \u00b5s" };

        private readonly RawRecording recording = new RawRecording();
        private readonly Reader reader = new Reader();
        private readonly MeaLayout layout = SettingsRecording.Mea60();

        public TimestampExportTests()
        {
            recording.Write();
            reader.FileOpen(recording.File);
        }

        public void Dispose()
        {
            reader.FileClose();
            recording.Dispose();
        }

        /// <summary>
        /// GenerateMapFromHwIDs marks only the given hardware IDs as selected out of all electrodes
        /// of the layout, which limits the export to those channels.
        /// </summary>
        private StreamSettings SpikeSettings(Guid stream, InfoStreamBase infoStream, params int[] selected)
        {
            var settings = new StreamSettings(EnStreamType.SpikeTimestamps, EnStreamSpecificType.SpikeTimestamps, "Spike Timestamps", false);
            settings.StreamID.Guid = stream;
            settings.InfoStream = infoStream;
            settings.MeaLayout = layout;
            settings.ChannelStateMap = new ChannelStateMap();
            settings.ChannelStateMap.GenerateMapFromHwIDs(layout.GetElectrodeHardwareIDs().ToList(), selected.ToList());
            return settings;
        }

        /// <summary>
        /// Expected column names come from the layout, so the tests hold no electrode names of
        /// their own.
        /// </summary>
        private string Name(int id) => layout.GetElectrodeFromHardwareID(id).Name;

        private static EventPlotData Stim()
        {
            // Two Stim events, 1000 to 1200 µs and 2700 to 2900 µs, each giving a start and,
            // depending on the settings, a stop entry.
            var coordinates = new List<EventCoordinate> { new EventCoordinate(1000, 1200), new EventCoordinate(2700, 2900) };
            return new EventPlotData(0, "Stim", coordinates, Guid.Empty) { IsVisible = true };
        }

        private async Task<string[]> Export(ExportSettings exportSettings, bool cutouts = false)
        {
            var fileReader = new TimestampFileReader(reader);
            using var jobQueue = new FileReaderJobQueue(fileReader);
            var providers = new List<ITimestampProvider>();
            // Hidden keeps IsVisible unset, and its 500 µs appears in none of the expected
            // outputs.
            var hidden = new EventPlotData(1, "Hidden", new List<EventCoordinate> { new EventCoordinate(500, 500) }, Guid.Empty);
            providers.AddRange(ExportHandler.CreateEventData(new[] { Stim(), hidden }.Select(x => new EventDataWrapper(x)), exportSettings));
            // Cutouts use the segment stream with channel 1 only; otherwise the time-stamp stream
            // with channels 1 and 2 is used.
            providers.AddRange(cutouts
                ? ExportHandler.CreateCutoutTimestampData(jobQueue, new StreamSettingsWrapper(SpikeSettings(RawRecording.Cutouts, reader.RecordingHdr[0].SegmentStreams[RawRecording.Cutouts], 1)))
                : ExportHandler.CreateTimestampData(jobQueue, new StreamSettingsWrapper(SpikeSettings(RawRecording.Spikes, reader.RecordingHdr[0].TimeStampStreams[RawRecording.Spikes], 1, 2))));

            var writer = new StringWriter();
            ResultTuple result = await ExportHandler.ExportAsync(writer, exportSettings, providers);
            Assert.True(result.IsOK(), result.Message);
            // Splitting on Environment.NewLine leaves an empty string after the last newline,
            // which SkipLast(1) drops.
            return writer.ToString().Split(Environment.NewLine).SkipLast(1).ToArray();
        }

        [Fact]
        public async Task SingleColumnListsAllTimestampsInTimeOrder()
        {
            string[] lines = await Export(new ExportSettings { ExportColumnLayout = enExportColumnLayout.SingleColumn, ExportDuration = enExportEventDuration.Off });

            // One list sorted by time: spikes 700, 1800, 3300 (channel 1) and 1600, 4400 (channel
            // 2) interleave with both Stim starts and stops.
            Assert.Equal(Header.Concat(new[]
            {
                "Timestamp\tEvent Name",
                "700\t" + Name(1), "1000\tStim", "1200\tStim Stop", "1600\t" + Name(2), "1800\t" + Name(1),
                "2700\tStim", "2900\tStim Stop", "3300\t" + Name(1), "4400\t" + Name(2),
            }), lines);
        }

        [Fact]
        public async Task SingleColumnWithDurationGivesTheEventDuration()
        {
            string[] lines = await Export(new ExportSettings { ExportColumnLayout = enExportColumnLayout.SingleColumn, ExportDuration = enExportEventDuration.Duration });

            Assert.Equal("Timestamp\tEvent Name\tDuration", lines[3]);
            // Spikes get duration 0 and Stim 1200 − 1000 = 200. The Stim Stop rows are gone, so
            // 1600 follows 1000 directly.
            Assert.Equal(new[] { "700\t" + Name(1) + "\t0", "1000\tStim\t200", "1600\t" + Name(2) + "\t0" }, lines.Skip(4).Take(3));
            // 3 header lines, 1 column header and 7 rows (5 spikes and 2 Stim events) give 11.
            Assert.Equal(11, lines.Length);
        }

        [Fact]
        public async Task GroupedByEventGivesOneColumnPerEventAndChannel()
        {
            string[] lines = await Export(new ExportSettings { ExportColumnLayout = enExportColumnLayout.GroupedByEvent, ExportDuration = enExportEventDuration.StartStop });

            // One column per event start, event stop and channel, filled row by row. Channel 1 has
            // three stamps, so the third row leaves the Stim, Stim Stop and channel 2 cells empty.
            Assert.Equal(Header.Concat(new[]
            {
                "Stim\tStim Stop\t" + Name(1) + "\t" + Name(2),
                "1000\t1200\t700\t1600",
                "2700\t2900\t1800\t4400",
                "\t\t3300\t",
            }), lines);
        }

        [Fact]
        public async Task CutoutTimestampsAreExportedFromTheSegmentStream()
        {
            string[] lines = await Export(new ExportSettings { ExportColumnLayout = enExportColumnLayout.GroupedByEvent }, cutouts: true);

            // channel 1 is the first source channel of cutout entity 1
            Assert.Equal("Stim\tStim Stop\t" + Name(1), lines[3]);
            // The cutout times equal channel 1's spike stamps of 700, 1800 and 3300 µs.
            Assert.Equal(new[] { "1000\t1200\t700", "2700\t2900\t1800", "\t\t3300" }, lines.Skip(4));
        }
    }
}
