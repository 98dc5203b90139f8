using System;
using WelraTra.Plots.Axes;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Creates the coordinate converter of an axis from its <see cref="AxisParams"/>.
    /// </summary>
    internal static class CoordinateConverterFactory
    {
        public static ICoordinateConverter<T> Create<T>(AxisParams axisParams) where T : IComparable
        {
            return (ICoordinateConverter<T>)(object)new LinearCoordinateConverter(axisParams);
        }

        /// <summary>
        /// Maps the visible range linearly onto 0..Width pixels: left to right along the X direction,
        /// bottom to top along the Y direction (pixel rows grow downwards); TurnCoordinates reverses it.
        /// </summary>
        private sealed class LinearCoordinateConverter : ICoordinateConverter<double>
        {
            private readonly double lowerBound;
            private readonly double pixelsPerUnit;
            private readonly double width;
            private readonly bool reversed;

            public LinearCoordinateConverter(AxisParams axisParams)
            {
                this.lowerBound = axisParams.VisibleLowerBound;
                this.width = axisParams.Width;
                this.pixelsPerUnit = axisParams.Width / (axisParams.VisibleUpperBound - axisParams.VisibleLowerBound);
                this.reversed = (axisParams.AxisOrientation == AxisOrientation.YDirection) != axisParams.TurnCoordinates;
            }

            public double GetCoordinate(double dataValue)
            {
                var coordinate = (dataValue - this.lowerBound) * this.pixelsPerUnit;
                return this.reversed ? this.width - coordinate : coordinate;
            }

            public double GetDataValue(double pixelCoordinate)
            {
                var coordinate = this.reversed ? this.width - pixelCoordinate : pixelCoordinate;
                return this.lowerBound + coordinate / this.pixelsPerUnit;
            }
        }
    }
}
