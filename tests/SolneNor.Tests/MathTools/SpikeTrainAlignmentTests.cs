/*
 * Tests aligning a second spike train to a reference train: finding the shift between them,
 * pairing spikes within the jitter window, and the three ways to handle several candidates in one
 * window.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Analysis;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class SpikeTrainAlignmentTests
    {
        [Fact]
        public void FindsTheShiftAndMatchesSpikesWithinTheJitter()
        {
            // train 2 is train 1 delayed by 30 with jitter up to 3; 700 has no partner.
            // Binned by 10 from 100, four spikes coincide at lag -3 and at most two at any other lag.
            var ts1 = new List<long> { 100, 250, 430, 600, 700, 820, 1000 };
            var ts2 = new List<long> { 130, 282, 457, 631, 850, 1028 };

            var alignment = new SpikeTrainAlignment(10, 100, 5).Compute(ts1, ts2);

            Assert.Equal(7, alignment.NumberSpikesInReferenceTrain);
            Assert.Equal(6, alignment.NumberCoincidentSpikes);
            // 6 of the 7 reference spikes are matched.
            Assert.Equal(6.0 / 7, alignment.GetFractionMatchedSpikes(), 12);
            // Pairs follow the reference order; 700 has no partner and is left out.
            Assert.Equal(new long[] { 100, 250, 430, 600, 820, 1000 }, alignment.CoincidentSpikes.Select(p => p.Item1.Timestamp));
            // Item2.Index is the spike's position in the second train.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, alignment.CoincidentSpikes.Select(p => p.Item2.Index));
            // Entry 4 of the aligned train is the unmatched spike 700.
            Assert.False(alignment.AlignedSpikeTrain[4].HasMatch);
        }

        [Fact]
        public void SeveralSpikesInTheJitterWindowFollowTheJitterHandling()
        {
            // 1000 and 1004 of train 2 both lie within 5 of 1002; 2000 has no partner
            var ts1 = new List<long> { 1002, 2000 };

            var dontMatch = new SpikeTrainAlignment(1, 0, 5) { JitterHandling = SpikeTrainAlignment.enJitterHandling.DontMatch }
                .Compute(ts1, new List<long> { 1000, 1004 });
            Assert.Equal(0, dontMatch.NumberCoincidentSpikes);
            // The ambiguous window is counted as an overlap instead of a match.
            Assert.Equal(1, dontMatch.NumberOverlapMatches);
            Assert.Equal(0, dontMatch.GetFractionMatchedSpikes());

            var closest = new SpikeTrainAlignment(1, 0, 5) { JitterHandling = SpikeTrainAlignment.enJitterHandling.ClosestMatch }
                .Compute(ts1, new List<long> { 1000, 1003 });
            // 1003 is 1 away from 1002 and 1000 is 2 away, so the closer 1003 is taken.
            Assert.Equal(1003, closest.CoincidentSpikes.Single().Item2.Timestamp);

            var first = new SpikeTrainAlignment(1, 0, 5) { JitterHandling = SpikeTrainAlignment.enJitterHandling.FirstMatch }
                .Compute(ts1, new List<long> { 1000, 1003 });
            // FirstMatch takes the earlier candidate even though it is farther away.
            Assert.Equal(1000, first.CoincidentSpikes.Single().Item2.Timestamp);
            // One of the two reference spikes is matched.
            Assert.Equal(0.5, first.GetFractionMatchedSpikes(), 12);
        }
    }
}
