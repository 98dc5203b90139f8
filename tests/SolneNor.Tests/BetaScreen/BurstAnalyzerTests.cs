using System.Collections.Generic;
using System.Linq;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 2: the burst analyzer groups a spike train into bursts (default rules: at least 5 spikes and 5 s,
    /// starting with spikes at most 1 s apart, ending after a gap of more than 2 s); the results (Results.Bursts, the
    /// export's Bursts sheet) keep every burst reported, also those Finish reports last.
    /// </summary>
    public class BurstAnalyzerTests
    {
        private static List<Spike> Spikes(IEnumerable<long> timeStamps)
        {
            return timeStamps.Select(t => new Spike { ChannelID = 4, TimeStamp = t, Amplitude = 100 }).ToList();
        }

        private static List<Burst> Analyze(IEnumerable<long> timeStamps, long analysisTo, PropertyBurstAnalyzer settings)
        {
            var reported = new List<Burst>();
            var results = new ResultsChannel(4);
            var analyzer = new BurstAnalyzer(4, settings, results);
            analyzer.EvtAnalysis += e => reported.AddRange(e.Bursts);
            analyzer.StartAnalysis();
            analyzer.StartExperiment();
            analyzer.AddSpikes(Spikes(timeStamps), analysisTo);
            analyzer.Finish();
            // Both lists are compared in order, so the results channel must hold exactly the
            // reported bursts, no more and no fewer.
            Assert.Equal(reported.Select(b => b.From), results.Bursts.Select(b => b.From)); // the results keep them all, those Finish reports too
            return reported;
        }

        [Fact]
        public void AddSpikesReportsTheBurstsOfASpikeTrain()
        {
            // The times are in microseconds. Ten spikes 0.8 s apart from 10 s end at 10 + 9 * 0.8
            // = 17.2 s, and twelve spikes 0.6 s apart from 40 s end at 40 + 11 * 0.6 = 46.6 s. The
            // lone spike at 25 s is more than 2 s from both bursts and makes none.
            var train = Signals.Burst(10000000, 10, 800000)
                .Concat(new long[] { 25000000 })
                .Concat(Signals.Burst(40000000, 12, 600000));

            List<Burst> bursts = Analyze(train, 60000000, new PropertyBurstAnalyzer());

            Assert.Equal(2, bursts.Count);
            Assert.Equal((10000000L, 17200000L, 10), (bursts[0].From, bursts[0].To, bursts[0].NumberOfSpikes));
            Assert.Equal((40000000L, 46600000L, 12), (bursts[1].From, bursts[1].To, bursts[1].NumberOfSpikes));
            Assert.All(bursts, b => Assert.Equal(4, b.ChannelID));
        }

        [Fact]
        public void SpikesKeptForAFollowingBurstAreNotAnalyzedAgainWithTheNextSpikes()
        {
            // a burst, then three spikes within its merge interval, too few for a burst; one more spike comes with the next call
            var reported = new List<Burst>();
            var analyzer = new BurstAnalyzer(4, new PropertyBurstAnalyzer(), new ResultsChannel(4));
            analyzer.EvtAnalysis += e => reported.AddRange(e.Bursts);
            analyzer.StartAnalysis();
            // The spikes at 19.5, 20 and 20.5 s are held back after the first call. A second
            // report of the 10 s burst would make Assert.Single fail.
            analyzer.AddSpikes(Spikes(Signals.Burst(10000000, 10, 800000).Concat(new long[] { 19500000, 20000000, 20500000 })), 21000000);
            analyzer.AddSpikes(Spikes(new long[] { 30000000 }), 31000000);
            analyzer.Finish();

            Burst burst = Assert.Single(reported);
            Assert.Equal((10000000L, 17200000L, 10), (burst.From, burst.To, burst.NumberOfSpikes));
        }

        [Fact]
        public void AGroupShorterThanTheMinimumBurstDurationIsNoBurst()
        {
            // Eight spikes 0.5 s apart span 7 * 0.5 = 3.5 s, under the 5 s default minimum.
            List<Burst> bursts = Analyze(Signals.Burst(10000000, 8, 500000), 30000000, new PropertyBurstAnalyzer());

            Assert.Empty(bursts);
        }
    }
}
