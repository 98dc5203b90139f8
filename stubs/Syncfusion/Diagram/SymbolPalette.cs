// Stand-in for the symbol palette of Syncfusion's WPF Diagram, written from this project's callers; it is not
// the vendor's code. The palette holds groups of items (its Items are its SymbolGroups) and its filters.

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// The palette from which the user drags new nodes; its items are its symbol groups.
    /// </summary>
    public class SymbolPalette : ItemsControl
    {
        /// <summary>
        /// Identifies the FilterIndexes attached property: the indexes of the filters that show a group.
        /// </summary>
        public static readonly DependencyProperty FilterIndexesProperty =
            DependencyProperty.RegisterAttached("FilterIndexes", typeof(Int32Collection), typeof(SymbolPalette));

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolPalette"/> class.
        /// </summary>
        public SymbolPalette()
        {
            this.SymbolGroups = new ObservableCollection<SymbolPaletteGroup>();
            this.SymbolFilters = new ObservableCollection<SymbolPaletteFilter>();
            this.ItemsSource = this.SymbolGroups;
        }

        /// <summary>
        /// Gets the groups of the palette.
        /// </summary>
        public ObservableCollection<SymbolPaletteGroup> SymbolGroups { get; }

        /// <summary>
        /// Gets the filters of the palette.
        /// </summary>
        public ObservableCollection<SymbolPaletteFilter> SymbolFilters { get; }

        /// <summary>
        /// Gets or sets the background of the groups.
        /// </summary>
        public Brush SymbolPaletteGroupBackground { get; set; }

        /// <summary>
        /// Gets the indexes of the filters that show a group.
        /// </summary>
        /// <param name="element">The group.</param>
        /// <returns>The filter indexes.</returns>
        public static Int32Collection GetFilterIndexes(DependencyObject element)
        {
            return (Int32Collection)element.GetValue(FilterIndexesProperty);
        }

        /// <summary>
        /// Sets the indexes of the filters that show a group.
        /// </summary>
        /// <param name="element">The group.</param>
        /// <param name="value">The filter indexes.</param>
        public static void SetFilterIndexes(DependencyObject element, Int32Collection value)
        {
            element.SetValue(FilterIndexesProperty, value);
        }
    }

    /// <summary>
    /// A group of palette items under a label.
    /// </summary>
    public class SymbolPaletteGroup : ItemsControl
    {
        /// <summary>
        /// Gets or sets the label of the group.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the group's panel.
        /// </summary>
        public Visibility PanelVisibility { get; set; }
    }

    /// <summary>
    /// An item of the palette; its content describes the node it makes.
    /// </summary>
    public class SymbolPaletteItem : ContentControl
    {
    }

    /// <summary>
    /// A filter of the palette, shown under a label.
    /// </summary>
    public class SymbolPaletteFilter
    {
        /// <summary>
        /// Gets or sets the label of the filter.
        /// </summary>
        public string Label { get; set; }
    }
}
