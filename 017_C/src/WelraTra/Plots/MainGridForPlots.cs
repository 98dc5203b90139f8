using System.Windows;
using System.Windows.Controls;

namespace WelraTra.Plots
{
    /// <summary>
    /// The root grid of the <see cref="ChannelPlot"/> template; mouse positions on it are carried over to the render plot.
    /// </summary>
    public class MainGridForPlots : Grid, IHitTestable
    {
        public Point TransformPoint(Point point, IHitTestable relativeTo)
        {
            return HitTestHelper.TransformPoint(this, point, relativeTo);
        }

        public bool IsPointWithinBounds(Point point)
        {
            return HitTestHelper.IsPointWithinBounds(this, point);
        }

        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            return HitTestHelper.GetBoundsRelativeTo(this, relativeTo);
        }
    }
}
