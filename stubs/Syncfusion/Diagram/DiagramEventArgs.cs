// Stand-in for the event arguments of Syncfusion's WPF Diagram, written from this project's callers; it is not
// the vendor's code.

using System;
using System.ComponentModel;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// Arguments of DiagramView.NodeDrop: a node made from a palette item was dropped on the page.
    /// </summary>
    public class NodeDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeDroppedEventArgs"/> class.
        /// </summary>
        /// <param name="droppedNode">The dropped node.</param>
        public NodeDroppedEventArgs(Node droppedNode)
        {
            this.DroppedNode = droppedNode;
        }

        /// <summary>
        /// Gets the dropped node.
        /// </summary>
        public Node DroppedNode { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.NodeDoubleClick.
    /// </summary>
    public class NodeRoutedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public NodeRoutedEventArgs(Node node)
        {
            this.Node = node;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        public Node Node { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.NodeDeleting; Cancel keeps the node.
    /// </summary>
    public class NodeDeletingEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Arguments of DiagramView.NodeDeleted.
    /// </summary>
    public class NodeDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeDeletedEventArgs"/> class.
        /// </summary>
        /// <param name="deletedNode">The deleted node.</param>
        public NodeDeletedEventArgs(Node deletedNode)
        {
            this.DeletedNode = deletedNode;
        }

        /// <summary>
        /// Gets the deleted node.
        /// </summary>
        public Node DeletedNode { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorDragStart: the user starts to drag one end of a connector.
    /// </summary>
    public class ConnectorDragStartEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDragStartEventArgs"/> class.
        /// </summary>
        /// <param name="connector">The dragged connector.</param>
        /// <param name="fixedNodeEnd">The node at the end that is not dragged.</param>
        public ConnectorDragStartEventArgs(LineConnector connector, Node fixedNodeEnd)
        {
            this.Connector = connector;
            this.FixedNodeEnd = fixedNodeEnd;
        }

        /// <summary>
        /// Gets the dragged connector.
        /// </summary>
        public LineConnector Connector { get; }

        /// <summary>
        /// Gets the node at the end that is not dragged.
        /// </summary>
        public Node FixedNodeEnd { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorDragEnd: the user dropped the dragged end of a connector.
    /// </summary>
    public class ConnectorDragEndEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDragEndEventArgs"/> class.
        /// </summary>
        /// <param name="connector">The dragged connector.</param>
        /// <param name="fixedNodeEnd">The node at the end that was not dragged.</param>
        /// <param name="hitNodeEnd">The node the dragged end was dropped on, or null.</param>
        public ConnectorDragEndEventArgs(LineConnector connector, Node fixedNodeEnd, Node hitNodeEnd)
        {
            this.Connector = connector;
            this.FixedNodeEnd = fixedNodeEnd;
            this.HitNodeEnd = hitNodeEnd;
        }

        /// <summary>
        /// Gets the dragged connector.
        /// </summary>
        public LineConnector Connector { get; }

        /// <summary>
        /// Gets the node at the end that was not dragged.
        /// </summary>
        public Node FixedNodeEnd { get; }

        /// <summary>
        /// Gets the node the dragged end was dropped on, or null.
        /// </summary>
        public Node HitNodeEnd { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorDeleting; Cancel keeps the connector.
    /// </summary>
    public class ConnectorDeletingEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorDeleted.
    /// </summary>
    public class ConnectorDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDeletedEventArgs"/> class.
        /// </summary>
        /// <param name="deletedLineConnector">The deleted connector.</param>
        public ConnectorDeletedEventArgs(LineConnector deletedLineConnector)
        {
            this.DeletedLineConnector = deletedLineConnector;
        }

        /// <summary>
        /// Gets the deleted connector.
        /// </summary>
        public LineConnector DeletedLineConnector { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.BeforeConnectionCreate: the user starts to draw a connector; Handled stops it.
    /// </summary>
    public class BeforeConnectionCreateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeConnectionCreateEventArgs"/> class.
        /// </summary>
        /// <param name="connector">The connector about to be created.</param>
        public BeforeConnectionCreateEventArgs(ConnectorBase connector)
        {
            this.Connector = connector;
        }

        /// <summary>
        /// Gets the connector about to be created.
        /// </summary>
        public ConnectorBase Connector { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the connector is not to be created.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Arguments of DiagramView.AfterConnectionCreate.
    /// </summary>
    public class ConnectionCreatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorDrop: a connector was dropped on the page.
    /// </summary>
    public class ConnectorDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorDroppedEventArgs"/> class.
        /// </summary>
        /// <param name="droppedConnector">The dropped connector.</param>
        public ConnectorDroppedEventArgs(ConnectorBase droppedConnector)
        {
            this.DroppedConnector = droppedConnector;
        }

        /// <summary>
        /// Gets the dropped connector.
        /// </summary>
        public ConnectorBase DroppedConnector { get; }
    }

    /// <summary>
    /// Arguments of DiagramView.PreviewConnectorDrop.
    /// </summary>
    public class PreviewConnectorDropEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DiagramView.ConnectorCanRemoveSegments; Remove allows the segments of the connector to be removed.
    /// </summary>
    public class ConnectorCanRemoveSegmentsEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the segments may be removed.
        /// </summary>
        public bool Remove { get; set; }
    }

    /// <summary>
    /// Arguments of DiagramView.HeadNodeChanged and DiagramView.TailNodeChanged.
    /// </summary>
    public class NodeChangedEventArgs : EventArgs
    {
    }
}
