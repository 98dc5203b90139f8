using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SolneNor.Tests.RawDataFileIO
{
    public class WriterTests
    {
        // Fields of the BranelorRawFile header are "Name=Value", space-filled to their size, ended by "\r\n".
        private static string Field(string text, long pos) => text.Substring((int)pos, 48).TrimEnd();

        private static long Value(string text, long pos) => long.Parse(Field(text, pos).Split('=')[1]);

        [Fact]
        public void WritesRecordingWithLinkedChunksIndexAndEntitySizes()
        {
            using var rec = new RawRecording();
            rec.Write();

            byte[] bytes = File.ReadAllBytes(rec.File);
            string text = Encoding.Latin1.GetString(bytes);

            Assert.Equal("FileID=SOLNENOR_SUITE", Field(text, 0));
            Assert.Equal("FileVersion=16", Field(text, 50));

            // file header -> recording header; FinishRecording went back and filled in duration and entity sizes
            long recHdr = Value(text, 100);
            Assert.Equal("RecordingID=0", Field(text, recHdr));
            Assert.Equal("FPosNextRecordingHdr=-1", Field(text, recHdr + 100));
            Assert.Equal("Duration=5000", Field(text, recHdr + 300));

            // entities are numbered in the order they were added: channels 1..3, event, 2 time stamps, segment;
            // sizes count samples (analog), events, time stamps and segments
            long sizes = Value(text, recHdr + 150);
            Assert.Equal("EntitySizes=7", Field(text, sizes));
            // 50 samples for each channel, 3 events, 3 and 2 spikes and 3 segments.
            long[] expected = { 50, 50, 50, 3, 3, 2, 3 };
            for (int i = 0; i < expected.Length; i++)
            {
                // After the 50-byte count field, each entity takes two fields (ID and size), 100
                // bytes per entity.
                Assert.Equal("Entity=" + (i + 1), Field(text, sizes + 50 + i * 100));
                Assert.Equal(expected[i], Value(text, sizes + 100 + i * 100));
            }

            // the first chunk is channel 1 at 0 µs: 10 int samples after the 7 header fields
            long chunk = Value(text, recHdr + 50);
            Assert.Equal("Entity=1", Field(text, chunk));
            Assert.Equal("FPosPrev=-1", Field(text, chunk + 50));
            Assert.Equal("TimeStamp=0", Field(text, chunk + 250));
            Assert.Equal("Size=40", Field(text, chunk + 300));
            int[] samples = new int[10];
            // The data starts after 7 fields * 50 = 350 bytes. The 40 bytes are 10 ints, Sample(1,
            // 0, i) = 1000 + i.
            Buffer.BlockCopy(bytes, (int)chunk + 350, samples, 0, 40);
            Assert.Equal(Enumerable.Range(1000, 10), samples);

            // FPosNext links to the next chunk in the file (channel 2), FPosNextID to the next chunk of channel 1
            long next = Value(text, chunk + 150);
            Assert.Equal("Entity=2", Field(text, next));
            // The next chunk's FPosPrev points back to this chunk, so the chain is linked both
            // ways.
            Assert.Equal(chunk, Value(text, next + 50));
            long nextOfChannel = Value(text, chunk + 200);
            Assert.Equal("Entity=1", Field(text, nextOfChannel));
            // The chunk after this one for channel 1 points back to it from its field at + 100.
            Assert.Equal(chunk, Value(text, nextOfChannel + 100));
            // 1000 µs is the start of chunk 1.
            Assert.Equal("TimeStamp=1000", Field(text, nextOfChannel + 250));
        }
    }
}
