/*
 * Tests the exploration caches that serve raw samples, min/max previews, cutout segments and spike
 * time stamps from a recording written by RawRecording and opened with one Reader. The constructor
 * writes and opens the file, Dispose closes the reader and then disposes the recording, and each
 * cache is built on that shared reader together with the file and one stream. The raw data tests
 * run once for the concurrent cache and once for the plain cache through RawDataCaches, because
 * Cache returns both as IRawDataExplorationCache<int>. Expected values are computed from the
 * sample formula, not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using BranelorDisplayControls.Common;
using ExplorerPlugins.Common.ExplorationCache;
using SolneNor.Tests.RawDataFileIO;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Jobs 2 and 5: the exploration caches on a recording written with 020's Writer (RawRecording: channels 1-3,
    /// sample value 1000 * channel + time / 100 µs; cutouts of channels 1 and 2 at 700, 1800 and 3300 µs).
    /// </summary>
    public class ExplorationCacheTests : IDisposable
    {
        private readonly RawRecording recording = new RawRecording();
        private readonly Reader reader = new Reader();

        public ExplorationCacheTests()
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
        /// Mirrors the recording's sample formula with the end excluded, so each expected window is
        /// half open, from its start up to but not including its end.
        /// </summary>
        private static IEnumerable<int> Samples(int channel, long from, long to)
        {
            for (long t = from; t < to; t += RawRecording.Tick)
            {
                yield return 1000 * channel + (int)(t / RawRecording.Tick);
            }
        }

        /// <summary>
        /// Each row is the single argument of a Theory, so every test that uses this member runs
        /// once per cache kind.
        /// </summary>
        public static IEnumerable<object[]> RawDataCaches()
        {
            yield return new object[] { "concurrent" };
            yield return new object[] { "plain" };
        }

        private IRawDataExplorationCache<int> Cache(string kind)
        {
            // The cast gives both branches of the conditional the interface type.
            return kind == "concurrent"
                ? new ConcurrentRawDataExplorationCache<int>(reader, recording.File, RawRecording.Analog)
                : (IRawDataExplorationCache<int>)new RawDataExplorationCache<int>(reader, recording.File, RawRecording.Analog);
        }

        [Theory]
        [MemberData(nameof(RawDataCaches))]
        public void GetDataReturnsTheSamplesOfTheWindow(string kind)
        {
            IRawDataExplorationCache<int> cache = Cache(kind);

            // Each channel maps to key/value pairs whose values, ordered by key and concatenated,
            // must equal the continuous samples of the window.
            var data = cache.GetData(new[] { 1, 3 }, 1000, 3000);

            Assert.Equal(new[] { 1, 3 }, data.Keys.OrderBy(k => k));
            Assert.Equal(Samples(3, 1000, 3000), data[3].OrderBy(kv => kv.Key).SelectMany(kv => kv.Value));
            // a channel asked for later in the same window is read and added
            Assert.Equal(Samples(2, 1000, 3000), cache.GetData(new[] { 2 }, 1000, 3000)[2].OrderBy(kv => kv.Key).SelectMany(kv => kv.Value));
        }

        [Fact]
        public void ConcurrentCacheRefusesAChannelNotInTheFile()
        {
            var cache = new ConcurrentRawDataExplorationCache<int>(reader, recording.File, RawRecording.Analog);

            // Channel 9 is not in the recording, and the whole call throws even though channel 1
            // exists.
            Assert.Throws<ChannelNotFoundException>(() => cache.GetData(new[] { 1, 9 }, 0, 1000));
        }

        [Theory]
        [MemberData(nameof(RawDataCaches))]
        public async Task PreviewHoldsMinAndMaxOfEachBucket(string kind)
        {
            IRawDataExplorationCache<int> cache = Cache(kind);
            // The ?? takes the returned preview when it is not null and otherwise waits for the
            // data given to the callback; TrySetResult tolerates a second call, and the 10 second
            // WaitAsync stops a missing callback from hanging the test.
            var shown = new TaskCompletionSource<List<ResampleMinMaxPoint<int>[]>>();
            // the concurrent cache may hand the preview only to the explorer's display callback, after it returns
            List<ResampleMinMaxPoint<int>[]> preview = await cache.GetSubsampledChannelDataAsync(2, 5, CancellationToken.None, (channel, data) => shown.TrySetResult(data), TaskScheduler.Default)
                ?? await shown.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // 5 buckets over 5000 µs, each from its first sample over 1000 µs (both ends included)
            ResampleMinMaxPoint<int>[] points = preview.SelectMany(p => p).ToArray();
            Assert.Equal(new long[] { 0, 1100, 2200, 3300, 4400 }, points.Select(p => p.Tick));
            // Min is channel 2's value at the bucket's first tick and max its value 1000 µs later,
            // capped at the last sample 4900; for example, bucket 1100 gives min 2011 and max
            // 2021, and bucket 4400 gives max 2049 instead of 2054.
            Assert.Equal(points.Select(p => 2000 + (int)(p.Tick / 100)), points.Select(p => p.Min));
            Assert.Equal(points.Select(p => 2000 + (int)(Math.Min(p.Tick + 1000, 4900) / 100)), points.Select(p => p.Max));
        }

        [Fact]
        public async Task SegmentCacheGivesCutoutsTimestampsAndHistogram()
        {
            ISegmentExplorationCache<int> cache = new SegmentExplorationCache<int>(reader, recording.File, RawRecording.Cutouts);
            // the spike explorer takes the cutout cache as its time stamp cache when the file has no time stamp stream
            ITimestampExplorationCache timestamps = cache;

            Dictionary<int, List<DataSegment<int>>> all = cache.GetSegments(new[] { 1 }, 0, RawRecording.Duration);
            Assert.Equal(RawRecording.CutoutTimes, all[1].Select(s => s.TimeStamp));
            Assert.Equal(RawRecording.Cutout(2, 1), all[1][1].Segments[2]);

            // The window 1000..3000 keeps only the cutout at 1800, because 700 and 3300 lie
            // outside it.
            Assert.Equal(new long[] { 1800 }, cache.GetSegments(new[] { 1 }, 1000, 3000)[1].Select(s => s.TimeStamp));
            // Used as a time stamp cache, the same cutout gives its time together with tag 1.
            Assert.Equal(new[] { (1800L, 1) }, timestamps.GetTimestamps(new[] { 1 }, 1000, 3000)[1].Select(t => (t.Timestamp, t.Tag)));
            Assert.Equal(1, cache.MapChannelIdToEntityId(1));
            Assert.Null(cache.MapChannelIdToEntityId(2));

            IReadOnlyDictionary<int, TimeStamp[]> histogram = await timestamps.GetTsHistogramsAsync(5, CancellationToken.None);
            // Five bins of 1000 µs over 5000 µs: cutouts at 700, 1800 and 3300 fall into bins 0, 1
            // and 3, so the Timestamp field holds the counts 1, 1, 0, 1, 0.
            Assert.Equal(new long[] { 1, 1, 0, 1, 0 }, histogram[1].Select(t => t.Timestamp));
        }

        [Fact]
        public void TimestampCacheGivesTheSpikesOfTheWindow()
        {
            var cache = new TimestampExplorationCache(reader, recording.File, RawRecording.Spikes);

            Dictionary<int, TimeStamp[]> spikes = cache.GetTimestamps(new[] { 1, 2 }, 0, 2000);

            // In the window 0..2000, channel 1 has spikes at 700 and 1800, and channel 2 has one
            // at 1600.
            Assert.Equal(new long[] { 700, 1800 }, spikes[1].Select(t => t.Timestamp));
            Assert.Equal(new long[] { 1600 }, spikes[2].Select(t => t.Timestamp));
        }

        [Fact]
        public void SweepsAreSteppedForwardAndBackFromAPosition()
        {
            // SweepExplorer.GetDataSegments: position the reader at the sweep time, read the next sweeps either way
            var cache = new SegmentExplorationCache<int>(reader, recording.File, RawRecording.Cutouts);
            int entity = cache.MapChannelIdToEntityId(1).Value;

            // Going forward from 1000 finds the cutouts after it (1800, 3300), and going backward
            // from 3000 finds the one before it (1800); the same direction flag is passed to
            // SetReaderPosition and to ReadSegments.
            Assert.True(reader.SetReaderPosition(0, RawRecording.Cutouts, entity, 1000, true));
            Assert.Equal(new long[] { 1800, 3300 }, reader.ReadSegments<int>(RawRecording.Cutouts, entity, sizeof(int), 2, true).Select(s => s.TimeStamp));

            Assert.True(reader.SetReaderPosition(0, RawRecording.Cutouts, entity, 3000, false));
            Assert.Equal(new long[] { 1800 }, reader.ReadSegments<int>(RawRecording.Cutouts, entity, sizeof(int), 1, false).Select(s => s.TimeStamp));
        }
    }
}
