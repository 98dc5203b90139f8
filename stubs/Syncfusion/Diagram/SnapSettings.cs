// Stand-in for the snapping settings of Syncfusion's WPF Diagram, written from this project's callers; it is
// not the vendor's code. The settings are only held.

using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// How nodes snap to each other while they are moved.
    /// </summary>
    public class SnapSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether nodes snap to each other.
        /// </summary>
        public bool EnableSnapNode { get; set; }

        /// <summary>
        /// Gets or sets how nodes snap.
        /// </summary>
        public NodeSnapMode NodeSnapMode { get; set; }

        /// <summary>
        /// Gets or sets the distance within which a node snaps.
        /// </summary>
        public double SnapAdjustmentDistance { get; set; }

        /// <summary>
        /// Gets or sets the pen of the snap lines.
        /// </summary>
        public Pen SnapLinePen { get; set; }
    }
}
