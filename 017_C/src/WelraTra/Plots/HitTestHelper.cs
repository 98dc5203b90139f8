/*
 * Shared IHitTestable logic for framework elements, which maps only against targets that are
 * UIElements.
 */
using System.Windows;

namespace WelraTra.Plots
{
    /// <summary>
    /// The <see cref="IHitTestable"/> methods of the plot's elements.
    /// </summary>
    internal static class HitTestHelper
    {
        public static Point TransformPoint(FrameworkElement element, Point point, IHitTestable relativeTo)
        {
            var other = relativeTo as UIElement;
            // A target that is not a UIElement leaves the point unchanged.
            return other == null ? point : element.TranslatePoint(point, other);
        }

        public static bool IsPointWithinBounds(FrameworkElement element, Point point)
        {
            // The bounds are half-open: a point at exactly ActualWidth or ActualHeight is outside.
            return point.X >= 0 && point.Y >= 0 && point.X < element.ActualWidth && point.Y < element.ActualHeight;
        }

        public static Rect GetBoundsRelativeTo(FrameworkElement element, IHitTestable relativeTo)
        {
            var other = relativeTo as UIElement;
            if (other == null)
            {
                // The bounds are empty when the target is not a UIElement.
                return Rect.Empty;
            }
            return new Rect(element.TranslatePoint(new Point(0, 0), other), new Size(element.ActualWidth, element.ActualHeight));
        }
    }
}
