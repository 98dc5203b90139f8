/*
 * Reads recordings made by RawRecording back through Reader and Dispatcher and checks the headers,
 * analog windows, events, time stamps and segments against the values that were written. Further
 * tests cover windowed time stamp queries, calling GetFileInfo on a file that is already open,
 * rejection of a wrong magic and of truncated files, and files whose stream DataType fields are
 * patched in the bytes to older names. Each test creates its own RawRecording inside a using, so
 * its temporary folder is removed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Xunit;

namespace SolneNor.Tests.RawDataFileIO
{
    public class ReaderTests
    {
        [Fact]
        public void ReadsBackWhatTheWriterWrote()
        {
            using var rec = new RawRecording();
            rec.Write();
            var reader = new Reader();

            // GetFileInfo works on the path alone and needs no FileOpen first.
            InfoFile info = reader.GetFileInfo(rec.File);
            Assert.Equal(RawRecording.Magic, info.Magic);
            Assert.Equal(16, info.Version);

            reader.FileOpen(rec.File);
            Assert.Equal("60MEA200/30iR-Ti", reader.FileHdr.MeaName);
            Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0).Ticks, reader.FileHdr.DateTicks);
            // The recording was written with RecordingID 0, and it is the only one.
            Assert.Equal(new[] { 0 }, reader.Recordings);
            RecordingHeader hdr = reader.RecordingHdr[0];
            Assert.Equal(RawRecording.Duration, hdr.Duration);
            // GetItem(2) returns channel 2's info, whose factor comes from NewChannel.
            Assert.Equal(59605, hdr.AnalogStreams[RawRecording.Analog].Entities.GetItem(2).ConversionFactor);

            // 1500..3500 µs starts in the middle of chunk 1 and ends in the middle of chunk 3: samples 15..34
            var data = reader.GetChannelData<int>(0, RawRecording.Analog, new[] { 1, 3 }, 1500, 3500);
            // Only the requested channels come back; channel 2 is absent.
            Assert.Equal(new[] { 1, 3 }, data.Keys.OrderBy(k => k));
            foreach (int ch in new[] { 1, 3 })
            {
                // The whole window comes back as one block keyed by the requested start, 1500.
                Assert.Equal(new long[] { 1500 }, data[ch].Keys);
                // n runs from 15 to 34; n / 10 gives the chunk and n % 10 the index. For example,
                // n = 34 is Sample(ch, 3, 4).
                Assert.Equal(Enumerable.Range(15, 20).Select(n => RawRecording.Sample(ch, n / 10, n % 10)), data[ch][1500]);
            }

            var events = reader.GetEvents<int>(0, RawRecording.Events, 1);
            Assert.Equal(new long[] { 1200, 2600, 4100 }, events.Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 50, 0, 300 }, events.Select(e => e.Duration));
            Assert.Equal(new[] { 7, 8, 9 }, events.Select(e => e.Info.Single()));
            // Last is set only on the final event.
            Assert.Equal(new[] { false, false, true }, events.Select(e => e.Last));

            var spikes = reader.GetTimeStamps(0, RawRecording.Spikes, 1);
            // Without a time range, the stamps of both written windows are returned together, in
            // time order.
            Assert.Equal(new long[] { 700, 1800, 3300 }, spikes.Select(t => t.Timestamp));
            Assert.Equal(new[] { 0, 1, 2 }, spikes.Select(t => t.Tag));
            Assert.Equal(new long[] { 1600, 4400 }, reader.GetTimeStamps(0, RawRecording.Spikes, 2).Select(t => t.Timestamp));

            // The position must be set before the sequential ReadNextSegment calls; each call then
            // moves on to the next cutout.
            Assert.True(reader.SetReaderPosition(0, RawRecording.Cutouts, 1));
            for (int n = 0; n < 3; n++)
            {
                DataSegment<int> segment = reader.ReadNextSegment<int>(RawRecording.Cutouts, 1, sizeof(int));
                Assert.Equal(RawRecording.CutoutTimes[n], segment.TimeStamp);
                Assert.Equal(RawRecording.CutoutTags[n], segment.Tag);
                Assert.Equal(n == 2, segment.Last);
                Assert.Equal(RawRecording.Cutout(1, n), segment.Segments[1]);
                Assert.Equal(RawRecording.Cutout(2, n), segment.Segments[2]);
            }
            // Once the third cutout has been read, the next read returns null instead of throwing.
            Assert.Null(reader.ReadNextSegment<int>(RawRecording.Cutouts, 1, sizeof(int)));
            reader.FileClose();
        }

        [Fact]
        public void TimeStampsInAWindowStartAtItsStart()
        {
            using var rec = new RawRecording();
            rec.Write();
            var reader = new Reader();
            reader.FileOpen(rec.File);

            // 1000..2000 µs lies inside the first time stamp chunk [0, 2500): its spike at 700 µs is before the window
            Assert.Equal(new long[] { 1800 }, reader.GetTimeStamps(0, RawRecording.Spikes, 1, 1000, 2000).Select(t => t.Timestamp));
            // GetDataTimeStamp applies the same window filter as GetTimeStamps.
            Assert.Equal(new long[] { 1800 }, reader.GetDataTimeStamp(0, RawRecording.Spikes, 1, 1000, 2000).TimeStamps.Select(t => t.Timestamp));
            // 1000..3000 µs runs on into the second chunk
            Assert.Equal(new long[] { 1800 }, reader.GetTimeStamps(0, RawRecording.Spikes, 1, 1000, 3000).Select(t => t.Timestamp));
            reader.FileClose();
        }

        [Fact]
        public void AskingForFileInfoLeavesTheOpenFileReadable()
        {
            using var rec = new RawRecording();
            rec.Write();
            var reader = new Reader();
            reader.FileOpen(rec.File);

            // GetFileInfo is called while the reader already has the file open, and the channel
            // read that follows must still return the right samples.
            Assert.Equal(RawRecording.Magic, reader.GetFileInfo(rec.File).Magic);
            var data = reader.GetChannelData<int>(0, RawRecording.Analog, new[] { 1 }, 1500, 3500);
            Assert.Equal(Enumerable.Range(15, 20).Select(n => RawRecording.Sample(1, n / 10, n % 10)), data[1][1500]);
            reader.FileClose();
        }

        [Fact]
        public void WrongMagicAndTruncatedFileAreReported()
        {
            using var rec = new RawRecording();
            rec.Write("MC_RACK_DATA");

            // GetFileInfo reports whatever magic the file has and does not reject it.
            Assert.Equal("MC_RACK_DATA", new Reader().GetFileInfo(rec.File).Magic);
            // A Dispatcher with FileMagic set refuses a file whose magic differs. It throws
            // ExcFileIO with "wrong file magic" in the message and stays closed.
            var dispatcher = new Dispatcher { FileMagic = RawRecording.Magic };
            var wrongMagic = Assert.Throws<ExcFileIO>(() => dispatcher.FileOpen(rec.File));
            Assert.Contains("wrong file magic", wrongMagic.Message);
            Assert.False(dispatcher.IsFileOpen);

            // a recording cut off in its data: the entity sizes and the index at its end are missing
            rec.Write();
            // The second Write replaces recording.raw with a file that has the right magic, and
            // the first half of its bytes is kept.
            byte[] bytes = File.ReadAllBytes(rec.File);
            string truncated = Path.Combine(rec.Folder, "truncated.raw");
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length / 2).ToArray());

            // The magic still reads from the first half of the file, but a full open fails.
            Assert.Equal(RawRecording.Magic, new Reader().GetFileInfo(truncated).Magic);
            Assert.Throws<ExcFileIO>(() => new Reader().FileOpen(truncated));
            Assert.Throws<ExcFileIO>(() => dispatcher.FileOpen(truncated));
            Assert.False(dispatcher.IsFileOpen);

            // cut inside the index of the last entity: its size field promises more bytes than are left
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length - 10).ToArray());
            // Cutting off only the last 10 bytes is enough for the Reader to throw.
            Assert.Throws<ExcFileIO>(() => new Reader().FileOpen(truncated));
        }

        [Fact]
        public void StreamTypesWrittenUnderOldNamesAreReadUnderNewOnes()
        {
            using var rec = new RawRecording();
            rec.Write();

            // RecordingHeader sets the old names (AnalogStream, ...); the reader knows the streams under the new ones
            var reader = new Reader();
            reader.FileOpen(rec.File);
            RecordingHeader hdr = reader.RecordingHdr[0];
            Assert.Equal(enStreamType.Analog, hdr.AnalogStreams[RawRecording.Analog].StreamType);
            Assert.Equal(enStreamType.Event, hdr.EventStreams[RawRecording.Events].StreamType);
            Assert.Equal(enStreamType.TimeStamp, hdr.TimeStampStreams[RawRecording.Spikes].StreamType);
            Assert.Equal(enStreamType.Segment, hdr.SegmentStreams[RawRecording.Cutouts].StreamType);
            reader.FileClose();

            // a file of an older writer that spelled the data types out with the old names
            byte[] bytes = File.ReadAllBytes(rec.File);
            // Latin-1 maps each byte to exactly one char, so a string index equals a byte offset
            // in the bytes array.
            string text = Encoding.Latin1.GetString(bytes);
            foreach (var (oldName, guid) in new[] { ("AnalogStream", RawRecording.Analog), ("EventStream", RawRecording.Events),
                                                    ("TimestampStream", RawRecording.Spikes), ("SegmentStream", RawRecording.Cutouts) })
            {
                // The + 2 skips "\r\n" so that stream points at the "Stream=" field. A failed
                // IndexOf would give -1 + 2 = 1, which the next assert catches.
                int stream = text.IndexOf("\r\nStream=" + guid, StringComparison.Ordinal) + 2;
                Assert.True(stream > 2);
                // The value is padded to 48 chars like every other field and copied over the field
                // 50 bytes after "Stream=", leaving the "\r\n" after it untouched.
                byte[] field = Encoding.ASCII.GetBytes(("DataType=" + oldName).PadRight(48));
                Array.Copy(field, 0, bytes, stream + 50, field.Length);
            }
            // Confirms the patch reached the bytes before the patched file is saved.
            Assert.Contains("DataType=TimestampStream", Encoding.Latin1.GetString(bytes));
            string oldFile = Path.Combine(rec.Folder, "old.raw");
            File.WriteAllBytes(oldFile, bytes);

            reader.FileOpen(oldFile);
            hdr = reader.RecordingHdr[0];
            Assert.Equal(enStreamType.Analog, hdr.GetStreamType(RawRecording.Analog));
            Assert.Equal(enStreamType.Event, hdr.GetStreamType(RawRecording.Events));
            Assert.Equal(enStreamType.TimeStamp, hdr.GetStreamType(RawRecording.Spikes));
            Assert.Equal(enStreamType.Segment, hdr.GetStreamType(RawRecording.Cutouts));
            // Channel 2 comes back as one block of 5 * 10 = 50 samples.
            Assert.Equal(50, reader.GetChannelData<int>(0, RawRecording.Analog, 2).Single().Value.Length);
            Assert.Equal(3, reader.GetTimeStamps(0, RawRecording.Spikes, 1).Length);
            reader.FileClose();
        }
    }
}
