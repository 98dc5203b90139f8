// Stand-in for the view of Syncfusion's WPF Diagram, written from this project's callers; it is not the
// vendor's code. The view holds its settings and selection, deletes the selection on
// DiagramCommandManager.Delete (raising the deleting/deleted events) and saves a picture of itself; the events
// of drawing and dragging are there for the handlers, but with nothing drawn no user can raise them.

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// The view of a diagram: its page, selection and editing settings.
    /// </summary>
    public class DiagramView : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramView"/> class.
        /// </summary>
        public DiagramView()
        {
            this.Page = new DiagramPage();
            this.SelectionList = new ObservableCollection<object>();
            this.CommandBindings.Add(new CommandBinding(DiagramCommandManager.Delete, this.OnDeleteExecuted));
        }

        /// <summary>Raised when a node made from a palette item was dropped on the page.</summary>
        public event EventHandler<NodeDroppedEventArgs> NodeDrop;

        /// <summary>Raised when a node was double clicked.</summary>
        public event EventHandler<NodeRoutedEventArgs> NodeDoubleClick;

        /// <summary>Raised before a node is deleted.</summary>
        public event EventHandler<NodeDeletingEventArgs> NodeDeleting;

        /// <summary>Raised after a node was deleted.</summary>
        public event EventHandler<NodeDeletedEventArgs> NodeDeleted;

        /// <summary>Raised when the user starts to drag an end of a connector.</summary>
        public event EventHandler<ConnectorDragStartEventArgs> ConnectorDragStart;

        /// <summary>Raised when the user dropped the dragged end of a connector.</summary>
        public event EventHandler<ConnectorDragEndEventArgs> ConnectorDragEnd;

        /// <summary>Raised before a connector is deleted.</summary>
        public event EventHandler<ConnectorDeletingEventArgs> ConnectorDeleting;

        /// <summary>Raised after a connector was deleted.</summary>
        public event EventHandler<ConnectorDeletedEventArgs> ConnectorDeleted;

        /// <summary>Raised when the user starts to draw a connector.</summary>
        public event EventHandler<BeforeConnectionCreateEventArgs> BeforeConnectionCreate;

        /// <summary>Raised after the user drew a connector.</summary>
        public event EventHandler<ConnectionCreatedEventArgs> AfterConnectionCreate;

        /// <summary>Raised when a connector was dropped on the page.</summary>
        public event EventHandler<ConnectorDroppedEventArgs> ConnectorDrop;

        /// <summary>Raised before a connector is dropped on the page.</summary>
        public event EventHandler<PreviewConnectorDropEventArgs> PreviewConnectorDrop;

        /// <summary>Raised when the segments of a connector could be removed.</summary>
        public event EventHandler<ConnectorCanRemoveSegmentsEventArgs> ConnectorCanRemoveSegments;

        /// <summary>Raised when the head node of a connector changed.</summary>
        public event EventHandler<NodeChangedEventArgs> HeadNodeChanged;

        /// <summary>Raised when the tail node of a connector changed.</summary>
        public event EventHandler<NodeChangedEventArgs> TailNodeChanged;

        /// <summary>
        /// Gets the page on which the diagram lies.
        /// </summary>
        public DiagramPage Page { get; }

        /// <summary>
        /// Gets the selected nodes and connectors.
        /// </summary>
        public ObservableCollection<object> SelectionList { get; }

        /// <summary>
        /// Gets or sets how connector lines are routed.
        /// </summary>
        public RoutingMode RoutingMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether connector lines are routed around obstacles.
        /// </summary>
        public bool LineRoutingEnabled { get; set; }

        /// <summary>
        /// Gets or sets what a connector drawn from a node may attach to.
        /// </summary>
        public ConnectionMode NodeMode { get; set; }

        /// <summary>
        /// Gets or sets what a connector drawn from a port may attach to.
        /// </summary>
        public ConnectionMode PortMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether nodes snap to the horizontal grid lines.
        /// </summary>
        public bool SnapToHorizontalGrid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether nodes snap to the vertical grid lines.
        /// </summary>
        public bool SnapToVerticalGrid { get; set; }

        /// <summary>
        /// Gets or sets the horizontal snap offset.
        /// </summary>
        public double SnapOffsetX { get; set; }

        /// <summary>
        /// Gets or sets the vertical snap offset.
        /// </summary>
        public double SnapOffsetY { get; set; }

        /// <summary>
        /// Gets or sets how nodes snap to each other.
        /// </summary>
        public SnapSettings SnapSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection may be copied.
        /// </summary>
        public bool IsCopyEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether copied elements may be pasted.
        /// </summary>
        public bool IsPasteEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection may be cut.
        /// </summary>
        public bool IsCutEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user may draw connectors.
        /// </summary>
        public bool EnableConnection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the drawing tools are on.
        /// </summary>
        public bool EnableDrawingTools { get; set; }

        /// <summary>
        /// Gets or sets the diagram control the view belongs to.
        /// </summary>
        internal DiagramControl DiagramControl { get; set; }

        /// <summary>
        /// Saves a PNG picture of the area of the view.
        /// </summary>
        /// <param name="fileName">The file to write.</param>
        /// <param name="rect">The area to save.</param>
        public void Save(string fileName, Rect rect)
        {
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(rect.Width), (int)Math.Ceiling(rect.Height), 96d, 96d, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                var brush = new VisualBrush(this) { Viewbox = rect, ViewboxUnits = BrushMappingMode.Absolute, Stretch = Stretch.None };
                context.DrawRectangle(brush, null, new Rect(rect.Size));
            }

            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        private void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DiagramModel model = this.DiagramControl?.Model;
            if (model == null)
            {
                return;
            }

            foreach (object item in this.SelectionList.ToList())
            {
                bool deleted = false;
                if (item is Node node && model.Nodes.Contains(node))
                {
                    deleted = this.DeleteNode(model, node);
                }
                else if (item is LineConnector connector && model.Connections.Contains(connector))
                {
                    deleted = this.DeleteConnector(model, connector);
                }

                if (deleted)
                {
                    this.SelectionList.Remove(item);
                }
            }
        }

        /// <summary>
        /// Deletes a node and the connectors attached to it (these between NodeDeleting and NodeDeleted).
        /// </summary>
        private bool DeleteNode(DiagramModel model, Node node)
        {
            var deleting = new NodeDeletingEventArgs();
            this.NodeDeleting?.Invoke(this, deleting);
            if (deleting.Cancel)
            {
                return false;
            }

            foreach (LineConnector connector in model.Connections.OfType<LineConnector>().Where(c => c.HeadNode == node || c.TailNode == node).ToList())
            {
                this.DeleteConnector(model, connector);
            }

            model.Nodes.Remove(node);
            this.NodeDeleted?.Invoke(this, new NodeDeletedEventArgs(node));
            return true;
        }

        private bool DeleteConnector(DiagramModel model, LineConnector connector)
        {
            var deleting = new ConnectorDeletingEventArgs();
            this.ConnectorDeleting?.Invoke(this, deleting);
            if (deleting.Cancel)
            {
                return false;
            }

            model.Connections.Remove(connector);
            this.ConnectorDeleted?.Invoke(this, new ConnectorDeletedEventArgs(connector));
            return true;
        }
    }
}
