using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools.BurstDetectorAlgorithm;
using Xunit;

namespace SolneNor.Tests.NeuroTools
{
    public class BurstDetectorTests
    {
        /// <summary>
        /// Timestamps count 1000 per millisecond, so 1.00 s is 1000000 and 50 ms is 50000.
        /// </summary>
        private const long Ms = 1000;

        // the defaults of BurstDetectorSettings(true): 50 ms, 50 ms, 100 ms, 50 ms, 4 spikes
        private static BurstDetector CreateDetector(List<string> events)
        {
            // Channel 7 shows up as "ch7" in every described event.
            var detector = new BurstDetector(7)
            {
                MaxIntervalStart = 50 * Ms,
                MaxIntervalEnd = 50 * Ms,
                MinIntervalBetween = 100 * Ms,
                MinDuration = 50 * Ms,
                MinSpikeCount = 4
            };
            detector.EvtBurstStart += (s, e) => events.Add(Describe("start", e));
            detector.EvtBurstUpdate += (s, e) => events.Add(Describe("update", e));
            detector.EvtBurstEnd += (s, e) => events.Add(Describe("end", e));
            return detector;
        }

        private static string Describe(string kind, BurstEventArgs e)
        {
            return $"{kind} ch{e.ChannelID} {e.Burst.Timestamp} {e.Burst.Duration} {e.Burst.SpikeCount}";
        }

        private static IEnumerable<long> Train(long first, long step, int count)
        {
            return Enumerable.Range(0, count).Select(i => first + i * step);
        }

        // as BurstAnalyzerBase feeds it: per packet SetCurrentTimestamp(from), then the packet's spikes; at stop
        // SetCurrentTimestamp(to) and Flush
        private static void Feed(BurstDetector detector, IEnumerable<long> spikes, long packet, long end)
        {
            var all = spikes.OrderBy(t => t).ToList();
            // Packets are the half-open ranges [from, from + packet): with 250 ms packets up to 5
            // s that makes 20 packets.
            for (long from = 0; from < end; from += packet)
            {
                // The time is moved forward before the packet's spikes are added, as the analyzer
                // does it.
                detector.SetCurrentTimestamp(from);
                var inPacket = all.Where(t => t >= from && t < from + packet).Select(t => new TimeStamp(t, 0)).ToArray();
                // An empty packet still advances the time, which is what lets bursts end between
                // spikes.
                if (inPacket.Length > 0)
                {
                    detector.AddTimestamps(inPacket);
                }
            }

            // The clock is moved to the end before Flush, so a burst whose quiet interval has run
            // out is ended by time rather than only by the flush.
            detector.SetCurrentTimestamp(end);
            detector.Flush();
        }

        [Fact]
        public void TwoBurstsAmongSingleSpikesAreFoundAndATooShortBurstIsDropped()
        {
            // The single spikes are at least 400 ms from any other spike, well over
            // MaxIntervalStart, so none of them joins a burst.
            var spikes = new List<long> { 100 * Ms, 600 * Ms, 1500 * Ms, 2000 * Ms, 3600 * Ms, 4500 * Ms };
            spikes.AddRange(Train(1000 * Ms, 10 * Ms, 10));   // 1.00 .. 1.09 s: 10 spikes in 90 ms
            spikes.AddRange(Train(2500 * Ms, 10 * Ms, 5));    // 2.50 .. 2.54 s: 5 spikes in 40 ms, shorter than 50 ms
            spikes.AddRange(Train(3000 * Ms, 20 * Ms, 6));    // 3.00 .. 3.10 s: 6 spikes in 100 ms
            var events = new List<string>();

            Feed(CreateDetector(events), spikes, 250 * Ms, 5000 * Ms);

            var ends = events.Where(e => e.StartsWith("end")).ToList();
            // The 2.50 s train lasts 40 ms, under MinDuration (50 ms), so it is dropped with no
            // start or end event.
            Assert.Equal(new[] { "end ch7 1000000 90000 10", "end ch7 3000000 100000 6" }, ends);
            // each burst is reported once it is kept (4 spikes and 50 ms: at 1.05 s with 6 spikes, at 3.06 s with 4)
            Assert.Equal(new[] { "start ch7 1000000 50000 6", "start ch7 3000000 60000 4" }, events.Where(e => e.StartsWith("start")));
        }

        [Fact]
        public void BurstsCloserThanTheMinimalIntervalAreMergedOthersStayApart()
        {
            // two bursts of 3 spikes (20 ms each, too small alone): the second starts 70 ms after the first ends
            var merged = Train(1000 * Ms, 10 * Ms, 3).Concat(Train(1090 * Ms, 10 * Ms, 3));
            // the same 110 ms apart: two bursts, both too small
            var apart = Train(3000 * Ms, 10 * Ms, 3).Concat(Train(3130 * Ms, 10 * Ms, 3));
            var events = new List<string>();

            // 100 ms packets.
            Feed(CreateDetector(events), merged.Concat(apart), 100 * Ms, 4000 * Ms);

            // 1.000 .. 1.110 s, 6 spikes
            Assert.Equal(new[] { "end ch7 1000000 110000 6" }, events.Where(e => e.StartsWith("end")));
        }

        [Fact]
        public void ABurstEndsWhenTimePassesTheMinimalIntervalWithoutANewBurst()
        {
            var events = new List<string>();
            var detector = CreateDetector(events);
            // 6 spikes 10 ms apart, from 1.00 s to 1.05 s, fed with no SetCurrentTimestamp.
            detector.AddTimestamps(Train(1000 * Ms, 10 * Ms, 6).Select(t => new TimeStamp(t, 0)).ToArray());   // ends at 1.05 s

            // 1149 ms is 99 ms after the last spike, still under MinIntervalBetween (100 ms), so
            // the burst stays open.
            detector.SetCurrentTimestamp(1149 * Ms);
            Assert.DoesNotContain(events, e => e.StartsWith("end"));

            // a burst starting from here on would be 100 ms or more after the end: nothing can be merged any more
            detector.SetCurrentTimestamp(1150 * Ms);
            // At 1150 ms exactly 100 ms have passed, so the burst ends: 1.00 s start, 50 ms, 6
            // spikes.
            Assert.Equal("end ch7 1000000 50000 6", events.Last());
        }
    }
}
