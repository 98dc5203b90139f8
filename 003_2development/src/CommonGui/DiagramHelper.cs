/*
 * Connects a Syncfusion diagram to instrument management. InitDiagramControl sets routing,
 * snapping and connector style, turns off copy, cut and paste, and subscribes handlers. Those
 * handlers turn node drops, double-clicks, deletions and connector drags into InstrumentControl
 * calls and into this class's own events. ConnectorDragStart saves the moving end in oldNode,
 * oldPort and isHeadDragged, and ConnectorDragEnd reads them. NodeDeleting and NodeDeleted set and
 * clear nodeDeleting, which ConnectorDeleted checks. Call InitDiagramControl once after
 * construction, because each call adds another set of lambda handlers.
 */
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Syncfusion.Windows.Diagram;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CommonGui
{
    public class DiagramHelper
    {
        #region events

        /// <summary>
        /// Raised from the NodeDrop handler with the dropped node and the palette item's label,
        /// guid, device-qualified name and headstage serial number.
        /// </summary>
        public event Action<AddInstrumentNodeEventArgs> EvtAddInstrumentNode;
        protected virtual void RaiseEvtAddInstrumentNode( AddInstrumentNodeEventArgs obj )
        {
            // The delegate is copied to a local so the null check and the call use the same
            // handler list, even if a subscriber detaches in between.
            var handler = EvtAddInstrumentNode;
            if ( handler != null )
            {
                handler( obj );
            }
        }

        /// <summary>
        /// Raised from NodeDeleted with the deleted node's content, before that instrument's UI
        /// window is closed.
        /// </summary>
        public event Action<InstrumentNodeContentBase> EvtRemoveInstrumentNode;
        protected virtual void RaiseEvtRemoveInstrumentNode( InstrumentNodeContentBase obj )
        {
            var handler = EvtRemoveInstrumentNode;
            if ( handler != null )
            {
                handler( obj );
            }
        }

        /// <summary>
        /// Raised at the end of every ConnectorDragEnd, except when both the fixed end and the hit
        /// end are null, because that case returns early.
        /// </summary>
        public event Action<ConnectorDragEndResultEventArgs> EvtConnectorDragEnd;
        protected virtual void RaiseEvtConnectorDragEnd( ConnectorDragEndResultEventArgs obj )
        {
            var handler = EvtConnectorDragEnd;
            if ( handler != null )
            {
                handler( obj );
            }
        }

        /// <summary>
        /// Gives the connector type and routing flag, maps node content to its instrument, and
        /// styles connectors after drops and drags.
        /// </summary>
        private readonly DiagramNodeHandlerBase diagramNodeHandlerBase;

        /// <summary>
        /// The bool is true only when Shift alone was held during the double-click. This event is
        /// not raised if the instrument's window is already open.
        /// </summary>
        public event Action<Tuple<InstrumentNodeContentBase, bool>> EvtOpenInstrumentGui;
        protected virtual void OnEvtOpenInstrumentGui( Tuple<InstrumentNodeContentBase, bool> obj )
        {
            EvtOpenInstrumentGui?.Invoke( obj );
        }

        #endregion

        #region constructor

        /// <summary>
        /// The arguments are stored without checks. Nothing is subscribed until InitDiagramControl
        /// runs.
        /// </summary>
        public DiagramHelper( DiagramView dv, DiagramControl dc, DiagramNodeHandlerBase dnh, InstrumentControl ictrl )
        {
            diagramViewMain = dv;
            diagramControlMain = dc;
            diagramNodeHandlerBase = dnh;
            instrumentControl = ictrl;
        }
        #endregion

        #region functions
        /// <summary>
        /// Subscribes first, then configures the page and view. The cast of Page to DiagramPage
        /// throws if the page is another type.
        /// </summary>
        public void InitDiagramControl()
        {
            SubscribeDiagramEvents();
            DiagramPage diagramPage = (DiagramPage)diagramViewMain.Page;
            diagramPage.ConnectorType = diagramNodeHandlerBase.ActualConnectorType;
            diagramViewMain.RoutingMode = RoutingMode.InteractiveAndSmart;
            diagramViewMain.LineRoutingEnabled = diagramNodeHandlerBase.IsLineRoutingEnabled;
            diagramViewMain.NodeMode = ConnectionMode.PortToNode;
            diagramViewMain.PortMode = ConnectionMode.Port;
            diagramViewMain.SnapToHorizontalGrid = true;
            diagramViewMain.SnapToVerticalGrid = true;
            diagramViewMain.SnapOffsetX = 1;
            diagramViewMain.SnapOffsetY = 1;
            // Nodes snap to exact edges once within 25 of a neighbour, and an aqua line is drawn
            // while they snap.
            SnapSettings snapSettings = new SnapSettings();
            snapSettings.EnableSnapNode = true;
            snapSettings.NodeSnapMode = NodeSnapMode.SnapToExactEdge;
            snapSettings.SnapAdjustmentDistance = 25;
            snapSettings.SnapLinePen = new Pen() { Brush = Brushes.Aqua, Thickness = 0.7 };
            diagramViewMain.SnapSettings = snapSettings;
            // With copy, cut and paste off, nodes enter the diagram through palette drops handled
            // by NodeDrop.
            diagramViewMain.IsCopyEnabled = false;
            diagramViewMain.IsPasteEnabled = false;
            diagramViewMain.IsCutEnabled = false;
        }

        private void SubscribeDiagramEvents()
        {
            // The dropped control's Content must be a PaletteItemContentBase, or the cast throws.
            // The node itself is passed with "as", so it can be null in the event args.
            diagramViewMain.NodeDrop += ( sender, args ) =>
            {
                PaletteItemContentBase content = (PaletteItemContentBase)((ContentControl)args.DroppedNode).Content;
                string name = content.NameWithDeviceID;
                Guid guid = content.Guid;
                string nodeCaption = content.LabelTag;
                RaiseEvtAddInstrumentNode(new AddInstrumentNodeEventArgs(args.DroppedNode as Node, nodeCaption, guid, name, content.HeadstageSerialNumber));
            };

            diagramViewMain.NodeDoubleClick += ( sender, args ) =>
            {
                Syncfusion.Windows.Diagram.Node node = args.Node;
                InstrumentNodeContentBase content = (InstrumentNodeContentBase)((ContentControl)node).Content;

                // Node content is mapped back to its instrument through the handler. That
                // instrument's settings decide whether a window is opened.
                InstrumentBase instrument = diagramNodeHandlerBase.GetInstrumentForNode( content );

                // An open window is brought forward by selecting its docking tab, so a second
                // window is never opened for the same instrument.
                if ( instrument.Settings.IsInstrumentWindowOpen )
                {
                    Syncfusion.Windows.Tools.Controls.DockingManager.SelectTab(instrument.UI);
                    return;
                }
                // This is an exact comparison, so Shift+Ctrl gives false.
                bool isShiftDown = Keyboard.Modifiers == ModifierKeys.Shift;
                OnEvtOpenInstrumentGui(Tuple.Create(content, isShiftDown));
            };

            diagramViewMain.NodeDeleted += ( sender, args ) =>
            {
                // Cleared before anything else, so the window opened by NodeDeleting ends here
                // even when DeletedNode is null.
                nodeDeleting = false;
                if ( args.DeletedNode != null )
                {
                    InstrumentNodeContentBase content = (InstrumentNodeContentBase)((ContentControl)args.DeletedNode).Content;
                    RaiseEvtRemoveInstrumentNode(content);

                    // After subscribers hear of the removal, the instrument's UI window is closed
                    // with true as the argument.
                    diagramNodeHandlerBase.GetInstrumentForNode(content).HandleUiWindowClose(true);
                }
            };
            diagramViewMain.NodeDeleting += ( sender, args ) =>
            {
                // While acquisition runs, node deletion is cancelled, and nodeDeleting stays false
                // so connector deletions are handled normally.
                if ( instrumentControl.IsDataAcquisitionStarted )
                {
                    args.Cancel = true;
                    return;
                }
                nodeDeleting = true;
            };
            // Has three phases. First, if ConnectorDragStart recorded an existing line's moving
            // end, the old link is worked out and disconnected. Next, if both ends now sit on
            // nodes, a new instrument connection is tried. Last, the connector is styled, removed
            // when connectionSuccessfull is true, and the result is raised.
            diagramViewMain.ConnectorDragEnd += ( sender, args ) =>
            {
                // Set false only when a sync connection succeeds. It is passed to
                // SetConnectorProperties together with packetsAvailable.
                bool noError = true;
                bool connectionAllowed = true;
                LineConnector line = args.Connector;
                Node tailNode = args.FixedNodeEnd;
                Node headNode = args.HitNodeEnd;

                string message = string.Empty;
                // Returns before styling, removing the line or raising EvtConnectorDragEnd. The
                // message set here is never sent.
                if ( tailNode == null && headNode == null )
                {
                    message = "start and end node null";
                    return;
                }
                // The return value is discarded.
                instrumentControl.GetNumberOfConnections();
                // True means the diagram line will be removed at the end. Only an OK result from a
                // connect call leaves it false and keeps the line.
                bool connectionSuccessfull = false;
                bool packetsAvailable = false;

                // oldNode is non-null only after ConnectorDragStart. It is cleared right after
                // being read, so a later drag end cannot reuse stale state.
                if ( oldNode != null )
                {
                    DataProcessingInstrument fromInstrument = null;
                    DataProcessingInstrument toInstrument = null;
                    PortID fromPort = null;
                    PortID toPort = null;

                    InstrumentNodeContentBase oldNodeContent = (InstrumentNodeContentBase)((ContentControl)oldNode).Content;
                    PortID oldPortId = (PortID)((FrameworkElement)oldPort).Tag;
                    oldNode = null;

                    // Both ports are still attached, so one end of an existing line was moved to
                    // another port. The old link runs between the fixed end and the moving end's
                    // original port.
                    if ( line.ConnectionHeadPort != null && line.ConnectionTailPort != null )
                    {
                        if ( oldNodeContent.Instrument is DataProcessingInstrument oldInstrument )
                        {
                            PortID headPortID = (PortID)((FrameworkElement)line.ConnectionHeadPort).Tag;
                            PortID tailPortID = (PortID)((FrameworkElement)line.ConnectionTailPort).Tag;

                            var headInstrument = headPortID.ParentInstrument as DataProcessingInstrument;
                            var tailInstrument = tailPortID.ParentInstrument as DataProcessingInstrument;

                            // A moved head means the tail stays fixed. The tail is the "to" side,
                            // and the original head instrument is the "from" side.
                            if ( isHeadDragged )
                            {
                                toInstrument = tailInstrument;
                                toPort = tailPortID;
                                fromInstrument = oldInstrument;

                                // The original port is used if the new head port is an input or
                                // has a different stream type. Otherwise the old instrument's
                                // data-out port for that stream type is looked up, and its ID is
                                // used.
                                if ( headPortID.PortType == Port.EnPortType.In || headPortID.StreamType != oldPortId.StreamType )
                                {
                                    fromPort = oldPortId;
                                }
                                else
                                {
                                    fromPort = fromInstrument.Ports.GetDataOutPort( headPortID.StreamType ).ID;
                                }
                            }
                            else
                            {
                                // A moved tail means the old instrument was the receiver. Its port
                                // is chosen by the same rule, with output and input swapped.
                                toInstrument = oldInstrument;
                                if ( tailPortID.PortType == Port.EnPortType.Out || tailPortID.StreamType != oldPortId.StreamType )
                                {
                                    toPort = oldPortId;
                                }
                                else
                                {
                                    toPort = toInstrument.Ports.GetDataInPort( headPortID.StreamType ).ID;
                                }

                                fromInstrument = headInstrument;
                                fromPort = headPortID;
                            }
                        }
                        // Set even when the old instrument is not a DataProcessingInstrument. The
                        // instruments then stay null, and the disconnect below is skipped.
                        connectionSuccessfull = true;
                    }
                    else if ( line.ConnectionHeadPort == null )
                    {
                        // The head port is gone. The link is rebuilt as the fixed tail's port
                        // receiving from the old port.
                        if ( tailNode != null )
                        {
                            toPort = (PortID)((FrameworkElement)line.ConnectionTailPort).Tag;
                            toInstrument = toPort.ParentInstrument as DataProcessingInstrument;
                            fromPort = oldPortId;

                            fromInstrument = oldNodeContent.Instrument as DataProcessingInstrument;
                            connectionSuccessfull = true;
                        }
                    }
                    else if ( line.ConnectionTailPort == null )
                    {
                        fromPort = (PortID)((FrameworkElement)line.ConnectionHeadPort).Tag;
                        fromInstrument = fromPort.ParentInstrument as DataProcessingInstrument;
                        // The tail port is gone. The old instrument's data-in port matching the
                        // head's stream type is the receiver. If there is no such port, nothing is
                        // disconnected.
                        if ( oldNodeContent.Instrument.Ports.GetDataInPort( fromPort.StreamType ) != null )
                        {
                            toPort = oldNodeContent.Instrument.Ports.GetDataInPort( fromPort.StreamType ).ID;
                            toInstrument = oldNodeContent.Instrument as DataProcessingInstrument;
                            connectionSuccessfull = true;
                        }
                    }

                    // remove as no change was made to Instrument port setup
                    if ( connectionSuccessfull )
                    {
                        // A link from an instrument to itself is not disconnected by the
                        // stream-type rule.
                        bool doRemove = true;
                        if ( toInstrument != null && fromInstrument != null )
                        {
                            if ( fromInstrument.ID == toInstrument.ID )
                            {
                                doRemove = false;
                            }

                            Connection conn = new Connection( fromInstrument.ID, fromPort, toInstrument.ID, toPort, false );
                            // Disconnects when both ports carry the same stream type and the link
                            // is not to itself. Otherwise it disconnects only if the receiver's
                            // UniqueName ends with "Recorder". For example, a recorder linked to
                            // itself is still disconnected.
                            if ( ( conn.InPortID.StreamType == conn.OutPortID.StreamType ) && doRemove )
                            {
                                instrumentControl.DisconnectInstruments( conn );
                            }
                            else if ( toInstrument.ID.UniqueName.EndsWith( "Recorder" ) )
                            {
                                instrumentControl.DisconnectInstruments( conn );
                            }
                        }
                    }
                }

                ///only create new, if there was not already one
                if ( tailNode != null && headNode != null )
                {
                    // Both ends hit nodes, but a port is missing. The line is removed without
                    // connecting anything.
                    if ( line.ConnectionHeadPort == null || line.ConnectionTailPort == null )
                    {
                        connectionSuccessfull = true;
                    }
                    else
                    {
                        // A tail tag that is not a PortID is treated as a sync port in the else
                        // branch below.
                        var tailPort = line.ConnectionTailPort.Tag as PortID;
                        if ( tailPort != null )
                        {
                            var instr = tailPort.ParentInstrument as DataProcessingInstrument;
                            bool isRecorder;

                            if ( instr != null )
                            {
                                // Recorders are recognised only by the "Recorder" suffix of the
                                // instrument's unique name.
                                isRecorder = instr.ID.UniqueName.EndsWith( "Recorder" );
                            }
                            else
                            {
                                isRecorder = false;
                            }

                            var headPortID = line.ConnectionHeadPort.Tag as PortID;
                            var tailPortID = line.ConnectionTailPort.Tag as PortID;

                            // The head tag is not a PortID. The line is labelled "dropped" and
                            // removed.
                            if ( headPortID == null )
                            {
                                line.Label = "dropped";
                                connectionSuccessfull = true;
                            }
                            else
                            {
                                // Each of these flags, when true, rejects the link rather than
                                // allowing it. The spike-timestamp flag is true only when the
                                // specific types differ and the tail's type is not SingleStream.
                                var validStreamType = headPortID.StreamType != tailPortID.StreamType;
                                var validPortType = headPortID.PortType == tailPortID.PortType;
                                var validSpecificTypes = headPortID.StreamType == EnStreamType.SpikeTimeStamps && headPortID.StreamSpecificType != tailPortID.StreamSpecificType && ( tailPortID.StreamSpecificType != EnStreamSpecificType.SingleStream );

                                // A head port that is an input always rejects the link. Recorder
                                // tails skip the other three checks. Example: head Out
                                // SpikeTimeStamps of type X to a non-recorder tail In
                                // SpikeTimeStamps of type SingleStream gives false for all three
                                // flags, so the connect call is made.
                                if ( ( !isRecorder && ( validStreamType || validPortType || validSpecificTypes ) ) || headPortID.PortType == Port.EnPortType.In )
                                {
                                    line.Label = "dropped";
                                    connectionSuccessfull = true;
                                }
                                else
                                {
                                    var fromInstrument = headPortID.ParentInstrument;
                                    var toInstrument = tailPortID.ParentInstrument;
                                    CaldaNor.ResultTuple resultTuple;

                                    // A trigger tail port goes to ConnectTriggerInstruments with
                                    // the head's stream type. Any other tail port goes to
                                    // ConnectDataProcessingInstruments with both the stream type
                                    // and the specific type.
                                    if ( tailPortID.PortType == Port.EnPortType.Trigger )
                                    {
                                        resultTuple = instrumentControl.ConnectTriggerInstruments( fromInstrument, headPortID.StreamType, toInstrument, out packetsAvailable );
                                    }
                                    else
                                    {
                                        resultTuple = instrumentControl.ConnectDataProcessingInstruments( fromInstrument, headPortID.StreamType, headPortID.StreamSpecificType, toInstrument, null, out packetsAvailable );
                                    }

                                    // On failure the line is labelled "ConnectNotAllowed" and
                                    // removed, and the result message is passed to subscribers.
                                    // connectionAllowed becomes false.
                                    if ( resultTuple.IsOK() ) //connected correctly, redraw line with new color
                                    {
                                        connectionSuccessfull = false;
                                    }
                                    else
                                    {
                                        connectionSuccessfull = true;
                                        line.Label = "ConnectNotAllowed";
                                        connectionAllowed = false;
                                        message = resultTuple.Message;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var tailPortId = line.ConnectionTailPort.Tag as SyncPortID;
                            var tailInstrument = tailPortId.ParentInstrument;

                            // Sync ports follow the same pattern. A head tag that is not a
                            // SyncPortID drops the line.
                            var headPortID = line.ConnectionHeadPort.Tag as SyncPortID;
                            if ( headPortID == null)
                            {
                                line.Label = "dropped";
                                connectionSuccessfull = true;
                            }
                            else
                            {
                                var tailPortID = (SyncPortID)line.ConnectionTailPort.Tag;

                                var fromInstrument = headPortID.ParentInstrument;
                                var toInstrument = tailPortID.ParentInstrument;

                                // Only the head's SyncPortType is passed, together with both
                                // parent instruments.
                                CaldaNor.ResultTuple resultTuple = instrumentControl.ConnectSyncInstruments( fromInstrument, headPortID.SyncPortType, toInstrument, out packetsAvailable );

                                if ( resultTuple.IsOK() ) //connected correctly, redraw line with new color
                                {
                                    connectionSuccessfull = false;
                                    noError = false;
                                }
                                else
                                {
                                    connectionSuccessfull = true;
                                    line.Label = "ConnectNotAllowed";
                                    connectionAllowed = false;
                                    message = resultTuple.Message;
                                }
                            }
                        }
                    }
                }

                // Reached on every path except the early return, including lines that are about to
                // be removed.
                diagramNodeHandlerBase.SetConnectorProperties( args.Connector, noError, packetsAvailable );

                if ( connectionSuccessfull )
                {
                    // The labels "dropped" and "ConnectNotAllowed" are the same ones the
                    // ConnectorDeleted handler checks before disconnecting instruments.
                    diagramControlMain.Model.Connections.Remove( line );
                }
                RaiseEvtConnectorDragEnd( new ConnectorDragEndResultEventArgs( message, connectionAllowed ) );
            };

            diagramViewMain.ConnectorDragStart += ( sender, args ) =>
            {
                LineConnector line = args.Connector;
                // The head end is moving when the fixed end is the tail node. The moving end's
                // original node and port are saved for ConnectorDragEnd to disconnect.
                isHeadDragged = Object.Equals( args.FixedNodeEnd, line.TailNode ) ? true : false;
                if ( isHeadDragged )
                {
                    oldNode = line.HeadNode as Node;
                    oldPort = line.ConnectionHeadPort;
                }
                else
                {
                    oldNode = line.TailNode as Node;
                    oldPort = line.ConnectionTailPort;
                }
            };
            diagramViewMain.ConnectorDeleted += ( sender, args ) =>
            {
                LineConnector line = args.DeletedLineConnector;

                // Skips lines that are labelled "dropped" or "ConnectNotAllowed", and skips all
                // lines while nodeDeleting is true. Both ports must still be attached.
                if ( line != null && !( line.Label == "dropped" || line.Label == "ConnectNotAllowed" || nodeDeleting ) )
                {
                    if ( line.ConnectionHeadPort != null && line.ConnectionTailPort != null )
                    {
                        var headPortID = ( line.ConnectionHeadPort.Tag as PortID );
                        var tailPortId = ( line.ConnectionTailPort.Tag as PortID );

                        ISolnenorSuiteInstrument toInstrument = null;

                        // Data and sync tags are checked one after the other. Each disconnects
                        // with head as the source and tail as the receiver.
                        if ( headPortID != null )
                        {
                            var port1 = headPortID.ParentInstrument;
                            var port2 = tailPortId.ParentInstrument;
                            toInstrument = port2;

                            // use from or to tail, head head not working reliably
                            var connection = new Connection( port1.ID, headPortID, port2.ID, tailPortId, false );
                            instrumentControl.DisconnectInstruments( connection );
                        }

                        var headPortIDSync = ( line.ConnectionHeadPort.Tag as SyncPortID );
                        var tailPortIdSync = ( line.ConnectionTailPort.Tag as SyncPortID );

                        if ( headPortIDSync != null )
                        {
                            var port1 = headPortIDSync.ParentInstrument;
                            var port2 = tailPortIdSync.ParentInstrument;
                            toInstrument = port2;

                            // use from or to tail, head head not working reliably
                            var connection = new SyncConnection( port1.ID, headPortIDSync, port2.ID, tailPortIdSync, false );
                            instrumentControl.DisconnectInstruments( connection );
                        }
                    }
                }
            };

            diagramViewMain.ConnectorDeleting += ( sender, args ) =>
            {
                // While acquisition runs, connector deletion is cancelled, the same as node
                // deletion.
                if ( instrumentControl.IsDataAcquisitionStarted )
                {
                    args.Cancel = true;
                }
            };

            diagramViewMain.AfterConnectionCreate += ( sender, args ) =>
            {
            };



            diagramViewMain.ConnectorDrop += ( sender, args ) =>
            {
                // packetsAvailable is true whenever the dropped connector is not Visible, and it
                // is passed with noError set to true.
                bool packetsAvailable = args.DroppedConnector.Visibility != Visibility.Visible;
                diagramNodeHandlerBase.SetConnectorProperties( args.DroppedConnector, true, packetsAvailable );
            };

            diagramViewMain.ConnectorCanRemoveSegments += ( sender, args ) =>
            {
                // Any segment removal request on a connector is accepted.
                args.Remove = true;
            };

            diagramControlMain.Model.Connections.CollectionChanged += ( sender, args ) =>
            {
                if ( args.NewItems != null )
                {
                    // Only the first added item is examined. A line missing its head or tail node
                    // is removed by Connection_Loaded once it loads.
                    LineConnector line = args.NewItems[0] as LineConnector;
                    if ( line.HeadNode == null || line.TailNode == null )
                    {
                        line.Loaded += Connection_Loaded;
                    }
                }
            };

            diagramViewMain.BeforeConnectionCreate += ( sender, args ) =>
            {
                if ( instrumentControl.IsDataAcquisitionStarted )
                {
                    // Marking the event handled during acquisition stops new connectors from being
                    // created.
                    args.Handled = true;
                    return;
                }

                // New connectors get the handler's connector type and routing flag, the same
                // settings InitDiagramControl applies to the page, plus a stroke thickness of 2.
                args.Connector.ConnectorType = diagramNodeHandlerBase.ActualConnectorType;
                args.Connector.LineStyle.StrokeThickness = 2d;
                args.Connector.LineRoutingEnabled = diagramNodeHandlerBase.IsLineRoutingEnabled;
            };

            diagramViewMain.HeadNodeChanged += ( sender, args ) =>
            {
            };

            diagramViewMain.TailNodeChanged += ( sender, args ) =>
            {
            };

            diagramViewMain.PreviewConnectorDrop += ( sender, args ) =>
            {
            };
        }
        #endregion

        #region internal classes
        #region compare series connections
        private bool AreTheConnectedPortsSameStreamType( PortID firstPortID, PortID secondPortID )
        {
            // Returns true exactly when both ports have the same StreamType.
            if ( firstPortID.StreamType != secondPortID.StreamType )
            {
                return false;
            }
            return true;
        }

        #endregion
        #region compre sync connections

        private bool AreTheConnectedPortsSameSyncType( SyncPortID firstPortID, SyncPortID secondPortID )
        {
            return true;
        }

        #endregion
        #endregion

        #region instance memebers
        private DiagramView diagramViewMain;
        private DiagramControl diagramControlMain;
        private InstrumentControl instrumentControl;
        /// <summary>
        /// The original node at the moving end, recorded by ConnectorDragStart. ConnectorDragEnd
        /// reads it and resets it to null.
        /// </summary>
        private Node oldNode;
        /// <summary>
        /// The original port at the moving end. Its Tag is read as a PortID in ConnectorDragEnd.
        /// </summary>
        private ConnectionPort oldPort;
        private bool isHeadDragged = false;
        /// <summary>
        /// True from an accepted NodeDeleting until NodeDeleted. While it is true, ConnectorDeleted
        /// does not disconnect instruments.
        /// </summary>
        private bool nodeDeleting = false;
        #endregion

        private void Connection_Loaded( object sender, RoutedEventArgs e )
        {
            // The sender is the LineConnector whose Loaded event was hooked in the
            // CollectionChanged handler because it lacked a head or tail node.
            diagramControlMain.Model.Connections.Remove( ( sender as LineConnector ) );
        }
    }
}
