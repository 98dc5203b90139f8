// Stand-in for the enumerations of Syncfusion's WPF Diagram, written from this project's callers; it is not
// the vendor's code. Each enumeration holds the members the project uses.

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// The shape of the connector lines. The application settings store it as a number (2 = Bezier).
    /// </summary>
    public enum ConnectorType
    {
        /// <summary>
        /// A Bezier curve.
        /// </summary>
        Bezier = 2
    }

    /// <summary>
    /// How the lines of the connectors are routed.
    /// </summary>
    public enum RoutingMode
    {
        /// <summary>
        /// Routed while the user draws and around the nodes.
        /// </summary>
        InteractiveAndSmart
    }

    /// <summary>
    /// What a connector may be attached to.
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// To a port only.
        /// </summary>
        Port,

        /// <summary>
        /// From a port to a node.
        /// </summary>
        PortToNode
    }

    /// <summary>
    /// How a node snaps to the other nodes.
    /// </summary>
    public enum NodeSnapMode
    {
        /// <summary>
        /// To the exact edges of the other nodes.
        /// </summary>
        SnapToExactEdge
    }

    /// <summary>
    /// When the ports of a node are shown.
    /// </summary>
    public enum PortVisibility
    {
        /// <summary>
        /// Never.
        /// </summary>
        None
    }

    /// <summary>
    /// The shape drawn at the end of a connector.
    /// </summary>
    public enum DecoratorShape
    {
        /// <summary>
        /// No shape.
        /// </summary>
        None
    }

    /// <summary>
    /// The direction of the first segment of a connector.
    /// </summary>
    public enum SegmentOrientation
    {
        /// <summary>
        /// Horizontal.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical.
        /// </summary>
        Vertical
    }
}
