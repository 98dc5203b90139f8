using System.Windows;

namespace WelraTra.Plots
{
    /// <summary>
    /// Provides Hittest methods to determine whether aa point is within bounds or not for elements in Canvas context
    /// </summary>
    public interface IHitTestable
    {
        /// <summary>
        /// Actual sizes, not requested ones, define the bounds tested against.
        /// </summary>
        double ActualHeight { get; }
        double ActualWidth { get; }

        /// <summary>
        /// Transform a point reltive to <see cref="relativeTo"/> context
        /// </summary>
        /// <param name="point">Point to transform</param>
        /// <param name="relativeTo">Cross canvas context relative to <see cref="point"/> is transformed</param>
        /// <returns>Transformed point</returns>
        Point TransformPoint(Point point, IHitTestable relativeTo);

        /// <summary>
        /// Determines if a point relative to this is within bounds of this element.
        /// </summary>
        /// <param name="point">Point relative to this element</param>
        /// <returns>True, if <see cref="point"/> is within bounds, otherwise false</returns>
        bool IsPointWithinBounds(Point point);

        /// <summary>
        /// Determines this elements bounds relative to a Hittestable
        /// </summary>
        /// <param name="relativeTo">Cross canvas context for relative bounds calculation</param>
        /// <returns>The bounds of this element relative to <see cref="relativeTo"/>, empty <see cref="Rect"/> otherwise</returns>
        Rect GetBoundsRelativeTo(IHitTestable relativeTo);
    }
}
