/*
 * A DataGrid whose columns are built in code. Assigning a new ColumnHeaders value runs a callback
 * that removes all existing columns and adds seven text columns. Each column is headed by a
 * constant from DlgViewLogViewModel and bound by path to a property-name constant from
 * DlgViewLogDataContent. The strings inside the assigned collection are never read; only the
 * change of value triggers the rebuild. Compound and notes are left-aligned and the other five
 * columns right-aligned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DataGrid = System.Windows.Controls.DataGrid;

namespace BetaScreen.Dialogs
{   
    /// <summary>
    /// Simple custom control to show message log in a spreadsheet like view.
    /// It rebuilds its fixed set of columns whenever the ColumnHeaders
    /// property is set. Used in DlgViewLog.
    /// </summary>
    public class DlgViewLogDataGrid : DataGrid
    {
        /// <summary>
        /// The callback runs only when the property takes a value that differs from its current
        /// one. Re-assigning the same collection instance, or adding items to it, does not rebuild
        /// the columns.
        /// </summary>
        public static readonly DependencyProperty ColumnHeadersProperty = DependencyProperty.Register(
            name: nameof(ColumnHeaders),
            propertyType: typeof(System.Collections.ObjectModel.ObservableCollection<string>),
            ownerType: typeof(DlgViewLogDataGrid),
            typeMetadata: new PropertyMetadata
                (
                    propertyChangedCallback: (s, e) =>
                    {
                       
                        // s is the object whose property changed; the as-cast and null check skip
                        // the rebuild for any other type.
                        var dg = s as DlgViewLogDataGrid;
                        if (dg != null)
                        {
                            // Clearing first keeps the grid at exactly seven columns. Without it,
                            // every new assignment would append another seven.
                            dg.Columns.Clear(); // Clear previous Columns instance

                            // Create uniform styles for text and numbers in cells and headers
                            Style cell_left = new Style();
                            // These styles have no TargetType, so each setter names its property's
                            // owning class. The four styles are created anew on each rebuild and
                            // shared by the columns that use them.
                            cell_left.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                            Style cell_right = new Style();
                            cell_right.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                            Style header_left = new Style();
                            // Header styles align the header content like the cells below it and
                            // pin it to the top, so headers of different heights line up.
                            header_left.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
                            header_left.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top));
                            header_left.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                            Style header_right = new Style();
                            header_right.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
                            header_right.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top));
                            header_right.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));

                            // Fixed set of columns 
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderCycle,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyCycle),
                                CellStyle = cell_right,
                                HeaderStyle = header_right
                            });
                            // The order of these Add calls is the display order: cycle, dose,
                            // compound, apply, wash-in, measurement, notes.
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderDose,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyDose),
                                CellStyle = cell_right,
                                HeaderStyle = header_right
                            });
                            // Compound holds text, so like notes it uses the left-aligned cell and
                            // header styles.
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderCompound,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyCompound),
                                CellStyle = cell_left,
                                HeaderStyle = header_left
                            });
                            // Bindings are by property-path string, so row items must expose
                            // properties with exactly these names. A mismatch leaves the cell
                            // empty rather than throwing.
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderApply,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyApply),
                                CellStyle = cell_right,
                                HeaderStyle = header_right
                            });
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderWashIn,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyWashIn),
                                CellStyle = cell_right,
                                HeaderStyle = header_right
                            });
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderMeasurement,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyMeas),
                                CellStyle = cell_right,
                                HeaderStyle = header_right
                            });
                            dg.Columns.Add(new DataGridTextColumn()
                            {
                                Header = DlgViewLogViewModel.HeaderNotes,
                                Binding = new Binding(DlgViewLogDataContent.sPropertyNotes),
                                CellStyle = cell_left,
                                HeaderStyle = header_left
                            });
                        }
                    }
                )
            );

            /// <summary>
            /// get set ColumnHeaders property as observable collection
            /// </summary>
            /// <returns></returns>
            public System.Collections.ObjectModel.ObservableCollection<string> ColumnHeaders
        {
            // The as-cast yields null both while the property is unset and after null is assigned.
            get => GetValue(ColumnHeadersProperty) as System.Collections.ObjectModel.ObservableCollection<string>;
            // SetValue sends the change through the dependency property system, which runs the
            // rebuild callback. A XAML binding that sets this property skips this CLR setter but
            // still triggers the callback.
            set => SetValue(ColumnHeadersProperty, value);
        }
    }
}
