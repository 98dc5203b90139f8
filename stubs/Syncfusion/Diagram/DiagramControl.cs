// Stand-in for the control, model and page of Syncfusion's WPF Diagram, written from this project's callers;
// it is not the vendor's code. The model keeps the nodes and connectors in collections; nothing draws.

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// The nodes and connectors of a diagram.
    /// </summary>
    public class DiagramModel
    {
        /// <summary>
        /// Gets the nodes.
        /// </summary>
        public ObservableCollection<Node> Nodes { get; } = new ObservableCollection<Node>();

        /// <summary>
        /// Gets the connectors.
        /// </summary>
        public ObservableCollection<ConnectorBase> Connections { get; } = new ObservableCollection<ConnectorBase>();
    }

    /// <summary>
    /// The page on which the diagram lies.
    /// </summary>
    public class DiagramPage : Canvas
    {
        /// <summary>
        /// Gets or sets the shape of the connectors drawn on the page.
        /// </summary>
        public ConnectorType ConnectorType { get; set; }
    }

    /// <summary>
    /// A diagram: its model, its view and its symbol palette.
    /// </summary>
    public class DiagramControl : Control
    {
        private DiagramView view;

        /// <summary>
        /// Gets the nodes and connectors of the diagram.
        /// </summary>
        public DiagramModel Model { get; } = new DiagramModel();

        /// <summary>
        /// Gets the palette from which new nodes are dragged.
        /// </summary>
        public SymbolPalette SymbolPalette { get; } = new SymbolPalette();

        /// <summary>
        /// Gets or sets the view that shows the model.
        /// </summary>
        public DiagramView View
        {
            get
            {
                return this.view;
            }

            set
            {
                if (this.view != null)
                {
                    this.view.DiagramControl = null;
                    this.RemoveLogicalChild(this.view);
                }

                this.view = value;
                if (this.view != null)
                {
                    this.view.DiagramControl = this;
                    this.AddLogicalChild(this.view);
                }
            }
        }

        /// <inheritdoc />
        protected override IEnumerator LogicalChildren
        {
            get { return (this.view == null ? new List<object>() : new List<object> { this.view }).GetEnumerator(); }
        }
    }

    /// <summary>
    /// The commands of the diagram.
    /// </summary>
    public static class DiagramCommandManager
    {
        /// <summary>
        /// Gets the command that deletes the selected nodes and connectors of the view it is executed on.
        /// </summary>
        public static RoutedUICommand Delete { get; } =
            new RoutedUICommand("Delete", "Delete", typeof(DiagramCommandManager), new InputGestureCollection { new KeyGesture(Key.Delete) });
    }
}
