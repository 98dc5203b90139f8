using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.Statistics;

namespace Branelor.MathTools.Analysis {
    /// <summary>
    /// Class for aligning two given spike trains.
    /// </summary>
    public class SpikeTrainAlignment {
        /// <summary>
        /// Defines the behavior for spike coincidence detection by considering the case of multiple
        /// spikes falling into the jitter window.
        /// </summary>
        public enum enJitterHandling { DontMatch, FirstMatch, ClosestMatch }

        // Maximum value by which the train is shifted to compensate for potential offsets
        private readonly long maxShift;
        // Maximum value for spike jitter - spikes with a larger jitter won't be matched
        private readonly long jitter;
        // Resolution
        private readonly long tick;

        /// <summary>
        /// Determines how jitters are handled if multiple spikes fall into the coincidence time window.
        /// </summary>
        /// <value>The jitter handling.</value>
        public enJitterHandling JitterHandling { get; set; }

        /// <summary>
        /// Returns the shift that was computed internaly in one of the alignments. It returns 0 if there is no matched alignment avaialable.
        /// </summary>
        /// <value>The shift.</value>
        public double Shift { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeTrainAlignment" /> class.
        /// </summary>
        /// <param name="tick">Resolution.</param>
        /// <param name="maxShift">Maximum shift for alignment.</param>
        /// <param name="jitter">Maximum jitter of spikes to be considered coincident.</param>
        public SpikeTrainAlignment(long tick, long maxShift, long jitter) {
            this.maxShift = maxShift;
            this.jitter = jitter;
            this.tick = tick;
            // Ambiguous windows count as unmatched unless the caller changes this.
            JitterHandling = enJitterHandling.DontMatch;
        }

        /// <summary>
        /// Computes the alignment of the two given spike trains.
        /// </summary>
        /// <param name="timeStamps1">Timestamps of the first spike train.</param>
        /// <param name="timeStamps2">Timestamps of the second spike train.</param>
        public Alignment Compute(List<long> timeStamps1, List<long> timeStamps2) {
            // If either train is empty, the result has zero reference spikes and
            // GetFractionMatchedSpikes returns 0.
            if (timeStamps1.Count == 0 || timeStamps2.Count == 0)
                return new Alignment(JitterHandling, 0);

            // Sort the timestamps to make sure they are correct
            timeStamps1.Sort();
            // The caller's lists are sorted in place. The sweep in ComputeAlignmentOnShifted
            // relies on ascending order, and Spike indices refer to positions in the sorted lists.
            timeStamps2.Sort();

            // Convert to double vectors
            var d1 = Vector<double>.Build.DenseOfEnumerable(timeStamps1.Select(x => (double)x));
            var d2 = Vector<double>.Build.DenseOfEnumerable(timeStamps2.Select(x => (double)x));

            // The shift is a whole multiple of tick and lies within plus or minus
            // ceil(maxShift/tick)*tick.
            Shift = this.GetShift(d1, d2);

            // Add shift to d2
            d2.Add(Shift, d2);

            // d2 was shifted in place above. Timestamps become long again inside Spike, so a
            // non-integral shift would be truncated.
            return ComputeAlignmentOnShifted(d1, d2);
        }
        /// <summary>
        /// Using crosscorrelation compute the offset of the cross-correlation peak to use this
        /// as the shift in the following spike-wise alignment.
        /// </summary>
        /// <param name="d1">D1.</param>
        /// <param name="d2">D2.</param>
        private double GetShift(Vector<double> d1, Vector<double> d2) {
            var minTimestamp = Math.Min(d1.Min(), d2.Min());
            var maxTimestamp = Math.Max(d1.Max(), d2.Max());
            // Both trains are binned over the same range so that bin k refers to the same time in
            // each.
            var train1 = KernelDensityEstimation.Bin(d1, minTimestamp, tick, maxTimestamp);
            var train2 = KernelDensityEstimation.Bin(d2, minTimestamp, tick, maxTimestamp);
            // Rounds up so the search covers maxShift. For example, maxShift 25 and tick 10 give 3
            // lags, so shifts up to 30 are tried.
            int maxLag = (int)Math.Ceiling((double)maxShift / tick);
            var crosscorrelation = CrossCorrelation.Compute(train1, train2, maxLag);
            // Subtracting maxLag turns the peak index into a signed lag, where index maxLag means
            // no shift. The absolute maximum lets a strongly negative correlation win.
            return (crosscorrelation.Correlation.AbsoluteMaximumIndex() - maxLag) * tick;
        }

        /// <summary>
        /// Computes the alignment for the given (already shifted) spike trains.
        /// </summary>
        /// <param name="d1">The first spike train.</param>
        /// <param name="d2">The second spike train.</param>
        private Alignment ComputeAlignmentOnShifted(Vector<double> d1, Vector<double> d2) {
            // Result of the spike train alignment
            var alignment = new Alignment(JitterHandling, d1.Count);

            // Create alignment
            int jStart = 0;
            // Two-pointer sweep: jStart only moves forward, so every d2 spike earlier than the
            // current spike minus jitter is skipped for good. The window is inclusive, so |d2 - t|
            // <= jitter counts as a hit.
            for (int i = 0; i < d1.Count; i++) {
                // Create spike of the reference train
                var currentSpike = new Spike(i, (long)d1[i]);

                // Remove spikes from the second train until the first withing the jitter window is found
                for (; jStart < d2.Count && d2[jStart] + jitter < currentSpike.Timestamp; jStart++) ;

                // No match if no spikes are available anymore
                // or the next spike is still not in the jitter window
                if (jStart == d2.Count || d2[jStart] > currentSpike.Timestamp + jitter) {
                    // No match found
                    alignment.AddNonMatchedSpike(currentSpike);
                    // Skips the jStart++ below, so the d2 spike beyond the window stays available
                    // to the next reference spike.
                    continue;
                }

                // There is at least one spike in the jitter window
                var spikesInJitterWindow = new List<Spike>() { new Spike(jStart, (long)d2[jStart]) };
                // go ahead to see if there are more
                for (int j = jStart + 1; j < d2.Count; j++) {
                    // d2 is sorted, so the first spike past the window ends the scan.
                    if (d2[j] > currentSpike.Timestamp + jitter)
                        break;
                    spikesInJitterWindow.Add(new Spike(j, (long)d2[j]));
                }

                if (spikesInJitterWindow.Count == 1) {
                    alignment.AddSpikeWithUniqueMatch(currentSpike, spikesInJitterWindow[0]);
                } // More than one spike in window - handle this case
                else if (spikesInJitterWindow.Count > 1) {
                    // The returned index is advanced by the jStart++ below, which decides which
                    // window spikes later reference spikes can still use.
                    jStart = HandleMultipleSpikesInJitterWindow(alignment, currentSpike, spikesInJitterWindow);
                } // No match found
                else {
                    alignment.AddNonMatchedSpike(currentSpike);
                }
                // Moves past the consumed d2 spike, so a matched spike is not offered to the next
                // reference spike.
                jStart++;
            }

            // Return alignment
            return alignment;
        }

        /// <summary>
        /// Handles the case where the jitter window contains more than one spike of the target train.
        /// </summary>
        /// <param name="alignment">The alignment.</param>
        /// <param name="referenceSpike">The reference spike.</param>
        /// <param name="spikesInJitterWindow">All spikes in the window.</param>
        /// <returns>The index up until which the second spike train was iterated through.</returns>
        private int HandleMultipleSpikesInJitterWindow(Alignment alignment, Spike referenceSpike, List<Spike> spikesInJitterWindow) {
            switch (JitterHandling) {
                case enJitterHandling.DontMatch:
                    alignment.AddNonMatchedSpike(referenceSpike, AlignedSpike.enMatchingSpikes.Multiple);
                    // The minus one cancels the caller's jStart++. No window spike is consumed,
                    // and all of them stay candidates for the next reference spike.
                    return spikesInJitterWindow[0].Index - 1;
                case enJitterHandling.FirstMatch:
                    alignment.AddSpikeWithNonUniqueMatch(referenceSpike, spikesInJitterWindow[0]);
                    // Only the first window spike is consumed. The rest remain candidates.
                    return spikesInJitterWindow[0].Index;
                case enJitterHandling.ClosestMatch:
                    // Compute the spikes with the minimum distance to the reference spike
                    var lowestDistance = spikesInJitterWindow.Min(x => Math.Abs(x.Timestamp - referenceSpike.Timestamp));
                    // On a tie, Find returns the earlier spike. Window spikes before the chosen
                    // one are skipped for later reference spikes.
                    var match = spikesInJitterWindow.Find(x => Math.Abs(x.Timestamp - referenceSpike.Timestamp) == lowestDistance);
                    alignment.AddSpikeWithNonUniqueMatch(referenceSpike, match);
                    return match.Index;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Spike structure
        /// </summary>
        public class Spike {
            /// <summary>Gets the index of the spike.</summary>
            /// <value>The index.</value>
            public int Index { get; }

            /// <summary>Gets the timestamp of the spike.</summary>
            /// <value>The timestamp.</value>
            public long Timestamp { get; }

            /// <summary>Initializes a new instance of the <see cref="Spike" /> class.</summary>
            /// <param name="index">The index.</param>
            /// <param name="timeStamp">The timestamp.</param>
            public Spike(int index, long timeStamp) {
                Index = index;
                Timestamp = timeStamp;
            }
        }

        /// <summary>
        /// An aligned spike describes the relationship between a reference spike and its matched counterpart
        /// of the second train (if there is one).
        /// </summary>
        public class AlignedSpike {
            /// <summary>
            /// Indicates if multiple spikes were matched.
            /// </summary>
            /// <value>The matching spikes.</value>
            public enMatchingSpikes MatchingSpikes { get; set; }

            /// <summary>Gets or sets the reference spike.</summary>
            /// <value>The reference spike.</value>
            public Spike ReferenceSpike { get; set; }

            /// <summary>Gets or sets the matched spike.</summary>
            /// <value>The matched spike.</value>
            public Spike MatchedSpike { get; set; }

            /// <summary>Gets a value indicating whether this instance has match.</summary>
            /// <value><c>true</c> if this instance has match; otherwise, <c>false</c>.</value>
            public bool HasMatch { get { return MatchedSpike != null; } }

            /// <summary>
            /// Creates unmatched alignment from the given spike.
            /// </summary>
            /// <param name="referenceSpike">The reference spike.</param>
            /// <param name="type">Spike matching type, if any.</param>
            /// <returns>AlignedSpike.</returns>
            public static AlignedSpike CreateUnmatched(Spike referenceSpike, enMatchingSpikes type = enMatchingSpikes.None) {
                return new AlignedSpike() {
                    ReferenceSpike = referenceSpike,
                    MatchingSpikes = type
                };
            }

            /// <summary>Creates matched alignment.</summary>
            /// <param name="referenceSpike">The reference spike.</param>
            /// <param name="matched">The matched spike.</param>
            /// <param name="type">Spike matching type, if any.</param>
            /// <returns>CreateMatched.</returns>
            public static AlignedSpike CreateMatched(Spike referenceSpike, Spike matched, enMatchingSpikes type) {
                return new AlignedSpike() {
                    ReferenceSpike = referenceSpike,
                    MatchingSpikes = type,
                    MatchedSpike = matched
                };
            }

            /// Describes if a spike was matched to multiple spikes.
            public enum enMatchingSpikes { None, Unique, Multiple }
        }

        /// <summary>
        /// Result of the spike train alignment.
        /// </summary>
        public class Alignment {
            /// <summary>Gets the number coincident spikes.</summary>
            /// <value>The number coincident spikes.</value>
            public int NumberCoincidentSpikes { get { return CoincidentSpikes.Count; } }

            /// <summary>Gets the number overlap matches.</summary>
            /// <value>The number overlap matches.</value>
            public int NumberOverlapMatches { get; private set; }

            /// <summary>Gets the jitter handling mode.</summary>
            /// <value>The jitter handling.</value>
            public enJitterHandling JitterHandling { get; }

            /// <summary>Gets the number spikes in reference train.</summary>
            /// <value>The number spikes in reference train.</value>
            public int NumberSpikesInReferenceTrain { get; }

            /// <summary>Gets the coincident spikes.</summary>
            /// <value>The coincident spikes.</value>
            public List<Tuple<Spike, Spike>> CoincidentSpikes { get; }

            /// <summary>Gets the aligned spike train.</summary>
            /// <value>The aligned spike train.</value>
            public List<AlignedSpike> AlignedSpikeTrain { get; }

            /// <summary>Initializes a new instance of the <see cref="Alignment" /> class.</summary>
            /// <param name="jitterHandling">The jitter handling.</param>
            /// <param name="numSpikesInReferenceTrain">The number of spikes in reference train.</param>
            public Alignment(enJitterHandling jitterHandling, int numSpikesInReferenceTrain) {
                CoincidentSpikes = new List<Tuple<Spike, Spike>>();
                AlignedSpikeTrain = new List<AlignedSpike>();
                JitterHandling = jitterHandling;
                NumberOverlapMatches = 0;
                NumberSpikesInReferenceTrain = numSpikesInReferenceTrain;
            }

            /// <summary>Adds a non matched spike.</summary>
            /// <param name="spike">The spike.</param>
            /// <param name="type">The type of being non-matched.</param>
            public void AddNonMatchedSpike(Spike spike, AlignedSpike.enMatchingSpikes type = AlignedSpike.enMatchingSpikes.None) {
                AlignedSpikeTrain.Add(AlignedSpike.CreateUnmatched(spike, type));
                // Only windows with several candidates count as overlaps. Plain misses do not.
                if (type == AlignedSpike.enMatchingSpikes.Multiple)
                    NumberOverlapMatches++;
            }

            /// <summary>Adds the spike with unique match (only matches to another spike once).</summary>
            /// <param name="spike">The spike.</param>
            /// <param name="matchedSpike">The matched spike.</param>
            public void AddSpikeWithUniqueMatch(Spike spike, Spike matchedSpike) {
                AlignedSpikeTrain.Add(AlignedSpike.CreateMatched(spike, matchedSpike, AlignedSpike.enMatchingSpikes.Unique));
                CoincidentSpikes.Add(new Tuple<Spike, Spike>(spike, matchedSpike));
            }

            /// <summary>Adds the spike with non-unique match (matches several times to another train).</summary>
            /// <param name="spike">The spike.</param>
            /// <param name="matchedSpike">The matched spike.</param>
            public void AddSpikeWithNonUniqueMatch(Spike spike, Spike matchedSpike) {
                AlignedSpikeTrain.Add(AlignedSpike.CreateMatched(spike, matchedSpike, AlignedSpike.enMatchingSpikes.Multiple));
                CoincidentSpikes.Add(new Tuple<Spike, Spike>(spike, matchedSpike));
                // Ambiguous matches are counted both as coincident spikes and as overlaps.
                NumberOverlapMatches++;
            }

            /// <summary>Gets the fraction of matched spikes.</summary>
            /// <param name="ignoreOverlapsInDontMatchJitterHandling">if set to <c>true</c> [ignore overlaps in dont match jitter handling].</param>
            /// <returns>System.Double.</returns>
            public double GetFractionMatchedSpikes(bool ignoreOverlapsInDontMatchJitterHandling = true) {
                double numSpikesRef = NumberSpikesInReferenceTrain;
                // In DontMatch mode, ambiguous reference spikes leave the denominator. For
                // example, 10 reference spikes, 2 overlaps and 6 coincident give 6/8 = 0.75.
                if (JitterHandling == enJitterHandling.DontMatch & ignoreOverlapsInDontMatchJitterHandling)
                    numSpikesRef -= NumberOverlapMatches;
                // Returns 0 instead of NaN when the train is empty or every spike was an overlap.
                if (numSpikesRef == 0)
                    return 0;
                return CoincidentSpikes.Count / numSpikesRef;
            }
        }
    }
}
