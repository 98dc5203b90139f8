using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace Branelor.MathTools
{
    public static class Interpolate
    {
        #region Enums
        public enum en2DResample
	    {
            NearestNeighbor,
            Bilinear,
            Bicubic,
        }
        #endregion

        #region 1D
        public enum enMissingData
        {
            /// <summary>
            /// Leave NaN in data.
            /// </summary>
            Off,
            /// <summary>
            /// Replace NaN with nearest neighbor.
            /// </summary>
            NearestNeighbor
        }
        /// <summary>
        /// Linear interpolation between two data points.
        /// Returns 0 when x is outside of [xmin, xmax].
        /// Return NaN if either y1 or y2 are NaN and x is non-zero.
        /// </summary>
        /// <param name="x1">X value for point 1.</param>
        /// <param name="y1">Y value for point 1.</param>
        /// <param name="x2">X value for point 2.</param>
        /// <param name="y2">Y value for point 2.</param>
        /// <param name="x">X value for desired Y value. between x1 and x2 for the best result.</param>
        /// <returns>Estimated Y value.</returns>
        public static double Linear(double x1, double y1, double x2, double y2, double x)
        {
            // Requires x1 <= x2; with x1 > x2 every x fails this test and 0 is returned. With x1
            // == x2 and x equal to both, the division is 0/0 and yields NaN.
            if (x < x1 || x > x2) {
                return 0;
            }

            // Example: (0, 10) and (2, 20) at x = 0.5 give 10 + 0.5 * 10 / 2 = 12.5.
            return y1 + ((x - x1) * (y2 - y1) / (x2 - x1));
        }

        /// <summary>
        /// Linear interpolation between data point 1 and 2.
        /// Equivalent to version where x is the normalized distance between points 1 and 2.
        /// Returns 0 when x is outside of [0, 1].
        /// Returns NaN when v1 is NaN and x is non-zero.
        /// </summary>
        /// <param name="v1">Y value for point 1.</param>
        /// <param name="v2">Y value for point 2.</param>
        /// <param name="x">Normalized distance between points 1 and 2 for desired Y (between 0 and 1 for expected behavior).</param>
        /// <returns>Estimated Y value.</returns>
        public static double Linear(double v1, double v2, double x)
        {
            return Linear(0, v1, 1, v2, x);
        }

        /// <summary>
        /// Interpolate a data point with known values at 4 sample coordinates.
        /// </summary>
        /// <param name="v1">Data value at point (0, 0).</param>
        /// <param name="v2">Data value at point (1, 0).</param>
        /// <param name="v3">Data value at point (0, 1).</param>
        /// <param name="v4">Data value at point (1, 1).</param>
        /// <param name="x">Normalized distance to x coordinate in [0, 1].</param>
        /// <param name="y">Normalized distance to y coordinate in [0, 1].</param>
        /// <returns></returns>
        public static double Bilinear(double v1, double v2, double v3, double v4, double x, double y)
        {
            //return 0 if x and y out of range
            if (x < 0 || x > 1 || y < 0 || y > 1) {
                return 0;
            }

            // Expanded form of interpolating along x on both rows and then along y. Example: x = y
            // = 0.5 gives the mean of the four values.
            return v1 + (v2 - v1) * x + (v3 - v1) * y + (v1 - v2 - v3 + v4) * x * y;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Perform a nearest neighbor interpolation (no smoothing).
        /// </summary>
        /// <param name="data">Data to resample.</param>
        /// <param name="outHeight">Desired number of rows.</param>
        /// <param name="outWidth">Desired number of columns.</param>
        /// <returns></returns>
        private static double[,] NearestNeighbor(double[,] data, int outHeight, int outWidth)
        {
            int height = data.GetLength(0);
            int width = data.GetLength(1);

            //interpolate each row
            double rowRepeat = (double)(outHeight - 1) / (height - 1);

            //interpolate each column
            double colRepeat = (double)(outWidth - 1) / (width - 1);

            //initialize resample
            var rsmp = new double[outHeight, outWidth];

            //assign value from closest sample point in original data
            for (int col = 0; col < outWidth; col++) {
                for (int row = 0; row < outHeight; row++) {
                    // The ratios above divide by the source size minus one, so a single source row
                    // or column makes them infinite or NaN. Math.Round rounds halves to even.
                    // Example: 3 source rows resampled to 5 give a ratio of 2, so output rows 0 to
                    // 4 take source rows 0, 0, 1, 2, 2.
                    int sampleCol = (int)Math.Round((double)col / colRepeat);
                    int sampleRow = (int)Math.Round((double)row / rowRepeat);

                    // Cells whose sample falls outside the source keep their default 0.
                    if (sampleRow < height && sampleCol < width) {
                        rsmp[row, col] = data[sampleRow, sampleCol];
                    }
                }
            }

            return rsmp;
        }

        /// <summary>
        /// Use the Branelor.MathTools Resample2D.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="outHeight"></param>
        /// <param name="outWidth"></param>
        /// <returns></returns>
        public static double[,] Resample2D(en2DResample type, double[,] data, int outHeight, int outWidth)
        {
            // NaN is rejected up front for all three methods.
            if (ContainMissingData(data))
            {
                throw new ArgumentException("Data array must not contain missing data (NaN)");
            }

            int height = data.GetLength(0);
            int width = data.GetLength(1);

            // Allocated at output size because the Spline2d routines receive it by ref; the
            // nearest-neighbor branch replaces it, and an unknown type returns it all zeros.
            double[,] rsmp = new double[outHeight, outWidth];

            if (type == en2DResample.NearestNeighbor)
            {
                rsmp = NearestNeighbor(data, outHeight, outWidth);
            }
            else if (type == en2DResample.Bilinear)
            {
                Spline2d.bilinearresamplecartesian(ref data, height, width, ref rsmp, outHeight, outWidth);
            }
            else if (type == en2DResample.Bicubic)
            {
                Spline2d.bicubicresamplecartesian(ref data, height, width, ref rsmp, outHeight, outWidth);
            }

            return rsmp;
        }

        // Interpolate Missing Data in 2D data array using nearest neighbor
        public static List<DataXY> InterpolateMissingData(List<DataXY> data, List<DataXY> interpolate)
        {
            // Each point takes the mean of all data entries at the smallest squared distance, so
            // ties are averaged. Example: data (1,0)=4 and (0,1)=6 give 5 at (0,0).
            List<DataXY> rtn = new List<DataXY>();
            List<int> distanceToInterpolate = new List<int>();
            int minRadiusOfNeighbors = int.MaxValue;
            // Interpolate each missing DataXY entry
            for (int i = 0; i < interpolate.Count; i++)
            {
                distanceToInterpolate.Clear();
                // Reset per point; otherwise a nearer neighbour of an earlier point would carry
                // over.
                minRadiusOfNeighbors = int.MaxValue;
                // Calculate distance from DataXY entry to interpolate to all data entries
                for (int k = 0; k < data.Count; k++)
                {
                    int xDiff = interpolate[i].X - data[k].X;
                    int yDiff = interpolate[i].Y - data[k].Y;
                    // Squared distance is enough for comparing and avoids square roots.
                    int distance = xDiff * xDiff + yDiff * yDiff;
                    distanceToInterpolate.Add(distance);
                    if (distance < minRadiusOfNeighbors)
                    {
                        minRadiusOfNeighbors = distance;
                    }
                }
                DataXY tmp = new DataXY();
                tmp.ChID = interpolate[i].ChID;
                tmp.X = interpolate[i].X;
                tmp.Y = interpolate[i].Y;
                tmp.Value = 0;
                int count = 0;
                // Calculate the average of all data points that are the minimum radius away to the interpolate point
                for (int k = 0; k < distanceToInterpolate.Count; k++)
                {
                    if (distanceToInterpolate[k] == minRadiusOfNeighbors)
                    {
                        count++;
                        tmp.Value += data[k].Value;
                    }
                }
                // With empty data nothing matches, and the value stays 0 instead of dividing by
                // zero.
                if (count > 0)
                {
                    tmp.Value /= count;
                }
                rtn.Add(tmp);
            }

            return rtn;
        }

        //Check that data (2d array) does not contain NaN
        private static bool ContainMissingData(double[,] data)
        {
            int height = data.GetLength(0);
            int width = data.GetLength(1);

            // Stops at the first NaN.
            for (int headInd = 0; headInd < height; headInd++)
            {
                for (int colInd = 0; colInd < width; colInd++)
                {
                    if (double.IsNaN(data[headInd, colInd]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
