/*
 * Checks that events from an ABET CSV file placed beside a recording are served by
 * AbetEventDataReader as extra digital event streams of that recording, next to the recording's
 * own streams. Each test builds a temporary recording with SettingsRecording, whose raw data file
 * holds a start trigger at 1000 µs and a stop trigger at 4000 µs. When the reader is given both
 * trigger stream GUIDs, the expected ABET times are stretched by the recorder's trigger span over
 * the ABET session duration. When it lacks a stop trigger, the expected times stay as the file
 * gives them. Each test opens the reader with FileOpen on the .msrd and ends with FileClose.
 */
using System;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using CaldaNor;
using Xunit;

namespace SolneNor.Tests.DataInterface
{
    public class AbetEventReaderTests
    {
        // ABET session of 2.5 ms on ABET's clock; the recorder saw its start and stop triggers 3000 µs apart (factor 1.2)
        private const string AbetFile =
            "Database,ABET II Test.abetdb\n" +
            "Date/Time,01.03.2024 12:00:00\n" +
            "Environment,Chamber 1\n" +
            "Session Identifier,\n" +
            "Session Duration,0.0025\n" +
            "Marker,Start Time,Duration\n" +
            "Lever Press,0.0005,0.0001\n" +
            "Tone,0.001,0.00025\n" +
            "Lever Press,0.002,0\n";

        /// <summary>
        /// The test expects index 0 to be the first event name in the file (Lever Press) and index
        /// 1 the second (Tone).
        /// </summary>
        private static readonly Guid LeverPress = AbetGuidManager.GetGuidForAbetChannel(0);
        private static readonly Guid Tone = AbetGuidManager.GetGuidForAbetChannel(1);

        /// <summary>
        /// Writes the recording (settings file with the recorder's trigger setup, raw data file) and the ABET file beside it;
        /// returns the recording's file info as the explorer lists it.
        /// </summary>
        private static SettingsFileInfo WriteRecordingWithAbetFile(SettingsRecording folder)
        {
            // The experiment section carries the recorder's start and stop trigger stream GUIDs,
            // which the file info reads back below.
            folder.WriteSettingsFile("R", SettingsRecording.Settings(SettingsRecording.Mea60()), Guid.NewGuid(), SettingsRecording.RecorderTriggerExperiment("R"));
            folder.WriteRawDataFile("R.msrd");
            File.WriteAllText(Path.Combine(folder.Folder, "R.csv"), AbetFile);

            // The file info has to be read from the .msrs after both files exist, because the
            // trigger GUIDs come from the settings file.
            ResultTuple result = SettingsFileInfo.GetSettingsFileInfoForFileList(Path.Combine(folder.Folder, "R.msrs"), string.Empty, out SettingsFileInfo info);
            Assert.True(result.IsOK(), result.Message);
            return info;
        }

        [Fact]
        public void AbetEventsAreReadBesideTheRecordingOnTheRecordingsClock()
        {
            using var folder = new SettingsRecording();
            SettingsFileInfo info = WriteRecordingWithAbetFile(folder);
            // The trigger GUIDs reach the file info only through the experiment XML written into
            // the settings file.
            Assert.Equal((SettingsRecording.StartTrigger, SettingsRecording.StopTrigger), (info.StartTriggerStreamGuid, info.StopTriggerStreamGuid));

            var reader = new AbetEventDataReader(Path.Combine(folder.Folder, "R.csv"), info.StartTriggerStreamGuid, info.StopTriggerStreamGuid);
            reader.FileOpen(Path.Combine(folder.Folder, "R.msrd"));

            // one digital event stream per ABET event name, in file order, beside the recording's own streams
            var events = reader.RecordingHdr[0].EventStreams;
            // The recording's own trigger streams come first, then one stream per distinct ABET
            // name in order of first appearance, so a repeated Lever Press adds no second stream.
            Assert.Equal(new[] { SettingsRecording.StartTrigger, SettingsRecording.StopTrigger, LeverPress, Tone }, events.Keys);
            Assert.Equal(("Lever Press", enEventSubType.Digital), (events[LeverPress].Label, events[LeverPress].DataSubType));
            Assert.Equal("Tone", events[Tone].Entities.GetItem(0).Label);

            // times scaled by 3000 / 2500: 500 µs -> 600 µs, 2000 µs -> 2400 µs, 100 µs -> 120 µs
            var leverPresses = reader.GetEvents<int>(0, LeverPress, 0);
            Assert.Equal(new long[] { 600, 2400 }, leverPresses.Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 120, 0 }, leverPresses.Select(e => e.Duration));
            // Only the final event of a stream is flagged Last.
            Assert.Equal(new[] { false, true }, leverPresses.Select(e => e.Last));

            // Tone at 0.001 s and 0.00025 s becomes 1000 and 250 µs, which scale to 1200 and 300;
            // it is the only tone, so it is also Last.
            DataEvent<int> tone = reader.ReadNextEvent<int>(Tone, 0, sizeof(int));
            Assert.Equal((0, 1200L, 300L, true), (tone.EventID, tone.TimeStamp, tone.Duration, tone.Last));

            // the recording's own streams are read through
            Assert.Equal(new long[] { SettingsRecording.StartTriggerTime }, reader.GetEvents<int>(0, SettingsRecording.StartTrigger, 1).Select(e => e.TimeStamp));
            var channel4 = reader.GetChannelData<int>(0, SettingsRecording.Electrodes, 4);
            // Channel 4 samples are 100 * 4 + chunk * 5 + i over 10 chunks of 5, that is 400 to
            // 449 in a row.
            Assert.Equal(Enumerable.Range(400, 50), channel4[0]);
            reader.FileClose();
        }

        [Fact]
        public void ReadingPastTheLastAbetEventGivesNullAndRepositioningStartsAgain()
        {
            using var folder = new SettingsRecording();
            SettingsFileInfo info = WriteRecordingWithAbetFile(folder);
            var reader = new AbetEventDataReader(Path.Combine(folder.Folder, "R.csv"), info.StartTriggerStreamGuid, info.StopTriggerStreamGuid);
            reader.FileOpen(Path.Combine(folder.Folder, "R.msrd"));

            Assert.Equal(1200L, reader.ReadNextEvent<int>(Tone, 0, sizeof(int)).TimeStamp);
            // With a single Tone event, a second read runs past the end and yields null rather
            // than throwing.
            Assert.Null(reader.ReadNextEvent<int>(Tone, 0, sizeof(int)));
            // Repositioning stream Tone of recording 0 rewinds it, so the same first event is read
            // again.
            reader.SetReaderPosition(0, Tone);
            Assert.Equal(1200L, reader.ReadNextEvent<int>(Tone, 0, sizeof(int)).TimeStamp);
            reader.FileClose();
        }

        [Fact]
        public void WithoutTheRecordersTriggersTheAbetTimesStayUnscaled()
        {
            using var folder = new SettingsRecording();
            WriteRecordingWithAbetFile(folder);

            // Guid.Empty as the stop trigger gives no recorder span to compare with the session
            // duration, and the raw file times 500 and 2000 µs come back unchanged.
            var reader = new AbetEventDataReader(Path.Combine(folder.Folder, "R.csv"), SettingsRecording.StartTrigger, Guid.Empty);
            reader.FileOpen(Path.Combine(folder.Folder, "R.msrd"));

            var leverPresses = reader.GetEvents<int>(0, LeverPress, 0);
            Assert.Equal(new long[] { 500, 2000 }, leverPresses.Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 100, 0 }, leverPresses.Select(e => e.Duration));
            reader.FileClose();
        }
    }
}
