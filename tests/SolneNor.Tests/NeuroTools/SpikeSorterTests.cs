using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.NeuroTools.Sorting;
using Xunit;

namespace SolneNor.Tests.NeuroTools
{
    public class SpikeSorterTests
    {
        private const int CutoutLength = 30;

        // unit A: a negative peak of -200 at sample 10; unit B: +100 at sample 8 followed by -100 at sample 14
        private static double ShapeA(int i) => -200 * Math.Exp(-Math.Pow(i - 10, 2) / 4.0);
        private static double ShapeB(int i) => 100 * Math.Exp(-Math.Pow(i - 8, 2) / 4.0) - 100 * Math.Exp(-Math.Pow(i - 14, 2) / 4.0);

        // cutouts with a fixed pseudo-random noise of at most +-3
        private static Spike MakeSpike(Func<int, double> shape, Random noise, long timestamp)
        {
            return new Spike
            {
                Cutout = Enumerable.Range(0, CutoutLength).Select(i => (int)Math.Round(shape(i) + noise.Next(-3, 4))).ToArray(),
                Timestamp = timestamp
            };
        }

        [Fact]
        public void CutoutsOfTwoWaveformShapesAreSortedIntoTwoUnits()
        {
            // Fixed seed: the same cutouts, and so the same sorting, on every run.
            var noise = new Random(1);
            var sorter = new ChannelSpikeSorter();
            var isA = new List<bool>();
            var units = new List<int>();
            var features = new List<double[]>();

            // as SpikeSorterBase: the first 50 spikes are collected and sorted into up to 4 units, later ones are
            // matched to the templates (unit + 1, 0 is "unsorted") and placed in the feature space
            for (int n = 0; n < 80; n++)
            {
                // A and B alternate, so the 50 sorted spikes are 25 of each, the equal split the
                // unit-order assertion relies on.
                bool a = n % 2 == 0;
                var spike = MakeSpike(a ? (Func<int, double>)ShapeA : ShapeB, noise, 1000L * n);
                if (sorter.NumberOfSpikes < 50)
                {
                    sorter.AddSpike(spike);
                    // Sort runs once, exactly when the 50th spike has been added; the later spikes
                    // are only matched.
                    if (sorter.NumberOfSpikes == 50)
                    {
                        sorter.Sort(4);
                    }
                }
                else
                {
                    isA.Add(a);
                    units.Add(sorter.GetUnitByTemplateMatching(spike) + 1);
                    features.Add(sorter.GetFeatureCoordinates(spike, 3));
                }
            }

            var unitsOfA = units.Where((u, i) => isA[i]).Distinct().ToList();
            var unitsOfB = units.Where((u, i) => !isA[i]).Distinct().ToList();
            Assert.Single(unitsOfA);
            Assert.Single(unitsOfB);
            Assert.NotEqual(unitsOfA[0], unitsOfB[0]);
            // the two units have the same number of spikes: the earlier (A) is unit 1
            Assert.Equal(1, unitsOfA[0]);
            Assert.Equal(2, unitsOfB[0]);

            // with two equal groups the first principal component points from one mean shape to the other, so each
            // spike lies half the distance between the shapes from the centre, on its group's side; the other
            // components hold noise only
            double halfDistance = Math.Sqrt(Enumerable.Range(0, CutoutLength).Sum(i => Math.Pow(ShapeA(i) - ShapeB(i), 2))) / 2;
            for (int i = 0; i < features.Count; i++)
            {
                // The 5% tolerance absorbs the ±3 noise on each sample.
                Assert.Equal(halfDistance, Math.Abs(features[i][0]), 0.05 * halfDistance);
                Assert.True(Math.Abs(features[i][1]) < 20 && Math.Abs(features[i][2]) < 20);
            }

            // The sign of the first component is arbitrary, so it is compared with features[0],
            // which comes from spike 50, an A spike.
            Assert.True(features.Where((f, i) => isA[i]).All(f => Math.Sign(f[0]) == Math.Sign(features[0][0])));
            Assert.True(features.Where((f, i) => !isA[i]).All(f => Math.Sign(f[0]) == -Math.Sign(features[0][0])));
        }
    }
}
