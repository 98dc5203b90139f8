/*
 * Checks a running statistics accumulator fed with int arrays and single doubles: count, mean,
 * sample variance, standard deviation, extremes, NaN spread for one value, and Reset.
 */
using System;
using GalteLio.Numerics;
using Xunit;

namespace SolneNor.Tests.GalteLio
{
    public class DescriptiveStatisticsTests
    {
        [Fact]
        public void RunningMeanStandardDeviationMinimumAndMaximum()
        {
            var statistics = new DescriptiveStatistics();
            // Values come in through both overloads and in no sorted order; the results depend
            // only on the values added.
            statistics.Add(new[] { 4, 9, 2, 4 });
            statistics.Add(5.0);
            statistics.Add(new[] { 7 });
            statistics.Add(new[] { 4, 5 });

            // 2, 4, 4, 4, 5, 5, 7, 9: sum 40, squared deviations from 5: 9+1+1+1+0+0+4+16 = 32
            Assert.Equal(8ul, statistics.Count);
            Assert.Equal(5.0, statistics.Mean, 12);
            // 32 / 7 because the sample variance divides by n − 1 = 7, not by 8.
            Assert.Equal(32.0 / 7.0, statistics.SampleVariance, 12);
            Assert.Equal(Math.Sqrt(32.0 / 7.0), statistics.StandardDeviation, 12);
            Assert.Equal(2.0, statistics.Minimum);
            Assert.Equal(9.0, statistics.Maximum);
        }

        [Fact]
        public void SpreadNeedsTwoValuesAndResetStartsAnew()
        {
            var statistics = new DescriptiveStatistics();
            statistics.Add(-3.5);

            Assert.Equal((-3.5, -3.5, -3.5), (statistics.Mean, statistics.Minimum, statistics.Maximum));
            // With one value n − 1 is 0, so the spread is NaN rather than 0.
            Assert.True(double.IsNaN(statistics.StandardDeviation));

            // An empty array changes nothing; the count stays 1.
            statistics.Add(new int[0]);
            Assert.Equal(1ul, statistics.Count);

            statistics.Reset();
            statistics.Add(1e9 + 1);
            statistics.Add(1e9 + 3);
            // large offsets do not swamp the spread: values 1 and 3 around 1e9 have variance 2
            Assert.Equal(2.0, statistics.SampleVariance, 6);
            // 1e9 + 1, 1e9 + 2 and 1e9 + 3 are exact in a double, so the mean compares without
            // tolerance.
            Assert.Equal(1e9 + 2, statistics.Mean);
        }
    }
}
