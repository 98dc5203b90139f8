using System;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Indicates an object which can convert vi - the range type - from a given interval to a screen coordinate
    /// </summary>
    public interface ICoordinateConverter<T> where T : IComparable
    {
        /// <summary>
        /// Pixel coordinates are double and may be fractional, while the render context draws with
        /// int pixels.
        /// </summary>
        double GetCoordinate(T dataValue);
        T GetDataValue(double pixelCoordinate);
    }
}
