// Stand-in for the connectors of Syncfusion's WPF Diagram, written from this project's callers; it is not the
// vendor's code. A connector holds the nodes and ports it joins and how its line looks; nothing draws.

using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// How the line of a connector is stroked.
    /// </summary>
    public class LineStyle
    {
        /// <summary>
        /// Gets or sets the width of the line.
        /// </summary>
        public double StrokeThickness { get; set; } = 1d;
    }

    /// <summary>
    /// Base of the connectors: a line from the tail node (port) to the head node (port).
    /// </summary>
    public abstract class ConnectorBase : Control
    {
        /// <summary>
        /// Gets or sets the node at the head of the connector.
        /// </summary>
        public Node HeadNode { get; set; }

        /// <summary>
        /// Gets or sets the node at the tail of the connector.
        /// </summary>
        public Node TailNode { get; set; }

        /// <summary>
        /// Gets or sets the port of the head node the connector is attached to.
        /// </summary>
        public ConnectionPort ConnectionHeadPort { get; set; }

        /// <summary>
        /// Gets or sets the port of the tail node the connector is attached to.
        /// </summary>
        public ConnectionPort ConnectionTailPort { get; set; }

        /// <summary>
        /// Gets or sets the label of the connector.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the label.
        /// </summary>
        public Visibility LabelVisibility { get; set; }

        /// <summary>
        /// Gets or sets the shape of the line.
        /// </summary>
        public ConnectorType ConnectorType { get; set; }

        /// <summary>
        /// Gets how the line is stroked.
        /// </summary>
        public LineStyle LineStyle { get; } = new LineStyle();

        /// <summary>
        /// Gets or sets a value indicating whether the line is routed around obstacles.
        /// </summary>
        public bool LineRoutingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the length of the first segment.
        /// </summary>
        public double FirstSegmentLength { get; set; }

        /// <summary>
        /// Gets or sets the length of the last segment.
        /// </summary>
        public double LastSegmentLength { get; set; }

        /// <summary>
        /// Gets or sets the direction of the first segment.
        /// </summary>
        public SegmentOrientation FirstSegmentOrientation { get; set; }

        /// <summary>
        /// Gets or sets the shape drawn at the tail.
        /// </summary>
        public DecoratorShape TailDecoratorShape { get; set; }
    }

    /// <summary>
    /// A connector drawn as a line.
    /// </summary>
    public class LineConnector : ConnectorBase
    {
    }
}
