// Stand-in for the nodes and ports of Syncfusion's WPF Diagram, written from this project's callers; it is not
// the vendor's code. A node holds its content, place and ports; nothing draws.

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// A node of the diagram; its content describes what it stands for.
    /// </summary>
    public class Node : ContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        public Node()
        {
            this.Ports = new ObservableCollection<ConnectionPort>();
        }

        /// <summary>
        /// Gets the ports of the node.
        /// </summary>
        public ObservableCollection<ConnectionPort> Ports { get; }

        /// <summary>
        /// Gets or sets when the ports are shown.
        /// </summary>
        public PortVisibility PortVisibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether connectors are routed around the node.
        /// </summary>
        public bool TreatAsObstacle { get; set; }

        /// <summary>
        /// Gets or sets the distance of the node's left edge from the page's left edge.
        /// </summary>
        public double OffsetX { get; set; }

        /// <summary>
        /// Gets or sets the distance of the node's top edge from the page's top edge.
        /// </summary>
        public double OffsetY { get; set; }

        /// <summary>
        /// Gets the position of the node's top left corner on the page.
        /// </summary>
        public Point Position
        {
            get { return new Point(this.OffsetX, this.OffsetY); }
        }
    }

    /// <summary>
    /// A port of a node, where connectors attach.
    /// </summary>
    public class ConnectionPort : Control
    {
        /// <summary>
        /// Gets or sets the node the port belongs to.
        /// </summary>
        public Node Node { get; set; }

        /// <summary>
        /// Gets or sets the distance of the port from the node's left edge.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the distance of the port from the node's top edge.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user may delete the port.
        /// </summary>
        public bool AllowDelete { get; set; }
    }
}
