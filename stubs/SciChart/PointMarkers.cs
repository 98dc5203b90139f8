// Stand-in for SciChart's point markers (SciChart.Charting.Visuals.PointMarkers), written from this project's
// callers; it is not the vendor's code. A marker only holds its size (Width, Height); nothing draws.

using System.Windows.Controls;

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>
    /// Base of the markers drawn at the points of a series.
    /// </summary>
    public abstract class BasePointMarker : Control
    {
    }

    /// <summary>
    /// An ellipse drawn at each point.
    /// </summary>
    public class EllipsePointMarker : BasePointMarker
    {
    }
}
