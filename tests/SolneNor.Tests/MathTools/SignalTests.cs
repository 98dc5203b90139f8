using System;
using System.Linq;
using Branelor.MathTools.PeakDetection;
using Branelor.MathTools.SignalProcessing;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class SignalTests
    {
        // local maxima at 1 (1), 3 (3), plateau 5-6 (2), 8 (4), 10 (5); prominences by hand: 1, 3, 2, 3, 5
        // (peak 8 stands on the valley 1 at index 9 before the higher peak 10)
        private static readonly double[] Hills = { 0, 1, 0, 3, 0, 2, 2, 0, 4, 1, 5, 0 };

        private static Vector<double> V(params double[] values)
        {
            return Vector<double>.Build.DenseOfArray(values);
        }

        [Fact]
        public void FindPeaksMatlabReturnsMaximaFilteredByProminenceAndDistance()
        {
            // The argument 10 is the spacing of samples: index i has timestamp 10 * i. The plateau
            // 5-6 is reported at its first sample, 50.
            var all = new FindPeaksMatlab(10).FindPeaks(V(Hills)).ToList();
            Assert.Equal(new long[] { 10, 30, 50, 80, 100 }, all.Select(p => p.TimeStamp));
            Assert.Equal(new double[] { 1, 3, 2, 4, 5 }, all.Select(p => p.Amplitude));

            // The cast gives access to Base and the width borders.
            var prominent = new FindPeaksMatlab(10) { MinPeakProminence = 2.5 }.FindPeaks(V(Hills)).Cast<FindPeaksMatlab.FoundPeak>().ToList();
            Assert.Equal(new long[] { 30, 80, 100 }, prominent.Select(p => p.TimeStamp));
            // Base is the higher of the two side minima. For peak 4 the left side falls to 0, but
            // the right side, bounded by the higher peak 10, falls only to 1.
            Assert.Equal(new double[] { 0, 1, 0 }, prominent.Select(p => p.Base));
            // width borders where the flanks cross half the prominence, linearly between samples:
            // peak 3 (base 0): 1.5 at 25 and 35; peak 4 (base 1): 2.5 at 76.25 and 85; peak 5: 2.5 at 93.75 and 105
            Assert.Equal(new[] { 25, 76.25, 93.75 }, prominent.Select(p => p.LeftWidthBorderX));
            Assert.Equal(new double[] { 35, 85, 105 }, prominent.Select(p => p.RightWidthBorderX));

            // the smaller of two peaks closer than MinPeakDistance goes
            var apart = new FindPeaksMatlab(10) { MinPeakDistance = 20 }.FindPeaks(V(Hills)).ToList();
            // Peaks exactly 20 apart count as too close: 10 and 50 go beside 30, 80 goes beside
            // 100.
            Assert.Equal(new long[] { 30, 100 }, apart.Select(p => p.TimeStamp));
        }

        [Fact]
        public void FindPeaksPythonFindsRisingEdgesWithThresholdAndDistance()
        {
            var all = new FindPeaksPython().FindPeaks(V(Hills)).ToList();
            Assert.Equal(new long[] { 10, 30, 50, 80, 100 }, all.Select(p => p.TimeStamp));

            // threshold: a peak must stand 1.5 above both neighbours (the plateau and peak 1 do not)
            var steep = new FindPeaksPython { Threshold = 1.5 }.FindPeaks(V(Hills)).ToList();
            Assert.Equal(new long[] { 30, 80, 100 }, steep.Select(p => p.TimeStamp));

            var apart = new FindPeaksPython { MinPeakDistance = 20 }.FindPeaks(V(Hills)).ToList();
            Assert.Equal(new long[] { 30, 100 }, apart.Select(p => p.TimeStamp));

            var valleys = new FindPeaksPython { DetectValleys = true }.FindPeaks(V(Hills)).ToList();
            // Minima at indices 2, 4, 7 and 9. The zeros at both ends are not reported.
            Assert.Equal(new long[] { 20, 40, 70, 90 }, valleys.Select(p => p.TimeStamp));
        }

        [Fact]
        public void PeakDetectorFindsNegativePeaksBelowThreeMadWithDeadTime()
        {
            // noise 0, 1, 0, -1, ...: median 0, MAD 1, so the threshold is -3; dead time 300 samples
            var data = Enumerable.Range(0, 1000).Select(i => new double[] { 0, 1, 0, -1 }[i % 4]).ToArray();
            data[100] = -10;
            data[101] = -12;
            data[102] = -8;
            data[200] = -9;
            data[600] = -7;
            data[800] = -2.5;

            // Samples 100-102 give one peak at their minimum, -12, stamped 10 per sample (1010).
            // Sample 200 falls within 300 samples of it and is dropped; 600 is kept; -2.5 at 800
            // stays above -3.
            var peaks = new PeakDetector().FindPeaks(V(data)).ToList();

            Assert.Equal(new long[] { 1010, 6000 }, peaks.Select(p => p.TimeStamp));
            Assert.Equal(new double[] { -12, -7 }, peaks.Select(p => p.Amplitude));
        }

        [Fact]
        public void SavitzkyGolaySmoothsWithTheTableCoefficientsAndKeepsQuadratics()
        {
            // Order 2, window 5.
            var filter = new SavitzkyGolayFilter(2, 5);

            // impulse response inside: the tabulated (-3, 12, 17, 12, -3) / 35; the edge fits see only zeros
            var impulse = new double[11];
            impulse[5] = 1;
            var smoothed = filter.Filter(V(impulse));
            // The impulse enters the fits at indices 3 to 7 only, so the zero edges stay 0.
            var expected = new double[] { 0, 0, 0, -3, 12, 17, 12, -3, 0, 0, 0 }.Select(c => c / 35).ToArray();
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal(expected[i], smoothed[i], 12);
            }

            // a polynomial of the filter's order passes unchanged, edges included
            var quadratic = Enumerable.Range(0, 9).Select(n => n * n - 3.0 * n + 2).ToArray();
            var kept = filter.Filter(V(quadratic));
            for (int i = 0; i < 9; i++)
            {
                Assert.Equal(quadratic[i], kept[i], 9);
            }

            // An even window length is rejected.
            Assert.Throws<ArgumentException>(() => new SavitzkyGolayFilter(2, 4));
            // A signal shorter than the window is rejected.
            Assert.Throws<ArgumentException>(() => filter.Filter(V(1, 2, 3)));
        }
    }
}
