/*
 * Tests the Interpolate helpers: linear and bilinear values between samples, 2D resampling by
 * bilinear, bicubic and nearest-neighbour methods, and filling missing points from their nearest
 * neighbours. Expected values are worked out by hand in the comments, and points outside the
 * sample range are shown to give 0 rather than an extrapolated value.
 */
using System;
using System.Collections.Generic;
using Branelor.MathTools;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class InterpolationTests
    {
        [Fact]
        public void LinearAndBilinearBetweenSamples()
        {
            // The line through (2,1) and (4,9) has slope 4, so x = 3 gives 1 + 4 = 5.
            Assert.Equal(5, Interpolate.Linear(2, 1, 4, 9, 3), 12);
            // x = 5 lies outside [2, 4]: the result is 0, not the extrapolated 13.
            Assert.Equal(0, Interpolate.Linear(2, 1, 4, 9, 5), 12);
            // Halfway between 3 and 11 is 7.
            Assert.Equal(7, Interpolate.Linear(3, 11, 0.5), 12);

            // corners (0,0)=1, (1,0)=2, (0,1)=3, (1,1)=4 -> 1 + x + 2y
            Assert.Equal(2.5, Interpolate.Bilinear(1, 2, 3, 4, 0.5, 0.5), 12);
            Assert.Equal(2.75, Interpolate.Bilinear(1, 2, 3, 4, 0.25, 0.75), 12);
            // with (1,1)=0 the patch is 1 + x + 2y - 4xy: 1.5 at (0.5,0.5)
            Assert.Equal(1.5, Interpolate.Bilinear(1, 2, 3, 0, 0.5, 0.5), 12);
            // x = 1.5 lies outside the unit square, so the result is 0.
            Assert.Equal(0, Interpolate.Bilinear(1, 2, 3, 4, 1.5, 0.5), 12);
        }

        [Fact]
        public void Resample2DBilinearAndBicubic()
        {
            // rows [0,1,0] and [2,3,2] onto 3 x 5: columns at 0, .5, 1, 1.5, 2, rows at 0, .5, 1.
            // Between the two rows both methods are linear; along a row the natural cubic spline
            // through (0,0), (1,1), (2,0) has M1 = -3 and gives 0.6875 at 0.5 (linear: 0.5).
            var data = new double[,] { { 0, 1, 0 }, { 2, 3, 2 } };

            // The 2 × 3 input is stretched onto 3 rows and 5 columns.
            var bilinear = Interpolate.Resample2D(Interpolate.en2DResample.Bilinear, data, 3, 5);
            var bicubic = Interpolate.Resample2D(Interpolate.en2DResample.Bicubic, data, 3, 5);

            double[] rowLinear = { 0, 0.5, 1, 0.5, 0 };
            double[] rowCubic = { 0, 0.6875, 1, 0.6875, 0 };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 5; c++)
                {
                    Assert.Equal(r + rowLinear[c], bilinear[r, c], 12);
                    Assert.Equal(r + rowCubic[c], bicubic[r, c], 12);
                }
            }

            data[1, 1] = double.NaN;
            // A NaN in the input is refused with an ArgumentException.
            Assert.Throws<ArgumentException>(() => Interpolate.Resample2D(Interpolate.en2DResample.Bilinear, data, 3, 5));
        }

        [Fact]
        public void Resample2DNearestNeighborGoesCornerToCorner()
        {
            var square = new double[,] { { 1, 2 }, { 3, 4 } };
            // Resampling to the same size returns the input unchanged.
            Assert.Equal(square, Interpolate.Resample2D(Interpolate.en2DResample.NearestNeighbor, square, 2, 2));

            // 5 x 5 onto 3 x 3: every second row and column, value 10 * row + column
            var data = new double[5, 5];
            for (int r = 0; r < 5; r++)
            {
                for (int c = 0; c < 5; c++)
                {
                    data[r, c] = 10 * r + c;
                }
            }
            // Corner to corner, output index i maps to input index i·(5-1)/(3-1) = 2i.
            Assert.Equal(new double[,] { { 0, 2, 4 }, { 20, 22, 24 }, { 40, 42, 44 } },
                Interpolate.Resample2D(Interpolate.en2DResample.NearestNeighbor, data, 3, 3));
        }

        [Fact]
        public void MissingPointsTakeTheMeanOfTheNearestNeighbours()
        {
            var data = new List<DataXY>
            {
                new DataXY { ChID = 1, X = 1, Y = 0, Value = 4 },
                new DataXY { ChID = 2, X = 0, Y = 1, Value = 8 },
                new DataXY { ChID = 3, X = 2, Y = 2, Value = 100 }
            };
            var missing = new List<DataXY> { new DataXY { ChID = 7, X = 0, Y = 0 }, new DataXY { ChID = 8, X = 5, Y = 5 } };

            // The result holds one point per missing entry, in the same order, keeping its ChID
            // and coordinates.
            var filled = Interpolate.InterpolateMissingData(data, missing);

            // (0,0): (1,0) and (0,1) are both 1 away -> (4 + 8) / 2; (5,5): (2,2) is nearest
            Assert.Equal(new[] { 7, 8 }, new[] { filled[0].ChID, filled[1].ChID });
            // (4 + 8) / 2 = 6.
            Assert.Equal(6, filled[0].Value);
            Assert.Equal(100, filled[1].Value);
            Assert.Equal(5, filled[1].X);
        }

        [Fact]
        public void ADiagonalNeighbourIsFartherThanAnOrthogonalOne()
        {
            var data = new List<DataXY>
            {
                new DataXY { ChID = 1, X = 1, Y = 0, Value = 4 },
                new DataXY { ChID = 2, X = 1, Y = 1, Value = 10 }
            };

            // (0,0): (1,0) is 1 away, (1,1) about 1.41
            var filled = Interpolate.InterpolateMissingData(data, new List<DataXY> { new DataXY { ChID = 7, X = 0, Y = 0 } });

            // Only the single nearest neighbour counts; the mean of both would have been 7.
            Assert.Equal(4, filled[0].Value);
        }
    }
}
