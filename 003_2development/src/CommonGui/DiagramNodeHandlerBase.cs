using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Diagram;
using NorneMex.Core.Ports;
using Streams = NorneMex.Core.Streams;

namespace CommonGui
{
    /// <summary>
    /// This class will be used to manage the nodes reprenting the instruments in a diagram control.
    /// </summary>
    public abstract class DiagramNodeHandlerBase
    {
        /// <summary>
        /// Diagram control to be managed.
        /// </summary>
        protected readonly DiagramControl diagramControl;
        /// <summary>
        /// Diagram saved experiment setting
        /// </summary>
        public ExperimentDiagramSettings ExperimentDiagramSettings { get; set; }

        /// <summary>
        /// Gets the actual type of the connector.
        /// </summary>
        /// <value>
        /// The actual type of the connector.
        /// </value>
        public ConnectorType ActualConnectorType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is line routing enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is line routing enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsLineRoutingEnabled { get; private set; }

        /// <summary>
        /// This constructor is needed to create a manager for el diagram control
        /// </summary>
        /// <param name="diagramControl">Diagram control being managed
        /// </param>
        public DiagramNodeHandlerBase(DiagramControl diagramControl, ConnectorType connectorType, bool isLineRoutingEnabled)
        {
            // The connector type and the routing flag are fixed here for every connector this
            // handler creates.
            this.diagramControl = diagramControl; this.ActualConnectorType = connectorType; this.IsLineRoutingEnabled = isLineRoutingEnabled;
        }

        /// <summary>
        /// Gets the name for node.
        /// </summary>
        /// <param name="cnt">The CNT.</param>
        /// <returns></returns>
        public string GetNameForNode(InstrumentNodeContentBase cnt)
        {
            return cnt.UniqueName;

        }
        /// <summary>
        /// Gets the instrument for node.
        /// </summary>
        /// <param name="cnt">The content.</param>
        /// <returns></returns>
        public InstrumentBase GetInstrumentForNode(InstrumentNodeContentBase cnt)
        {
            // Throws InvalidCastException if the content's instrument is not an InstrumentBase.
            return (InstrumentBase)cnt.Instrument;
        }
        /// <summary>
        /// Create a node for this particular Diagram
        /// </summary>
        /// <returns>A node populated with the required context
        /// </returns>
        /// <remarks>All nodes tat are not visible by default will not have port visibility. 
        /// These nodes will be treaded as obstacles as well when the connector is auto distributed </remarks>
        public Node CreateNode() 
        {
            Node node = new Node();
            // Offsets are computed before the node is added, so Nodes.Count is the number of nodes
            // that come before the new one.
            AddOffsetsForNode(node);
            {
                {
                    // Every node created here gets hidden ports and is treated as an obstacle.
                    node.PortVisibility = PortVisibility.None;
                    node.TreatAsObstacle = true;
                }
            }; 
            // The node is added to the model here; callers must not add it again.
            diagramControl.Model.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Create the instrument diagram line connectors
        /// </summary>
        /// <param name="isDataPortConnector">
        /// Select the orientation of the first segment according to the type of connector
        /// </param>
        /// <returns>
        /// Connector configured for port connections
        /// </returns>
        public LineConnector CreateLineConnector(bool isDataPortConnector, bool isHidden)
        {
            LineConnector con = new LineConnector();
            this.SetConnectorProperties(con, isDataPortConnector, isHidden);
            return con;
        }

        public void SetConnectorProperties(ConnectorBase connector, bool isDataPortConnector, bool isHidden)
        {
            connector.FirstSegmentLength = 12;
            connector.LastSegmentLength = 12;
            connector.ConnectorType = ActualConnectorType;
            connector.LabelVisibility = Visibility.Hidden;
            connector.LineRoutingEnabled = IsLineRoutingEnabled;
            connector.TailDecoratorShape = DecoratorShape.None;
            // Data connectors leave horizontally and sync connectors leave vertically; the two
            // Create*Connection methods pass true and false.
            connector.FirstSegmentOrientation = isDataPortConnector ? SegmentOrientation.Horizontal : SegmentOrientation.Vertical;
            connector.Visibility = (isHidden) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Get the first node representing the Instrument
        /// </summary>
        /// <param name="id">
        /// <see>InstrumentIdentifier </see> representing the Guid of an Instrument and its manufacturer
        /// </param>
        /// <returns>Node where the ID matches the one of the Node the content corresponds to the of the Instrument with id <paramref name="id"/> </returns>
        public Node GetNodeForInstrument(InstrumentIdentifier id)
        {
            // Every node's Content must be an InstrumentNodeContentBase, or the cast throws.
            // Returns null when no node matches; if several nodes match, the first wins.
            return diagramControl.Model.Nodes.Cast<Node>().Select(e => new { node = e, content = ((InstrumentNodeContentBase)e.Content) }).Where(e => e.content.InstrumentIdentifier.Equals(id)).Select(e => e.node).ToList().FirstOrDefault();
        }
        /// <summary>
        /// Calculate the offset that will be applied to the node when creating it, so that
        /// consecutive nodes are staggered in the view according to the number of nodes already present.
        /// </summary>
        private void AddOffsetsForNode(Node e)
        {
            // Staggers nodes diagonally. With 2 nodes present the new one gets OffsetX 40 and
            // OffsetY 220; with 5 it gets OffsetX 100 and OffsetY 570. The vertical step grows
            // from 100 to 110 once more than 3 nodes exist.
            e.OffsetX = 20 * diagramControl.Model.Nodes.Count;
            if (diagramControl.Model.Nodes.Count > 3)
                e.OffsetY = (110 * diagramControl.Model.Nodes.Count) + 20;
            else
                e.OffsetY = (100 * diagramControl.Model.Nodes.Count) + 20;
        }
        /// <summary>
        /// Set the experiment diagram settings from experiment file when Open/Reopen experiment
        /// </summary>
        /// <param name="expDiagramSettings">Diagram settings in saved experiment file</param>
        public void SetExperimentDiagramSettings(ExperimentDiagramSettings expDiagramSettings)
        {
            this.ExperimentDiagramSettings = expDiagramSettings;
        }
        /// <summary>
        /// Create the temporary experimen diagram settings or sync between Nodes dianram modification and settings
        /// </summary>
        /// <returns>Updated diagram settings</returns>
        public ExperimentDiagramSettings ExperimentDiagramSettingsFromNodes()
        {
            // ExperimentDiagramSettings must be set first. The list is rebuilt from scratch, so
            // entries for instruments no longer in the diagram are dropped.
            this.ExperimentDiagramSettings.NodeSettings.Clear();
            foreach (Node node in this.diagramControl.Model.Nodes)
            {
                InstrumentNodeContentBase content = (InstrumentNodeContentBase)node.Content;

                NodeSettings nodeSettings = new NodeSettings();
                nodeSettings.InstrumentID = content.Instrument.ID;
                NodePosition nodePosition = new NodePosition();
                nodePosition.OffsetX = node.OffsetX;
                nodePosition.OffsetY = node.OffsetY;
                nodePosition.PositionX = node.Position.X;
                nodePosition.PositionY = node.Position.Y;
                nodePosition.Width = node.Width;
                nodePosition.Height = node.Height;
                nodePosition.ActualWidth = node.ActualWidth;
                nodePosition.ActualHeight = node.ActualHeight;
                nodeSettings.NodePosition = nodePosition;

                //Update the Node Position for particular instrument to the list
                this.ExperimentDiagramSettings.NodeSettings.Add(nodeSettings);
            }
            return this.ExperimentDiagramSettings;

        }

        /// <summary>
        /// Set node Geometry (Size and Position) from experiment settings
        /// </summary>
        /// <param name="node"></param>
        public void SetNodeGeometry(Node node)
        {
            InstrumentNodeContentBase content = (InstrumentNodeContentBase)node.Content;
            NodePosition nodePosition = this.GetNodePosition(content);
            // A node with no saved position keeps the staggered offsets from CreateNode. Only
            // offsets and size are restored.
            if (nodePosition != null)
            {
                node.OffsetX = nodePosition.OffsetX;
                node.OffsetY = nodePosition.OffsetY;
                node.Width = nodePosition.Width;
                node.Height = nodePosition.Height;
            }
        }

        /// <summary>
        /// Clear the Diagram Nodes and Connections
        /// </summary>
        public void ClearDiagram()
        {
            // Connections are removed before nodes, so no connector is left attached to a node
            // that is already gone.
            this.diagramControl.Model.Connections.Clear();
            this.diagramControl.Model.Nodes.Clear();
            
        }
        /// <summary>
        /// Get the list of instrument contents in the Diagram.
        /// </summary>
        /// <returns></returns>
        public List<InstrumentNodeContentBase> GetInstrumentContents()
        {
            // Every node's Content must be an InstrumentNodeContentBase, or the cast throws.
            return diagramControl.Model.Nodes.Cast<Node>().Select(e => ((InstrumentNodeContentBase)e.Content)).ToList();
        }

        private NodePosition GetNodePosition(InstrumentNodeContentBase content)
        {
            return this.ExperimentDiagramSettings.GetNodePositionForInstrument(content.InstrumentIdentifier);
        }
        /// <summary>
        /// Enable the Diagram connections for disconnection
        /// </summary>
        /// <param name="enable">True: Enable gragam connections for disconnection</param>
        public void EnableConnections(bool enable)
        {
            // Every connection must be a LineConnector, or the loop cast throws.
            foreach (LineConnector con in this.diagramControl.Model.Connections)
                con.IsEnabled = enable;
        }

        /// <summary>
        /// Create line connector to connect instrument ports in diagram
        /// </summary>
        /// <param name="connection">Instrument to instrument conenction info</param>
        /// <returns>LineConnector representing the new connection</returns>
        public LineConnector CreateDiagramConnection(Connection connection)
        {
            // fromNode belongs to InInstrument and toNode to OutInstrument. Both instruments must
            // have a node, or the port loops fail on null. The output port is searched on toNode
            // and the input port on fromNode.
            Node fromNode = GetNodeForInstrument(connection.InInstrument);
            Node toNode = GetNodeForInstrument(connection.OutInstrument);
            ConnectionPort fromPort = null;
            foreach (ConnectionPort p in toNode.Ports)
            {
                PortID portID = p.Tag as PortID;
                // The port must be a data output of the connection's stream type. For temporal and
                // sampling attribute streams the specific type must also match, which tells apart
                // several attribute ports of one stream type.
                if (portID != null && portID.StreamType == connection.OutPortID.StreamType && portID.PortType == Port.EnPortType.DataPortOutput)
                {
                    bool IsTemporalAttribute = (portID.StreamType == Streams.EnStreamType.TemporalAttributeStream && portID.StreamSpecificType != connection.OutPortID.StreamSpecificType);
                    bool IsSamplingAttribute = (portID.StreamType == Streams.EnStreamType.SamplingAttributeStream && portID.StreamSpecificType != connection.OutPortID.StreamSpecificType);
                    if (IsTemporalAttribute || IsSamplingAttribute)
                    {
                        continue;
                    }
                    fromPort = p;
                    break;
                }
            }
            ConnectionPort toPort = null;
            foreach (ConnectionPort p in fromNode.Ports)
            {
                PortID portID = p.Tag as PortID;
                if (portID != null && portID.StreamType == connection.InPortID.StreamType && portID.PortType == connection.InPortID.PortType)
                {
                    bool IsTemporalAttribute = (portID.StreamType == Streams.EnStreamType.TemporalAttributeStream && portID.StreamSpecificType != connection.OutPortID.StreamSpecificType);
                    bool IsSamplingAttribute = (portID.StreamType == Streams.EnStreamType.SamplingAttributeStream && portID.StreamSpecificType != connection.OutPortID.StreamSpecificType);
                    if (IsTemporalAttribute || IsSamplingAttribute)
                    {
                        continue;
                    }
                    toPort = p;
                    break;
                }
            }
            // If no port matches, the port variable stays null and is assigned that way. The
            // connector is returned without being added to the model.
            LineConnector diagramConnector = CreateLineConnector(true, connection.IsHidden);
            // The tail sits at InInstrument's node and input port, and the head at OutInstrument's
            // node and trigger or data output port.
            diagramConnector.TailNode = fromNode;
            diagramConnector.HeadNode = toNode;
            diagramConnector.ConnectionHeadPort = fromPort;
            diagramConnector.ConnectionTailPort = toPort;
            return diagramConnector;
        }

        /// <summary>
        /// Create line connector to connect instrument ports in diagram
        /// </summary>
        /// <param name="connection">Instrument to instrument conenction info</param>
        /// <returns>LineConnector representing the new connection</returns>
        public LineConnector CreateDiagramSyncConnection(SyncConnection connection)
        {
            Node fromNode = GetNodeForInstrument(connection.InInstrument);
            Node toNode = GetNodeForInstrument(connection.OutInstrument);
            ConnectionPort fromPort = null;
            foreach (ConnectionPort p in toNode.Ports)
            {
                SyncPortID portID = p.Tag as SyncPortID;
                // The sending side must be a trigger output of the same sync channel type. The
                // receiving side must match both the channel type and the port type of
                // InSyncPortID.
                if (portID != null && portID.SyncChannelType == connection.OutSyncPortID.SyncChannelType)
                {
                        if (portID.SyncPortType == SyncPort.EnSyncPortType.TriggerPortOutput)
                        {
                            fromPort = p;
                            break;
                        }
                }
            }

            ConnectionPort toPort = null;
            foreach (ConnectionPort p in fromNode.Ports)
            {
                SyncPortID portID = p.Tag as SyncPortID;
                if (portID != null && portID.SyncChannelType == connection.InSyncPortID.SyncChannelType && portID.SyncPortType == connection.InSyncPortID.SyncPortType)
                {
                    toPort = p;
                    break;
                }
            }

            // false gives sync connectors a vertical first segment. The connector is not added to
            // the model here.
            LineConnector diagramConnector = CreateLineConnector(false, connection.IsHidden);
            diagramConnector.TailNode = fromNode;
            diagramConnector.HeadNode = toNode;
            diagramConnector.ConnectionHeadPort = fromPort;
            diagramConnector.ConnectionTailPort = toPort;
            return diagramConnector;
        }

        public void RemoveNode(Node node)
        {
            diagramControl.Model.Nodes.Remove(node);
        }


    }
}
