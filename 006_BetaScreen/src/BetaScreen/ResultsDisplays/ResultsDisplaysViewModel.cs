/*
 * Lays out and feeds a set of result charts for one control. SetResultPresentation picks a
 * presentation mode. CreateDisplayViewModels then builds the ResultsDisplayViewModel collection,
 * sizes the set's grid and, for multi-well layouts, places the set in a shared grid.
 * UpdateLabelsAndAxis names each chart, and UpdateRange loads the analyzer's results into every
 * chart and sets its X and Y visible ranges. The analyzer's EvtResults event reruns UpdateRange,
 * so data and ranges refresh on new results, while charts and labels change only through
 * SetResultPresentation. Chart IDs are electrode hardware IDs in the per-electrode modes (plus one
 * chart marked by MetaDisplayID) and parameter indices cast to enParameter in the per-parameter
 * modes.
 */
using static BetaScreen.Analysis.Results;
using static BetaScreen.Analysis.Statistician;
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;
using System.Windows;

namespace BetaScreen.ResultsDisplays
{
    /// <summary>
    /// Model for the ResultsView, handles multiple display combinations for single and multiple parameters
    /// </summary>
    public class ResultsDisplaysViewModel : ViewModelBase
    {
        #region public const

        /// <summary>
        /// Selects how the charts are arranged and what they show. The last two names are aliases
        /// with the values of SingleParameterAllChannelsPlusMeta and SingleParameterAllChannels, so
        /// they compare equal to those and need no cases of their own in the switches below.
        /// </summary>
        public enum enResultPresentation
        {
            SingleParameterAllChannels,                 // one electrode per parameter, meta in a separate section.
            SingleParameterAllChannelsPlusMeta,         // All electrodes but the one for the meta-statistics. Meta-statistics for each parameter are added at the end of each row.
            MetaAllParameterHorizontal,                 // meta parameters distributed in 3 columns
            MetaAllParameterVertical,                   // meta parameters in 1 column
            SingleChannelAllParameter,                  // One electrode, 6-display-window raster with all parameters
            AllChannelsSpecificParameter = SingleParameterAllChannelsPlusMeta,  // older name: a parameter for all channels of the selected headstage
            AllExperimentsSpecificParameter = SingleParameterAllChannels        // older name: a parameter for the channels of every experiment
        }

        #endregion

        #region private properties

        /// <summary>
        /// Supplies the ID of this set, the analyzer whose results are charted and the experiment
        /// settings used for the X range.
        /// </summary>
        private ControlBase _control;
        /// <summary>
        /// Gives this control's electrodes and, when present, the multi-well grid;
        /// CreateDisplayViewModels checks it for null before use.
        /// </summary>
        private MeaLayout _meaLayout;
        /// <summary>
        /// _updateRequired also starts true, so the first call that gets past the no-change check
        /// in SetResultPresentation builds the collection even if it asks for this default mode.
        /// </summary>
        private enResultPresentation _resultPresentation = enResultPresentation.MetaAllParameterVertical;
        private string _name;
        /// <summary>
        /// _gridRow and _gridColumn place the whole set in an outer grid and are set from
        /// multi-well offsets; _displayRows and _displayColumns size the set's inner grid of
        /// charts.
        /// </summary>
        private int _gridRow;
        private int _gridColumn;
        private int _displayRows;
        private int _displayColumns;
        private bool _isVisible = true;
        /// <summary>
        /// Raised when the presentation mode changes and cleared once CreateDisplayViewModels has
        /// rebuilt the collection; a change of parameter or channel alone keeps the existing
        /// charts.
        /// </summary>
        private bool _updateRequired = true;
        /// <summary>
        /// Parameter shown in the two per-electrode modes. Null matches no case in UpdateRange, so
        /// those charts get no new data and the Y range falls back to 0..12.
        /// </summary>
        private enParameter? _resultParameter;
        /// <summary>
        /// Given to the extra meta chart in SingleParameterAllChannelsPlusMeta so that the label
        /// and range loops can tell it apart from electrode charts, which carry hardware IDs.
        /// </summary>
        private const int MetaDisplayID = -7;
        /// <summary>
        /// Created once and only cleared and refilled, never replaced, so a binding to
        /// ResultsDisplayViewModels stays attached across rebuilds.
        /// </summary>
        private readonly ObservableCollection<ResultsDisplayViewModel> _resultsDisplayViewModels;
        /// <summary>
        /// Electrode shown in SingleChannelAllParameter; SetResultPresentation resets it to -1 in
        /// every other mode.
        /// </summary>
        private int _channelID = -1;

        #endregion

        #region public properties

        /// <summary>
        /// ID of the display. Identical to the ControlBase.ID.
        /// </summary>
        public int ID
        {
            // The set takes the control's ID, which also selects this control's electrodes and its
            // well in a multi-well layout.
            get { return _control.ID; }
        }

        /// <summary>
        /// Visibility of this display.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnChanged(nameof(IsVisible));
                // DisplayVisibility is derived from IsVisible, so its change is raised here too;
                // otherwise bound views would keep the old visibility.
                OnChanged(nameof(DisplayVisibility));
            }
        }

        /// <summary>
        /// Visibility of this display. Use with BoolToVisibilityConverter.
        /// </summary>
        public Visibility DisplayVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so a hidden set also gives up its layout space in
                // WPF.
                if (!IsVisible)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Column-Index of the display (Grid-Column).
        /// </summary>
        public int ColumnIndexDisplaySet
        {
            get { return _gridColumn; }
            set
            {
                // Within this class it is written only by the multi-well step of
                // CreateDisplayViewModels.
                _gridColumn = value;
                OnChanged(nameof(ColumnIndexDisplaySet));
            }
        }

        /// <summary>
        /// Row-Index of the display (Grid-Row).
        /// </summary>
        public int RowIndexDisplaySet
        {
            get { return _gridRow; }
            set
            {
                // Within this class it is written only by the multi-well step of
                // CreateDisplayViewModels.
                _gridRow = value;
                OnChanged(nameof(RowIndexDisplaySet));
            }
        }

        /// <summary>
        /// Number of grid columns for this display (Number of columns for internal Grid).
        /// </summary>
        public int ColumnCountDisplaySet
        {
            get { return _displayColumns; }
            set
            {
                _displayColumns = value;
                OnChanged(nameof(ColumnCountDisplaySet));
                // StarColumns is computed from this count, so its change is raised as well.
                OnChanged(nameof(StarColumns));
            }
        }

        /// <summary>
        /// Number of grid rows for this display (Number of rows for internal Grid).
        /// </summary>
        public int RowCountDisplaySet
        {
            get { return _displayRows; }
            set
            {
                _displayRows = value;
                OnChanged(nameof(RowCountDisplaySet));
                // StarRows is computed from this count, so its change is raised as well.
                OnChanged(nameof(StarRows));
            }
        }

        /// <summary>
        /// Width of the columns in star units for XAML binding.
        /// </summary>
        public string StarColumns
        {
            get
            {
                // Builds a comma-separated list of the indices 0..count-1. A count of 3 gives
                // "0,1,2"; a count of 0 or less, such as -1 after a null layout, gives an empty
                // string.
                string result = string.Empty;
                for (int i = 0; i < ColumnCountDisplaySet; i++)
                {
                    // The first item gets no leading comma; each later item is prefixed with one.
                    result += result == string.Empty ? $"{i}" : $",{i}";
                }
                return result;
            }
        }

        /// <summary>
        /// Height of the rows in star units for XAML binding.
        /// </summary>
        public string StarRows
        {
            get
            {
                // Same construction for rows: the vertical layout with 6 rows gives "0,1,2,3,4,5".
                string result = string.Empty;
                for (int i = 0; i < RowCountDisplaySet; i++)
                {
                    result += result == string.Empty ? $"{i}" : $",{i}";
                }
                return result;
            }
        }

        /// <summary>
        /// All results display view models for this measurement.
        /// </summary>
        public ObservableCollection<ResultsDisplayViewModel> ResultsDisplayViewModels { get { return _resultsDisplayViewModels; } }

        #endregion

        #region ctor

        /// <summary>
        /// Parameterless for designer.
        /// </summary>
        public ResultsDisplaysViewModel() : this(new ControlHeadstage(-1), new MeaLayout()) { }

        /// <summary>
        /// Standard ctor.
        /// </summary>
        /// <param name="control"></param>
        public ResultsDisplaysViewModel(ControlBase control, MeaLayout meaLayout)
        {
            _control = control;
            _meaLayout = meaLayout;
            // Default name from the control ID, for example "Control 3".
            Name = $"Control {control.ID}";
            // The collection starts empty; charts appear only once SetResultPresentation has
            // called CreateDisplayViewModels.
            _resultsDisplayViewModels = new ObservableCollection<ResultsDisplayViewModel>();
            // Each analyzer result event reruns UpdateRange on this instance, refreshing chart
            // data and ranges without rebuilding charts or labels.
            control.Analyzer.EvtResults += ResultsReceived;
        }

        #endregion

        /// <summary>
        /// Updates the result presentation from the settings. 
        /// </summary>
        /// <param name="presentation">Presentation mode</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="channelID">Predefined electrode ID (needed only for main (not-meta) electrodes.</param>
        public void SetResultPresentation(enResultPresentation presentation, enParameter? parameter, int? channelID)
        {
            // A null channelID never equals the stored int, so calls without a channel always run
            // the rest of the method, even when nothing changed.
            if (_resultPresentation == presentation && _resultParameter == parameter && _channelID == channelID)
                return;     // nothing changed

            // The OR keeps a rebuild that is still pending. Only a mode change requests a new one,
            // because parameter and channel changes reuse the same chart grid.
            _updateRequired = _updateRequired || (_resultPresentation != presentation);
            _resultPresentation = presentation;
            _resultParameter = parameter;
            // A missing channel is stored as -1.
            _channelID = channelID.HasValue ? channelID.Value : -1;
            // The channel matters only in SingleChannelAllParameter; in any other mode it is
            // reset, so (MetaAllParameterVertical, null, 12) stores -1.
            if (_channelID != -1 && _resultPresentation != enResultPresentation.SingleChannelAllParameter)
                _channelID = -1;

            if (_updateRequired)
            {
                CreateDisplayViewModels(); // requires re-creating the collection
                _updateRequired = false;
            }

            // Labels run on every accepted call, since a new parameter or channel changes them
            // even when the charts are reused.
            UpdateLabelsAndAxis();
            // UpdateRange runs after the labels and reads the new _resultParameter and _channelID
            // to pick each chart's data.
            UpdateRange();
        }

        #region Display View Model

        /// <summary>
        /// Creates a new collection of result display view models.
        /// </summary>
        private void CreateDisplayViewModels()
        {
            // Emptying the bound collection first makes views drop the charts of the previous mode
            // before the new ones are added.
            ResultsDisplayViewModels.Clear();

            // multi-well configurations: we need this information to position multiple results displays from multiple wells in one common grid
            int highestGridColumn = -1;
            // Both counters start at -1 so that the +1 at the end of a per-electrode case turns a
            // highest index into a count: index 7 becomes 8 columns. With a null layout they stay
            // -1 and become the set's counts.
            int highestGridRow = -1;

            // Each case fills the collection and leaves highestGridColumn and highestGridRow
            // holding the set's column and row counts.
            switch (_resultPresentation)
            {
                case enResultPresentation.SingleParameterAllChannels:
                    #region SingleParameterAllChannels

                    // fast return
                    if (_meaLayout == null) break;

                    // One display per electrode
                    foreach (MeaElectrode electrode in _meaLayout.Electrodes(_control.ID))
                    {
                        // The chart ID is the electrode's hardware ID, which UpdateRange uses to
                        // index the analyzer's channel results and UpdateLabelsAndAxis uses to
                        // build the label; the position is the electrode's layout cell.
                        ResultsDisplayViewModel vm = new ResultsDisplayViewModel(electrode.HardwareID, electrode.GridColumn, electrode.GridRow);
                        ResultsDisplayViewModels.Add(vm);
                        // Track the largest cell indexes to size the grid; the electrodes may come
                        // in any order.
                        if (electrode.GridColumn > highestGridColumn)
                            highestGridColumn = electrode.GridColumn;
                        if (electrode.GridRow > highestGridRow)
                            highestGridRow = electrode.GridRow;
                    }

                    // adjust to number
                    highestGridColumn++;
                    highestGridRow++;

                    #endregion
                    break;

                case enResultPresentation.SingleParameterAllChannelsPlusMeta:
                    #region SingleParameterAllChannelsPlusMeta

                    // fast return
                    if (_meaLayout == null) break;

                    // Same electrode charts as above; the meta chart is appended after the loop.
                    foreach (MeaElectrode electrode in _meaLayout.Electrodes(_control.ID))
                    {
                        ResultsDisplayViewModel vm = new ResultsDisplayViewModel(electrode.HardwareID, electrode.GridColumn, electrode.GridRow);
                        ResultsDisplayViewModels.Add(vm);
                        if (electrode.GridColumn > highestGridColumn)
                            highestGridColumn = electrode.GridColumn;
                        if (electrode.GridRow > highestGridRow)
                            highestGridRow = electrode.GridRow;
                    }

                    // adjust to number
                    highestGridColumn++;
                    highestGridRow++;

                    #endregion

                    // Only runs when at least one electrode was added; an empty electrode list
                    // leaves 0 columns, 0 rows and no meta chart.
                    if (highestGridColumn > 0 && highestGridRow > 0) // something has been added
                    {
                        // The meta chart starts in the first column to the right of the electrodes
                        // and spans the whole electrode block. Example: electrodes in columns 0..3
                        // and rows 0..3 give a meta chart at column 4, row 0, 4 wide and 4 high.
                        ResultsDisplayViewModel viewModel = new ResultsDisplayViewModel(MetaDisplayID, highestGridColumn, 0);
                        viewModel.ColumnSpanSingleDisplay = highestGridColumn;
                        viewModel.RowSpanSingleDisplay = highestGridRow;
                        ResultsDisplayViewModels.Add(viewModel);
                        // Doubling gives the total width of electrode block plus meta block, 8 in
                        // the example; the multi-well step below doubles the widths the same way.
                        highestGridColumn *= 2;
                    }
                    break;

                case enResultPresentation.SingleChannelAllParameter:
                case enResultPresentation.MetaAllParameterHorizontal:
                    #region SingleChannelAllParameter || MetaAllParameterHorizontal

                    // Six parameter charts in 3 columns by 2 rows. In SingleChannelAllParameter
                    // they show one electrode; in MetaAllParameterHorizontal they show the meta
                    // statistics.
                    int columns = 3;
                    int rows = 2;
                    for (int irow = 0; irow < rows; irow++)
                    {
                        for (int icol = 0; icol < columns; icol++)
                        {
                            // The ID is the row-major index row*3+col, so row 1, column 2 gives 5.
                            // UpdateRange casts this ID to enParameter, and UpdateLabelsAndAxis
                            // recomputes the same index from the chart's position.
                            ResultsDisplayViewModel vm = new ResultsDisplayViewModel(irow * columns + icol, icol, irow);
                            ResultsDisplayViewModels.Add(vm);
                        }
                    }
                    // The counts are set directly because this raster has a fixed size.
                    highestGridColumn = columns;
                    highestGridRow = rows;

                    #endregion
                    break;

                case enResultPresentation.MetaAllParameterVertical:
                    #region MetaAllParameterVertical

                    // Six charts stacked in one column; the ID and the row both equal the
                    // parameter index.
                    for (int irow = 0; irow < 6; irow++)
                    {
                        ResultsDisplayViewModel vm = new ResultsDisplayViewModel(irow, 0, irow);
                        ResultsDisplayViewModels.Add(vm);
                    }
                    highestGridColumn = 1;
                    highestGridRow = 6;

                    #endregion
                    break;
            }

            // Setting the counts also raises StarColumns and StarRows, so the inner grid
            // definitions follow the new charts.
            ColumnCountDisplaySet = highestGridColumn;
            RowCountDisplaySet = highestGridRow;

            // multi-well information
            if (_meaLayout?.MultiWellInfo?.MultiwellArrayInfo?.ElectrodeArrayInfos != null)
            {
                // Per column of wells, the widest set width found in it; per row of wells, the
                // tallest height. This set's offsets are sums of these.
                Dictionary<int, int> columnsPerMwColumn = new Dictionary<int, int>();
                Dictionary<int, int> rowsPerMwRow = new Dictionary<int, int>();
                int horizontalArrayOffset, verticalArrayOffset;


                // First pass over every well. It collects width and height in chart cells for the
                // current mode, keeping the maximum when several wells share a grid column or row.
                foreach (ElectrodeArrayInfo arrayInfo in _meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    switch (_resultPresentation)
                    {
                        // Width and height are the well's own display grid size, because its
                        // electrode charts fill that grid.
                        case enResultPresentation.SingleParameterAllChannels:
                            #region enResultPresentation.SingleParameterAllChannels

                            // Columns and rows in that array. No display of the "meta results" in-place.
                            if (!columnsPerMwColumn.ContainsKey(arrayInfo.ArrayGridColumn))
                                columnsPerMwColumn.Add(arrayInfo.ArrayGridColumn, arrayInfo.DisplayGridColumns);
                            else if (arrayInfo.DisplayGridColumns > columnsPerMwColumn[arrayInfo.ArrayGridColumn])
                                columnsPerMwColumn[arrayInfo.ArrayGridColumn] = arrayInfo.DisplayGridColumns;
                            if (!rowsPerMwRow.ContainsKey(arrayInfo.ArrayGridRow))
                                rowsPerMwRow.Add(arrayInfo.ArrayGridRow, arrayInfo.DisplayGridRows);
                            else if (arrayInfo.DisplayGridRows > rowsPerMwRow[arrayInfo.ArrayGridRow])
                                rowsPerMwRow[arrayInfo.ArrayGridRow] = arrayInfo.DisplayGridRows;
                            #endregion
                            break;

                        // The meta block doubles each well's width, matching the doubled column
                        // count above; heights are unchanged. A 4-column well takes 8 columns.
                        case enResultPresentation.SingleParameterAllChannelsPlusMeta:
                            #region enResultPresentation.SingleParameterAllChannelsPlusMeta
                            // Columns and rows in that array. The "meta results" add one column to the layout
                            if (!columnsPerMwColumn.ContainsKey(arrayInfo.ArrayGridColumn))
                                columnsPerMwColumn.Add(arrayInfo.ArrayGridColumn, arrayInfo.DisplayGridColumns * 2);
                            else if (arrayInfo.DisplayGridColumns * 2 > columnsPerMwColumn[arrayInfo.ArrayGridColumn])
                                columnsPerMwColumn[arrayInfo.ArrayGridColumn] = arrayInfo.DisplayGridColumns * 2;
                            if (!rowsPerMwRow.ContainsKey(arrayInfo.ArrayGridRow))
                                rowsPerMwRow.Add(arrayInfo.ArrayGridRow, arrayInfo.DisplayGridRows);
                            else if (arrayInfo.DisplayGridRows > rowsPerMwRow[arrayInfo.ArrayGridRow])
                                rowsPerMwRow[arrayInfo.ArrayGridRow] = arrayInfo.DisplayGridRows;
                            #endregion 
                            break;

                        // Fixed 3x2 raster per well, matching the parameter grid built above; the
                        // column value ends up 3 and the row value 2 on every path.
                        case enResultPresentation.MetaAllParameterHorizontal:
                        case enResultPresentation.SingleChannelAllParameter:
                            #region enResultPresentation.MetaAllParameterHorizontal || enResultPresentation.SingleChannelAllParameter

                            if (!columnsPerMwColumn.ContainsKey(arrayInfo.ArrayGridColumn))
                                columnsPerMwColumn.Add(arrayInfo.ArrayGridColumn, 3);
                            else
                                columnsPerMwColumn[arrayInfo.ArrayGridColumn] = 3;
                            if (!rowsPerMwRow.ContainsKey(arrayInfo.ArrayGridRow))
                                rowsPerMwRow.Add(arrayInfo.ArrayGridRow, 2);
                            else if (arrayInfo.DisplayGridRows > rowsPerMwRow[arrayInfo.ArrayGridRow])
                                rowsPerMwRow[arrayInfo.ArrayGridRow] = 2;
                            #endregion
                            break;

                        // Fixed one column and six rows per well, as in the vertical layout above;
                        // the values end up 1 and 6 on every path.
                        case enResultPresentation.MetaAllParameterVertical:
                            #region enResultPresentation.MetaAllParameterVertical
                            if (!columnsPerMwColumn.ContainsKey(arrayInfo.ArrayGridColumn))
                                columnsPerMwColumn.Add(arrayInfo.ArrayGridColumn, 1);
                            else
                                columnsPerMwColumn[arrayInfo.ArrayGridColumn] = 1;
                            if (!rowsPerMwRow.ContainsKey(arrayInfo.ArrayGridRow))
                                rowsPerMwRow.Add(arrayInfo.ArrayGridRow, 6);
                            else if (arrayInfo.DisplayGridRows > rowsPerMwRow[arrayInfo.ArrayGridRow])
                                rowsPerMwRow[arrayInfo.ArrayGridRow] = 6;
                            #endregion
                            break;
                    }
                }

                // position of this display
                horizontalArrayOffset = 0;
                verticalArrayOffset = 0;
                // Second pass: find the well whose ArrayIndex equals the control ID, then sum the
                // widths of all well columns left of it and the heights of all well rows above it.
                // Example: wells in grid columns 0, 1 and 2, each 8 wide in the meta layout, put
                // the well in column 2 at offset 16.
                foreach (ElectrodeArrayInfo arrayInfo in _meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    if (arrayInfo.ArrayIndex == _control.ID)
                    {
                        // Dictionary order does not matter, because only a sum over the smaller
                        // keys is taken.
                        foreach (KeyValuePair<int, int> columnCount in columnsPerMwColumn)
                        {
                            if (columnCount.Key < arrayInfo.ArrayGridColumn)
                                horizontalArrayOffset += columnCount.Value;
                        }
                        foreach (KeyValuePair<int, int> rowCount in rowsPerMwRow)
                        {
                            if (rowCount.Key < arrayInfo.ArrayGridRow)
                                verticalArrayOffset += rowCount.Value;
                        }
                        // Only the first well that matches is used.
                        break;
                    }
                }
                // If no well matches the control ID, the set is placed at 0, 0. Without multi-well
                // information these indexes are not touched here.
                ColumnIndexDisplaySet = horizontalArrayOffset;
                RowIndexDisplaySet = verticalArrayOffset;
            }
        }

        /// <summary>
        /// Update labels of the ResultDisplayViewModels.
        /// </summary>
        private void UpdateLabelsAndAxis()
        {
            // Sets Label and YAxisDescription of each chart for the current mode. It reads the IDs
            // and positions given by CreateDisplayViewModels, so it must run after it.
            switch (_resultPresentation)
            {
                case enResultPresentation.SingleParameterAllChannels:
                    #region SingleParameterAllChannels
                    // In this mode every chart is an electrode chart and gets the layout's label
                    // for its hardware ID.
                    foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    {
                        if (viewModel.ID != MetaDisplayID)
                        {
                            viewModel.Label = Nomenclature.CreateElectrodeLabel(_meaLayout, viewModel.ID);
                        }
                        else if (_resultPresentation == enResultPresentation.SingleParameterAllChannelsPlusMeta)
                        {
                            string cid = "";
                            if (_control is ControlHeadstage)
                                cid = ((ControlHeadstage)_control).HeadstageInfo.Label + " ";
                            viewModel.Label = cid + Analysis.Results.GetResultLabel(null, true);
                        }
                        // CommonYAxisLabels is true for this mode, so every chart gets an empty
                        // Y-axis text.
                        if (CommonYAxisLabels(_resultPresentation))
                        {
                            viewModel.YAxisDescription = "";
                        }
                        else
                        {
                            viewModel.YAxisDescription = GetYAxisDescription(_resultParameter);
                        }
                    }
                    #endregion
                    break;

                case enResultPresentation.SingleParameterAllChannelsPlusMeta:
                    #region enResultPresentation.SingleParameterAllChannelsPlusMeta
                    // Electrode charts get their electrode label. The meta chart, found by
                    // MetaDisplayID, gets the headstage label when the control is a
                    // ControlHeadstage, followed by the result label for no specific parameter.
                    foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    {
                        if (viewModel.ID != MetaDisplayID)
                        {
                            viewModel.Label = Nomenclature.CreateElectrodeLabel(_meaLayout, viewModel.ID);
                        }
                        else if (_resultPresentation == enResultPresentation.SingleParameterAllChannelsPlusMeta)
                        {
                            string cid = "";
                            // Only headstage controls add a prefix; the trailing space separates
                            // it from the result label.
                            if (_control is ControlHeadstage)
                                cid = ((ControlHeadstage)_control).HeadstageInfo.Label + " ";
                            viewModel.Label = cid + Analysis.Results.GetResultLabel(null, true);
                        }
                        // True for this mode as well, so all charts, the meta chart included, get
                        // an empty Y-axis text.
                        if (CommonYAxisLabels(_resultPresentation))
                        {
                            viewModel.YAxisDescription = "";
                        }
                        else
                        {
                            viewModel.YAxisDescription = GetYAxisDescription(_resultParameter);
                        }
                    }
                    #endregion
                    break;
                case enResultPresentation.SingleChannelAllParameter:
                    #region enResultPresentation.SingleChannelAllParameter
                    // ColumnCountDisplaySet is 3 in this mode, so the index computed below equals
                    // the ID the chart was created with: row 1, column 1 gives 4.
                    foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    {
                        // Row-major index. This converts the row and column index to the single-dimensional index numeber representing the corresponding parameter.
                        int parameter = viewModel.RowIndexSingleDisplay * ColumnCountDisplaySet + viewModel.ColumnIndexSingleDisplay;
                        // All six charts show the same electrode, so each label is the electrode
                        // label for _channelID followed by the parameter name.
                        viewModel.Label = Nomenclature.CreateElectrodeLabel(_meaLayout, _channelID) + " " + Analysis.Results.GetResultLabel((enParameter)parameter, false);
                        // CommonYAxisLabels is false here, so each chart gets its own parameter's
                        // axis text with its unit.
                        if (CommonYAxisLabels(_resultPresentation))
                        {
                            viewModel.YAxisDescription = "";
                        }
                        else
                        {
                            viewModel.YAxisDescription = GetYAxisDescription((enParameter)parameter);
                        }
                    }
                    #endregion
                    break;

                case enResultPresentation.MetaAllParameterHorizontal:
                    #region enResultPresentation.MetaAllParameterHorizontal
                    foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    {
                        // Same row-major index as in the single-channel case, with 3 columns; the
                        // label is the parameter's meta label.
                        int i = viewModel.RowIndexSingleDisplay * ColumnCountDisplaySet + viewModel.ColumnIndexSingleDisplay;
                        viewModel.Label = Analysis.Results.GetResultLabel((enParameter)i, true);
                        if (CommonYAxisLabels(_resultPresentation))
                        {
                            viewModel.YAxisDescription = "";
                        }
                        else
                        {
                            viewModel.YAxisDescription = GetYAxisDescription((enParameter)i);
                        }
                    }
                    #endregion
                    break;

                case enResultPresentation.MetaAllParameterVertical:
                    #region enResultPresentation.MetaAllParameterVertical
                    foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    {
                        // In the vertical layout the row alone is the parameter index, since there
                        // is only one column.
                        int i = viewModel.RowIndexSingleDisplay;
                        string cid = "";
                        // Headstage controls prefix their label; other controls get none.
                        if (_control is ControlHeadstage)
                            cid = ((ControlHeadstage)_control).HeadstageInfo.Label + " ";
                        viewModel.Label = cid + Analysis.Results.GetResultLabel((enParameter)i, true);
                        if (CommonYAxisLabels(_resultPresentation))
                        {
                            viewModel.YAxisDescription = "";
                        }
                        else
                        {
                            viewModel.YAxisDescription = GetYAxisDescription((enParameter)i);
                        }
                    }

                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Returns whether the Y-axis labels are common to all electrodes.
        /// </summary>
        /// <param name="resultPresentation"></param>
        /// <returns></returns>
        public static bool CommonYAxisLabels(enResultPresentation resultPresentation)
        {
            // True for the two per-electrode modes, where all charts show one parameter on one
            // shared Y range. The per-parameter modes show a different quantity in each chart and
            // need their own axis text.
            return resultPresentation == enResultPresentation.SingleParameterAllChannels ||
                resultPresentation == enResultPresentation.SingleParameterAllChannelsPlusMeta;
        }

        /// <summary>
        /// Returns the Y-axis label for a given parameter. 
        /// </summary>
        /// <param name="parameter">Parameter to show.</param>
        public static string GetYAxisDescription(enParameter? parameter)
        {
            // Counts get the bare result label, FOPP a percent unit (UpdateRange scales it by
            // 100), and burst duration and inter-burst interval a millisecond unit. Null or any
            // other parameter gives "[N/A]".
            switch (parameter)
            {
                case enParameter.BurstCount:
                case enParameter.SpikeCount:
                case enParameter.SpikesPerBurst:
                    return Analysis.Results.GetResultLabel(parameter, false);
                case enParameter.FOPP:
                    return Analysis.Results.GetResultLabel(parameter, false) + " [%]";
                case enParameter.BurstDuration:
                    return Analysis.Results.GetResultLabel(parameter, false) + " [ms]";
                case enParameter.InterBurstInterval:
                    return Analysis.Results.GetResultLabel(parameter, false) + " [ms]";
            }
            return "[N/A]";
        }

        /// <summary>
        /// Sets Y axis ranges and X axis ranges for all displays.
        /// </summary>
        private void UpdateRange()
        {
            // Initialize minimum and maximum to extrema. 
            double yMinimum = double.MaxValue;
            double yMaximum = double.MinValue;
            // One multiplier serves the pooled Y range of the per-electrode modes. All charts
            // there share _resultParameter, so whichever branch set it last leaves the right value
            // for the scaling after the loop.
            double yMultiplier = 1.0;
            // X padding is 5% of the series count on each side; Y padding is 20% of the data span,
            // but at least 0.2 in display units.
            double xRelativePadding = 0.05;
            double yRelativePadding = 0.2;

            // First pass: give each chart its data and collect Y limits. Limits are pooled across
            // charts in the per-electrode modes and kept per chart in the other modes.
            foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
            {
                #region Core stat loop

                // Electrode and parameter charts are handled here; the meta chart is handled in
                // the else branch.
                if (viewModel.ID != MetaDisplayID)
                {
                    switch (_resultPresentation)
                    {
                        case enResultPresentation.SingleParameterAllChannels:
                        case enResultPresentation.SingleParameterAllChannelsPlusMeta:
                            #region SingleParameterAllChannels || SingleParameterAllChannelsPlusMeta

                            // Each case reads this electrode's per-measurement series by hardware
                            // ID, passes it to the chart with a display multiplier (100 for FOPP,
                            // 1e-6 for the two interval parameters) and widens the pooled raw
                            // limits. A null parameter matches no case.
                            switch (_resultParameter)
                            {
                                case enParameter.SpikeCount:
                                    Dictionary<int, int> spikesPerMeasurement = _control.Analyzer.Results.Channels[viewModel.ID].SpikeCountPerMeasurement;
                                    yMultiplier = 1;
                                    viewModel.SetResults(spikesPerMeasurement, yMultiplier, true);
                                    // Limits are collected unscaled; the multiplier is applied
                                    // once after the loop.
                                    CheckLimits(ref yMinimum, ref yMaximum, spikesPerMeasurement);
                                    break;
                                case enParameter.BurstCount:
                                    Dictionary<int, double> burstsPerMeasurement = _control.Analyzer.Results.Channels[viewModel.ID].BurstCountPerMeasurement;
                                    yMultiplier = 1;
                                    viewModel.SetResults(burstsPerMeasurement, yMultiplier, true);
                                    CheckLimits(ref yMinimum, ref yMaximum, burstsPerMeasurement);
                                    break;
                                case enParameter.FOPP:
                                    Dictionary<int, double> foppPerMeasurement = _control.Analyzer.Results.Channels[viewModel.ID].FoppPerMeasurement;
                                    yMultiplier = 100;
                                    viewModel.SetResults(foppPerMeasurement, yMultiplier, true);
                                    CheckLimits(ref yMinimum, ref yMaximum, foppPerMeasurement);
                                    break;
                                case enParameter.BurstDuration:
                                    // Statistics entries contribute their Minimum and Maximum, so
                                    // the range covers the spread within each measurement.
                                    Dictionary<int, DescriptiveStatistics> burstDuration = _control.Analyzer.Results.Channels[viewModel.ID].BurstDurationStatisticsPerMeasurement;
                                    yMultiplier = 1e-6;
                                    viewModel.SetResults(burstDuration, yMultiplier, true);
                                    CheckLimits(ref yMinimum, ref yMaximum, burstDuration);
                                    break;
                                case enParameter.InterBurstInterval:
                                    Dictionary<int, DescriptiveStatistics> interBurstInterval = _control.Analyzer.Results.Channels[viewModel.ID].InterBurstIntervalStatisticsPerMeasurement;
                                    yMultiplier = 1e-6;
                                    viewModel.SetResults(interBurstInterval, yMultiplier, true);
                                    CheckLimits(ref yMinimum, ref yMaximum, interBurstInterval);
                                    break;
                                case enParameter.SpikesPerBurst:
                                    Dictionary<int, DescriptiveStatistics> spikesPerBurst = _control.Analyzer.Results.Channels[viewModel.ID].SpikesPerBurstStatisticsPerMeasurement;
                                    yMultiplier = 1;
                                    viewModel.SetResults(spikesPerBurst, yMultiplier, true);
                                    CheckLimits(ref yMinimum, ref yMaximum, spikesPerBurst);
                                    break;
                            }

                            #endregion
                            break;

                        case enResultPresentation.SingleChannelAllParameter:
                            #region enResultPresentation.SingleChannelAllParameter
                            // The chart ID is the parameter index from the 3x2 raster, so it
                            // selects what this chart shows.
                            enParameter? parameter = (enParameter?)viewModel.ID;
                            // All six charts read the results of the same electrode.
                            int channel = _channelID;
                            // Per-chart limits start at the extremes so that an empty series can
                            // be detected below.
                            double localYMin = double.MaxValue;
                            double localYMax = double.MinValue;
                            yMultiplier = 1;

                            if (parameter.HasValue) // always
                            {
                                switch (parameter)
                                {
                                    #region switch parameter
                                    case enParameter.SpikeCount:
                                        Dictionary<int, int> spikesPerMeasurement = _control.Analyzer.Results.Channels[channel].SpikeCountPerMeasurement;
                                        yMultiplier = 1;

                                        viewModel.SetResults(_control.Analyzer.Results.Channels[channel].SpikeCountPerMeasurement, yMultiplier, true);
                                        // LINQ Min and Max throw on an empty sequence, so they run
                                        // only when the series has entries.
                                        if (spikesPerMeasurement.Count > 0)
                                        {
                                            localYMin = spikesPerMeasurement.Values.Min();
                                            localYMax = spikesPerMeasurement.Values.Max();
                                        }

                                        break;
                                    case enParameter.BurstCount:
                                        Dictionary<int, double> burstsPerMeasurement = _control.Analyzer.Results.Channels[channel].BurstCountPerMeasurement;
                                        yMultiplier = 1;

                                        viewModel.SetResults(burstsPerMeasurement, yMultiplier, true);
                                        if (burstsPerMeasurement.Count > 0)
                                        {
                                            localYMin = burstsPerMeasurement.Values.Min();
                                            localYMax = burstsPerMeasurement.Values.Max();
                                        }
                                        break;
                                    case enParameter.FOPP:
                                        Dictionary<int, double> foppPerMeasurement = _control.Analyzer.Results.Channels[channel].FoppPerMeasurement;
                                        yMultiplier = 100;

                                        viewModel.SetResults(foppPerMeasurement, yMultiplier, true);
                                        if (foppPerMeasurement.Count > 0)
                                        {
                                            localYMin = foppPerMeasurement.Values.Min();
                                            localYMax = foppPerMeasurement.Values.Max();
                                        }

                                        break;
                                    case enParameter.BurstDuration:
                                        Dictionary<int, DescriptiveStatistics> burstDuration = _control.Analyzer.Results.Channels[channel].BurstDurationStatisticsPerMeasurement;
                                        yMultiplier = 1e-6;

                                        viewModel.SetResults(burstDuration, yMultiplier, true);
                                        // Statistics entries contribute their own Minimum and
                                        // Maximum; an empty dictionary leaves the extremes
                                        // untouched.
                                        foreach (DescriptiveStatistics stat in burstDuration.Values)
                                        {
                                            if (stat.Maximum > localYMax)
                                                localYMax = stat.Maximum;
                                            if (stat.Minimum < localYMin)
                                                localYMin = stat.Minimum;
                                        }

                                        break;
                                    case enParameter.InterBurstInterval:
                                        Dictionary<int, DescriptiveStatistics> interBurstInterval = _control.Analyzer.Results.Channels[channel].InterBurstIntervalStatisticsPerMeasurement;
                                        yMultiplier = 1e-6;

                                        viewModel.SetResults(interBurstInterval, yMultiplier, true);
                                        foreach (DescriptiveStatistics stat in interBurstInterval.Values)
                                        {
                                            if (stat.Maximum > localYMax)
                                                localYMax = stat.Maximum;
                                            if (stat.Minimum < localYMin)
                                                localYMin = stat.Minimum;
                                        }

                                        break;
                                    case enParameter.SpikesPerBurst:
                                        Dictionary<int, DescriptiveStatistics> spikesPerBurst = _control.Analyzer.Results.Channels[channel].SpikesPerBurstStatisticsPerMeasurement;
                                        yMultiplier = 1;

                                        viewModel.SetResults(spikesPerBurst, yMultiplier, true);
                                        foreach (DescriptiveStatistics stat in spikesPerBurst.Values)
                                        {
                                            if (stat.Maximum > localYMax)
                                                localYMax = stat.Maximum;
                                            if (stat.Minimum < localYMin)
                                                localYMin = stat.Minimum;
                                        }

                                        break;
                                        #endregion

                                }

                            }

                            // Both limits move only when data exists, and they are then scaled
                            // into display units; otherwise the chart falls back to 0..10.
                            if (localYMax > double.MinValue && localYMin < double.MaxValue)
                            {
                                localYMin = localYMin * yMultiplier;
                                localYMax = localYMax * yMultiplier;
                            }
                            else
                            {
                                localYMin = 0;
                                localYMax = 10;
                            }

                            // Padding is 20% of the scaled span and at least 0.2. Example: FOPP
                            // raw 0.1..0.5 times 100 gives 10..50, a span of 40, padding 8 and a
                            // range of 2..58.
                            double localYRelativePadding = Math.Max(yRelativePadding, (localYMax - localYMin) * yRelativePadding);
                            // The lower bound never drops below 0: limits 1..3 give padding 0.4
                            // and a range of 0.6..3.4, and the 0..10 fallback gives padding 2 and
                            // a range of 0..12.
                            viewModel.YVisibleRange = new SciChart.Data.Model.DoubleRange(Math.Max(0.0, localYMin - localYRelativePadding), localYMax + localYRelativePadding);

                            #endregion
                            break;
                        case enResultPresentation.MetaAllParameterHorizontal:
                        case enResultPresentation.MetaAllParameterVertical:
                            #region enResultPresentation.MetaAllParameterHorizontal || enResultPresentation.MetaAllParameterVertical

                            // Meta charts use their ID as the parameter, and the multiplier
                            // follows the same rule as in the per-electrode modes.
                            yMultiplier = 1;

                            switch ((enParameter?)viewModel.ID)
                            {
                                case enParameter.FOPP:
                                    yMultiplier = 100;
                                    break;
                                case enParameter.InterBurstInterval:
                                case enParameter.BurstDuration:
                                    yMultiplier = 1e-6;
                                    break;
                            }
                            // The meta statistics for this chart's parameter come from the
                            // analyzer's results.
                            Dictionary<int, DescriptiveStatistics> metaDictionary = _control.Analyzer.Results.SelectFromMeta((enParameter)viewModel.ID);
                            viewModel.SetResults(metaDictionary, yMultiplier, true);

                            // These locals are declared in the SingleChannelAllParameter section.
                            // C# scopes them to the whole switch block, but their initializers do
                            // not run in this section, so they are reset here.
                            localYMin = double.MaxValue;
                            localYMax = double.MinValue;
                            foreach (DescriptiveStatistics stat in metaDictionary.Values)
                            {
                                if (stat.Maximum > localYMax)
                                    localYMax = stat.Maximum;
                                if (stat.Minimum < localYMin)
                                    localYMin = stat.Minimum;
                            }

                            if (localYMax > double.MinValue && localYMin < double.MaxValue)
                            {
                                localYMin = localYMin * yMultiplier;
                                localYMax = localYMax * yMultiplier;
                            }
                            else
                            {
                                localYMin = 0;
                                localYMax = 10;
                            }
                            // localYRelativePadding is also the variable declared in the section
                            // above, assigned here; the range rule matches the single-channel
                            // case.
                            localYRelativePadding = Math.Max(yRelativePadding, (localYMax - localYMin) * yRelativePadding);
                            viewModel.YVisibleRange = new SciChart.Data.Model.DoubleRange(Math.Max(0.0, localYMin - localYRelativePadding), localYMax + localYRelativePadding);
                            #endregion
                            break;
                    }
                }
                else if (_resultPresentation == enResultPresentation.SingleParameterAllChannelsPlusMeta && _resultParameter != null)
                {
                    #region Meta graph

                    // The meta chart of SingleParameterAllChannelsPlusMeta shows the meta
                    // statistics of the selected parameter. It feeds the pooled limits, so it
                    // shares the common Y range with the electrode charts; with no parameter
                    // selected it is skipped.
                    yMultiplier = 1;
                    switch ((enParameter?)_resultParameter)
                    {
                        case enParameter.FOPP:
                            yMultiplier = 100;
                            break;
                        case enParameter.InterBurstInterval:
                        case enParameter.BurstDuration:
                            yMultiplier = 1e-6;
                            break;
                    }
                    Dictionary<int, DescriptiveStatistics> metaDictionary = _control.Analyzer.Results.SelectFromMeta((enParameter)_resultParameter);
                    viewModel.SetResults(metaDictionary, yMultiplier, true);
                    CheckLimits(ref yMinimum, ref yMaximum, metaDictionary);

                    #endregion
                }

                #endregion
            }

            // experiment duration
            int preDefinedSeriesCount = _control.Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Predefined ? _control.Settings.PredefinedSeries.Count : _control.Analyzer.Results.MetaPerMeasurement.Count;
            // The X axis spans series 1..N. N is the predefined series count in predefined mode
            // and otherwise the number of measurements with meta results; it is at least 1, so an
            // empty experiment still gets a valid range.
            int xMaximum = Math.Max(1, preDefinedSeriesCount);
            // Example: 20 series give padding 1.0 and a range of 0..21; 0 series give N = 1 and a
            // range of 0.95..1.05.
            double xPadding = xMaximum * xRelativePadding;
            foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
            {
                // Every chart, the meta chart included, gets the same X range.
                viewModel.XVisibleRange = new SciChart.Data.Model.DoubleRange(1 - xPadding, xMaximum + xPadding);
            }
            // Only the per-electrode modes share one Y range; the other modes set theirs per chart
            // in the loop above.
            if (_resultPresentation == enResultPresentation.SingleParameterAllChannels ||
               _resultPresentation == enResultPresentation.SingleParameterAllChannelsPlusMeta)
            {
                // Y-measurement range is compared to the full visible range of the whole measurement, not to the optimized visible range of
                // a single parameter per experiment (see XVisibleRange in above loop)
                if (yMaximum > double.MinValue && yMinimum < double.MaxValue)
                {
                    // Pooled raw limits are scaled with the multiplier left by the loop. Example:
                    // pooled spike counts 2..12 give padding 2 and a range of 0..14.
                    yMinimum = yMinimum * yMultiplier;
                    yMaximum = yMaximum * yMultiplier;
                }
                else
                {
                    // No limits were found, for example with no data or a null parameter; with
                    // padding 2 this gives 0..12.
                    yMinimum = 0;
                    yMaximum = 10;
                }
                double yPadding = Math.Max(yRelativePadding, (yMaximum - yMinimum) * yRelativePadding);
                // Applied to every chart including the meta chart, so all plots of the set use the
                // same scale.
                foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
                    viewModel.YVisibleRange = new SciChart.Data.Model.DoubleRange(Math.Max(0.0, yMinimum - yPadding), yMaximum + yPadding);
            }
        }

        /// <summary>
        /// Helper to calculate limits.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="dictionary"></param>
        private void CheckLimits(ref double min, ref double max, Dictionary<int, DescriptiveStatistics> dictionary)
        {
            // Widens min and max with each entry's Minimum and Maximum. An empty dictionary leaves
            // them unchanged, which callers detect by the untouched extremes.
            foreach (var stat in dictionary.Values)
            {
                if (stat.Maximum > max)
                    max = stat.Maximum;
                if (stat.Minimum < min)
                    min = stat.Minimum;
            }
        }

        /// <summary>
        /// Helper to calculate limits.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="dictionary"></param>
        private void CheckLimits(ref double min, ref double max, Dictionary<int, double> dictionary)
        {
            // Widens min and max with each value; an empty dictionary leaves them unchanged.
            foreach (double value in dictionary.Values)
            {
                if (value > max)
                    max = value;
                if (value < min)
                    min = value;
            }
        }

        /// <summary>
        /// Helper to calculate limits.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="dictionary"></param>
        private void CheckLimits(ref double min, ref double max, Dictionary<int, int> dictionary)
        {
            // Copies the integer series into a double dictionary and reuses the double overload;
            // the keys come from a dictionary, so Add never meets a duplicate.
            Dictionary<int, double> convert = new Dictionary<int, double>();
            foreach (KeyValuePair<int, int> kvp in dictionary)
            {
                convert.Add(kvp.Key, kvp.Value);
            }
            CheckLimits(ref min, ref max, convert);
        }
        /// <summary>
        /// Event handler for results.
        /// </summary>
        /// <param name="e"></param>
        private void ResultsReceived(ResultsEventArgs e)
        {
            // New analyzer results change only data and ranges, so charts and labels are kept and
            // UpdateRange reloads every chart from the analyzer.
            UpdateRange();
        }

        #endregion

        /// <summary>
        /// Clears all shown data.
        /// </summary>
        public void ClearDisplays()
        {
            // Clears each chart's data while the charts, labels and ranges stay; the next
            // UpdateRange, run for example by a results event, refills them.
            foreach (ResultsDisplayViewModel viewModel in ResultsDisplayViewModels)
            {
                viewModel.ClearDisplay();
            }
        }
    }
}
