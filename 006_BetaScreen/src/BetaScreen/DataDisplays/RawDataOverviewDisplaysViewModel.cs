using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using Branelor.DataStream;
using BetaScreen.Analysis;
using System.Windows;

namespace BetaScreen.DataDisplays
{
    public class RawDataOverviewDisplaysViewModel : WpfTools.MVVM.ViewModelBase
    {

        private string name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                OnChanged("Name");
            }
        }

        /// <summary>
        /// Backing field read and written by RowIndexDisplaySet.
        /// </summary>
        private int rowIndexDisplaySet;
        /// <summary>
        /// Gets or sets the column index display set. This is the column index of the Trace Viewer Grid the displays of this DisplaySet will be put into.
        /// </summary>
        public int ColumnIndexDisplaySet
        {
            get { return this.columnIndexDisplaySet; }
            set
            {
                this.columnIndexDisplaySet = value;
                OnChanged("ColumnIndexDisplaySet");
            }
        }

        /// <summary>
        /// Backing field read and written by RowCountDisplaySet.
        /// </summary>
        private int rowCountDisplaySet;
        /// <summary>
        /// Gets or sets the row index display set. This is the row index of the Trace Viewer Grid the displays of this DisplaySet will be put into.
        /// </summary>
        public int RowIndexDisplaySet
        {
            get { return this.rowIndexDisplaySet; }
            set
            {
                this.rowIndexDisplaySet = value;
                OnChanged("RowIndexDisplaySet");
            }
        }

        /// <summary>
        /// Backing field read and written by ColumnIndexDisplaySet.
        /// </summary>
        private int columnIndexDisplaySet;
        private int columnCountDisplaySet;
        private readonly int id;
        private string xAxisDescription;
        /// <summary>
        /// 5,000,000 µs is a 5 s visible window until XVisibleIntervalInMicroSeconds is set.
        /// </summary>
        private long xVisibleIntervalInMicroSeconds = 5000000;
        private long explorerXVisibleIntervalOffsetInMicroSeconds;
        private string yAxisDescription;
        /// <summary>
        /// Gets that id of the MeaArray this set of displays are for.
        /// </summary>
        public int ID
        {
            get { return this.id; }
        }


        private bool isVisible = true;
        /// <summary>
        /// Gets or sets the visibility of the array display set.
        /// </summary>
        public bool IsVisible
        {
            get { return this.isVisible; }
            set
            {
                this.isVisible = value;
                OnChanged("IsVisible");
                // DisplayVisibility is computed from IsVisible and has no setter of its own, so
                // its change must be raised here to reach bindings.
                OnChanged("DisplayVisibility");
            }
        }


        /// <summary>
        /// Gets the Visibility of the whole display dependend on the IsVisible property.
        /// </summary>
        public System.Windows.Visibility DisplayVisibility
        {
            get
            {
                return this.IsVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the row count.
        /// </summary>
        public int RowCountDisplaySet
        {
            get
            {
                return this.rowCountDisplaySet;
            }
            set
            {
                this.rowCountDisplaySet = value;
                OnChanged("RowCountDisplaySet");
                // StarRows is computed from this count, so bindings to it are refreshed together
                // with the count.
                OnChanged("StarRows");
            }
        }

        /// <summary>
        /// Gets corresponding count of star properties that is used in the Arraydisplays UserControl to arrange the child controls.
        /// </summary>
        public string StarRows
        {
            get
            {
                // Builds a comma-separated list of indices, for example "0,1,2" for a count of 3.
                // A count of 0 or less yields an empty string. The comma is only added once
                // something has already been written, so there is no leading separator.
                string columns = string.Empty;
                for (int i = 0; i < RowCountDisplaySet; i++)
                {
                    if (columns != string.Empty)
                    {
                        columns = columns + ",";
                    }
                    columns = columns + i;
                }
                return columns;
            }

        }

        /// <summary>
        /// Gets or sets the column count.
        /// </summary>
        public int ColumnCountDisplaySet
        {
            get
            {
                return columnCountDisplaySet;
            }
            set
            {
                this.columnCountDisplaySet = value;
                OnChanged("ColumnCountDisplaySet");
                // StarColumns is computed from this count, so bindings to it are refreshed
                // together with the count.
                OnChanged("StarColumns");
            }
        }

        /// <summary>
        /// Gets corresponding count of star properties that is used in the Arraydisplays UserControl to arrange the child controls.
        /// </summary>
        public string StarColumns
        {
            get
            {
                // Same scheme as StarRows, but driven by ColumnCountDisplaySet. A count of 2
                // yields "0,1".
                string columns = string.Empty;
                for (int i = 0; i < ColumnCountDisplaySet; i++)
                {
                    if (columns != string.Empty)
                    {
                        columns = columns + ",";
                    }
                    columns = columns + i;
                }
                return columns;
            }

        }

        /// <summary>
        /// Gets or sets the xAxisLabelprovider used for formatting the visible ranges of time values.
        /// </summary>
        private ILabelProvider xAxisLabelProvider = new TimeAxisLabelFormatter();
        public ILabelProvider XAxisLabelProvider
        {
            get { return this.xAxisLabelProvider; }
            set
            {
                if (this.xAxisLabelProvider != value)
                {
                    this.xAxisLabelProvider = value;
                    this.OnChanged("xAxisLabelProvider");
                }
            }
        }

        /// <summary>
        /// Gets or sets the descriptive string of the xAxis.
        /// </summary>
        public string XAxisDescription
        {
            get { return this.xAxisDescription; }
            set
            {
                // Like the other axis setters, this one pushes the new value to every existing
                // child only when it actually differs. Assigning the same value again neither
                // touches the children nor raises a change.
                if (this.xAxisDescription != value)
                {
                    this.xAxisDescription = value;
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.XAxisDescription = value;
                    }
                    this.OnChanged("xAxisDescription");
                }
            }
        }

        /// <summary>
        /// Gets or sets the visible range on the x axis in µs.
        /// </summary>
        public long XVisibleIntervalInMicroSeconds
        {
            get { return this.xVisibleIntervalInMicroSeconds; }
            set
            {
                if (this.xVisibleIntervalInMicroSeconds != value)
                {
                    this.xVisibleIntervalInMicroSeconds = value;
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.XVisibleIntervalInMicroSeconds = value;
                    }
                    this.OnChanged("XVisibleIntervalInMicroSeconds");
                }
            }
        }

        /// <summary>
        /// Gets or sets the offset of the visible x axis range in order to allow scrolling in the Experiment Explorer.
        /// </summary>
        public long ExplorerXVisibleIntervalOffsetInMicroSeconds
        {
            get { return this.explorerXVisibleIntervalOffsetInMicroSeconds; }
            set
            {
                if (this.explorerXVisibleIntervalOffsetInMicroSeconds != value)
                {
                    this.explorerXVisibleIntervalOffsetInMicroSeconds = value;
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.ExplorerXVisibleIntervalOffsetInMicroSeconds = value;
                    }
                    this.OnChanged("ExplorerXVisibleIntervalOffsetInMicroSeconds");
                }
            }
        }

        /// <summary>
        /// Gets or sets the LabelProvider for the y axis.
        /// </summary>
        private ILabelProvider yAxisLabelProvider = new VoltageAxisLabelFormatter(new VoltageResolutionInterval(500000));
        public ILabelProvider YAxisLabelProvider
        {
            get { return this.yAxisLabelProvider; }
            set
            {
                if (this.yAxisLabelProvider != value)
                {
                    this.yAxisLabelProvider = value;
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.YAxisLabelProvider = value;
                    }
                    this.OnChanged("yAxisLabelProvider");
                }
            }
        }

        /// <summary>
        /// Gets or sets the description string for the y axis.
        /// </summary>
        public string YAxisDescription
        {
            get { return this.yAxisDescription; }
            set
            {
                if (this.yAxisDescription != value)
                {
                    this.yAxisDescription = value;
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.YAxisDescription = value;
                    }
                    this.OnChanged("YAxisDescription");
                }
            }
        }

        private IRange yVisibleRange;
        /// <summary>
        /// Gets or sets the currently visible range on the y axis.
        /// </summary>
        public IRange YVisibleRange
        {
            get { return this.yVisibleRange; }
            set
            {
                if (this.yVisibleRange != value)
                {
                    // The new range is stored before the children are updated, so the getter
                    // already returns it while they are being set. Children receive it as
                    // YRawDataVisibleRange.
                    this.yVisibleRange = value;
                    // Update the ViewModels
                    foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                    {
                        display.YRawDataVisibleRange = value;
                    }
                    this.OnChanged("YVisibleRange");
                }
            }
        }

        /// <summary>
        /// Occurs when a RawDataOverviewDisplayViewModel is clicked.
        /// </summary>
        public event Action<RawDataOverviewDisplayViewModel.DisplayClickedEventArgs> EvtElectrodeDisplayClicked;

        //Child ArrayElectrodeDisplays
        private readonly ObservableCollection<RawDataOverviewDisplayViewModel> rawDataOverviewDisplayViewModels;
        /// <summary>
        /// Gets the collection of RawDataOverviewDisplayViewModels for the single Electrodes of the MeaArray.
        /// </summary>
        public ObservableCollection<RawDataOverviewDisplayViewModel> RawDataOverviewDisplayViewModels
        {
            get { return this.rawDataOverviewDisplayViewModels; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Spikes should be displayed.
        /// </summary>
        private bool showSpikes = false;
        public bool ShowSpikes
        {
            get { return this.showSpikes; }
            set
            {
                // The boolean setters below have no equality check. Assigning an unchanged value
                // still walks all children and raises the change notification.
                this.showSpikes = value;
                foreach (RawDataOverviewDisplayViewModel display in RawDataOverviewDisplayViewModels)
                {
                    display.ShowSpikes = value;
                }
                this.OnChanged("ShowSpikes");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Bursts should be displayed.
        /// </summary>
        private bool showBursts = false;
        public bool ShowBursts
        {
            get { return this.showBursts; }
            set
            {
                this.showBursts = value;
                foreach (RawDataOverviewDisplayViewModel display in RawDataOverviewDisplayViewModels)
                {
                    display.ShowBursts = value;
                }
                this.OnChanged("ShowBursts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the experiment phase indication should be displayed.
        /// </summary>
        private bool showExperimentPhases = false;
        public bool ShowExperimentPhases
        {
            get { return this.showExperimentPhases; }
            set
            {
                this.showExperimentPhases = value;
                foreach(RawDataOverviewDisplayViewModel display in RawDataOverviewDisplayViewModels)
                {
                    display.ShowExperimentPhases = value;
                }
                this.OnChanged("ShowExperimentPhases");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating  whether the threshold for rising spikes is visible.
        /// </summary>
        private bool showThresholdsRising = false;
        public bool ShowThresholdsRising
        {
            get { return this.showThresholdsRising; }
            set
            {
                this.showThresholdsRising = value;
                foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                {
                    // Children use the inverted flag, so showing thresholds means
                    // HideThresholdRising is false.
                    display.HideThresholdRising = !value;
                }
                this.OnChanged("ShowThresholds");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether threshold falling is shown in  the Spike Display or not.
        /// </summary>
        private bool showThresholdsFalling = false;
        public bool ShowThresholdsFalling
        {
            get { return showThresholdsFalling; }
            set 
            {
                showThresholdsFalling = value;
                foreach (RawDataOverviewDisplayViewModel display in RawDataOverviewDisplayViewModels)
                {
                    // Inverted in the same way as the rising threshold.
                    display.HideThresholdFalling = !value;
                }
                this.OnChanged("ShowThresholdsFalling");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the MarkerAnnotation should be displayed in the UI.
        /// </summary>
        private bool showMarkers = false;
        public bool ShowMarkers
        {
            get { return showMarkers; }
            set
            {
                showMarkers = value;
                foreach(RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                {
                    // Marker visibility is applied through each child's annotation collection
                    // rather than through a child property.
                    display.MarkerAnnotations.IsHidden = !value;
                }
                this.OnChanged("ShowMarkers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ROI Annotation should be displayed in the UI.
        /// </summary>
        private bool showROIs = false;
        public bool ShowROIs
        {
            get { return showROIs; }
            set
            {
                this.showROIs = value;
                foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
                {
                    display.RoiAnnotations.IsHidden = !value;
                }
                this.OnChanged("ShowROIs");
            }
        }

        /// <summary>
        /// Creates a new instance of the RawDataOverviewDisplaysViewModel class with an empty MEA layout.
        /// </summary>
        public RawDataOverviewDisplaysViewModel() : this(-1, new MeaLayout(), false)
        {
        }

        /// <summary>
        /// Creates a new instance of the RawDataOverviewDisplaysViewModel class.
        /// </summary>
        /// <param name="id">The hardware id of the MEA that will be displayed</param>
        /// <param name="meaLayout">The complete MEA layout.</param>
        public RawDataOverviewDisplaysViewModel(int id, MeaLayout meaLayout, bool isOfflineInstrument)
        {
            this.id = id;

            // Produces names such as "MeaArrayId3", or "MeaArrayId-1" for the parameterless
            // constructor.
            this.Name = "MeaArrayId" + id;
            //The following properties are needed in display set vs single display mode

            //Defaults
            this.ColumnIndexDisplaySet = 0;
            this.ColumnCountDisplaySet = 1;
            this.RowIndexDisplaySet = 0;
            this.RowCountDisplaySet = 1;

            // Created before any setter that walks it can run. Only the constructor fills the
            // collection.
            this.rawDataOverviewDisplayViewModels = new ObservableCollection<RawDataOverviewDisplayViewModel>();

            // Try to read the information from the meaLayout
            if (meaLayout?.MultiWellInfo?.MultiwellArrayInfo?.ElectrodeArrayInfos != null)
            {
                // First calculate the array column and row length taking into account the wells that are not on the array
                Dictionary<int, int> electrodeArrayColumnLenghts = new Dictionary<int, int>();
                // Each dictionary maps a grid position (ArrayGridColumn or ArrayGridRow) to the
                // widest DisplayGridColumns or tallest DisplayGridRows of any electrode array at
                // that position. Arrays at the same position share one band, so the band must fit
                // the largest of them.
                Dictionary<int, int> electrodeArrayRowLenghts = new Dictionary<int, int>();
                // Example: arrays at grid column 0 with 2 and 3 display columns and one at grid
                // column 1 with 2 give {0: 3, 1: 2}. Duplicate positions only ever raise the
                // stored value, never lower it.
                foreach (ElectrodeArrayInfo info in meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    // If the column does not exist yet in the dictionary add it with the number of  display columns this electrode array requires
                    if (!electrodeArrayColumnLenghts.ContainsKey(info.ArrayGridColumn))
                    {
                        electrodeArrayColumnLenghts.Add(info.ArrayGridColumn, info.DisplayGridColumns);
                    }
                    // Otherwise update the count depending on existing count and the number of required display columns of the current electrode array
                    else
                    {
                        if (info.DisplayGridColumns > electrodeArrayColumnLenghts[info.ArrayGridColumn])
                        {
                            electrodeArrayColumnLenghts[info.ArrayGridColumn] = info.DisplayGridColumns;
                        }
                    }

                    // Do the same for the rows
                    // If the row does not exist yet in the dictionary add it with the number of  display rows this electrode array requires
                    if (!electrodeArrayRowLenghts.ContainsKey(info.ArrayGridRow))
                    {
                        electrodeArrayRowLenghts.Add(info.ArrayGridRow, info.DisplayGridRows);
                    }
                    // Otherwise update the count depending on existing count and the number of required display rows of the current electrode array
                    else
                    {
                        if (info.DisplayGridRows > electrodeArrayRowLenghts[info.ArrayGridRow])
                        {
                            electrodeArrayRowLenghts[info.ArrayGridRow] = info.DisplayGridRows;
                        }
                    }
                }

                // We know the lenghts of the columns and rows now. Now we need to calculate the starting points.
                int rowIndex = 0;
                int columnIndex = 0;
                int rowCount = 0;
                int columnCount = 0;
                foreach (ElectrodeArrayInfo info in meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    // Only the first info whose ArrayIndex equals ID is used, because of the
                    // break. If none matches, the indices stay 0 and both counts become 0, which
                    // overrides the 1-by-1 defaults below and makes StarRows and StarColumns
                    // empty.
                    if (info.ArrayIndex == this.ID)
                    {
                        // We are looking at the current electrode array, calculate the starting point
                        foreach (KeyValuePair<int, int> pair in electrodeArrayColumnLenghts)
                        {
                            if (pair.Key < info.ArrayGridColumn)
                            {
                                columnIndex += pair.Value;
                            }
                        }
                        foreach (KeyValuePair<int, int> pair in electrodeArrayRowLenghts)
                        {
                            if (pair.Key < info.ArrayGridRow)
                            {
                                rowIndex += pair.Value;
                            }
                        }

                        // The span is this array's own size, not the band size. A 2-column array
                        // in a 3-column band therefore leaves one display column unused.
                        columnCount = info.DisplayGridColumns;
                        rowCount = info.DisplayGridRows;

                        break;
                    }
                }
                this.ColumnIndexDisplaySet = columnIndex;
                this.ColumnCountDisplaySet = columnCount;
                this.RowIndexDisplaySet = rowIndex;
                this.RowCountDisplaySet = rowCount;
            }

            //Create all Child ViewModels for each electrode
            if (meaLayout != null)
            {
                foreach (int hardwareID in meaLayout.GetHardwareIDsForArray(this.ID))
                {
                    RawDataOverviewDisplayViewModel electrodeDisplayViewModel = new RawDataOverviewDisplayViewModel(meaLayout, hardwareID, isOfflineInstrument);
                    // Each child starts from the values this set holds at this point.
                    // XAxisDescription, the explorer offset, phases, thresholds, markers and ROIs
                    // are not copied here, so a child keeps its own initial state for those until
                    // the matching setter on this set runs.
                    electrodeDisplayViewModel.XAxisLabelProvider = this.XAxisLabelProvider;
                    electrodeDisplayViewModel.XVisibleIntervalInMicroSeconds = this.XVisibleIntervalInMicroSeconds;
                    electrodeDisplayViewModel.YAxisLabelProvider = this.YAxisLabelProvider;
                    electrodeDisplayViewModel.YRawDataVisibleRange = this.YVisibleRange;
                    electrodeDisplayViewModel.YAxisDescription = this.YAxisDescription;
                    electrodeDisplayViewModel.ShowSpikes = this.ShowSpikes;
                    electrodeDisplayViewModel.ShowBursts = this.ShowBursts;
                    // Clicks are forwarded through OnRawDataOverviewDisplayViewModelClicked, so
                    // subscribers only need to listen to this set and not to each child.
                    electrodeDisplayViewModel.EvtElectrodeDisplayClicked += OnRawDataOverviewDisplayViewModelClicked;

                    this.RawDataOverviewDisplayViewModels.Add(electrodeDisplayViewModel);
                }
            }
        }


        private void OnRawDataOverviewDisplayViewModelClicked(RawDataOverviewDisplayViewModel.DisplayClickedEventArgs e)
        {
            // The null-conditional call makes clicks with no subscribers a no-op.
            this.EvtElectrodeDisplayClicked?.Invoke(e);
        }

        /// <summary>
        /// Sets the InputStreamInfos for all RawDataOverviewDisplayViewModels.
        /// </summary>
        /// <param name="infoStreamAnalog">The info.</param>
        public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
        {
            // Every child receives the same stream info object.
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                display.SetInputStreamInfo(infoStreamAnalog);
            }
        }

        /// <summary>
        /// Adds the electrode data to the appropriate child RawDataOverviewDisplayViewModel.
        /// </summary>
        /// <param name="rawDataPacket">The RawDataPacket holding the sample information.</param>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, Dictionary<int, DownSampledElectrodeData> downSampledData = null, InfoPhase.enPhase currentExperimentPhase = InfoPhase.enPhase.Undefined)
        {
            // The whole packet, the downsampled dictionary and the phase go to every child. The
            // defaults are null and Undefined when the caller omits them.
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                display.AddElectrodeData(rawDataPacket, downSampledData, currentExperimentPhase);
            }
        }

        /// <summary>
        /// Sets the spike detector thresholds of the specified element.
        /// </summary>
        /// <param name="hardwareChannelID">The hardware channel identifier.</param>
        /// <param name="positiveThreshold">The positive threshold.</param>
        /// <param name="negativeThreshold">The negative threshold.</param>
        public void SetSpikeDetectorThresholds(int hardwareChannelID, int positiveThreshold, int negativeThreshold)
        {
            foreach(RawDataOverviewDisplayViewModel viewModel in RawDataOverviewDisplayViewModels)
            {
                // Only the first child with a matching HwChannelID is updated, then the loop
                // stops. A channel that no child has is ignored without error.
                if(viewModel.HwChannelID == hardwareChannelID)
                {
                    viewModel.SetSpikeDetectorThresholds(hardwareChannelID, positiveThreshold, negativeThreshold);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the spikes to the appropriate child RawDataOverviewDisplayViewModel.
        /// </summary>
        /// <param name="hardwareChannelId">The hardware channel identifier.</param>
        /// <param name="spikes">The spikes.</param>
        public void AddSpikes(int hardwareChannelId, List<Spike> spikes)
        {
            foreach (RawDataOverviewDisplayViewModel viewModel in this.RawDataOverviewDisplayViewModels)
            {
                // Same routing as for thresholds: the first matching child only, and unknown
                // channels are dropped.
                if (viewModel.HwChannelID == hardwareChannelId)
                {
                    viewModel.AddSpikes(hardwareChannelId, spikes);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the bursts to the appropriate child RawDataOverviewDisplayViewModel.
        /// </summary>
        /// <param name="hardwareChannelID">The hardware channel identifier.</param>
        /// <param name="bursts">The bursts.</param>
        /// <param name="developingBurst">The burst that is still developing.</param>
        public void AddBursts(int hardwareChannelID, List<Burst> bursts, Burst developingBurst)
        {
            foreach(RawDataOverviewDisplayViewModel viewModel in RawDataOverviewDisplayViewModels)
            {
                // Same first-match routing. The still-developing burst travels with the completed
                // list to that single child.
                if(viewModel.HwChannelID == hardwareChannelID)
                {
                    viewModel.AddBursts(hardwareChannelID, bursts, developingBurst);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the selection display in the Overview UI.
        /// </summary>
        /// <param name="zoomElectrodeId">The zoom electrode hardware id.</param>
        public void SetElectrodeSelection(int zoomElectrodeId)
        {
            foreach (RawDataOverviewDisplayViewModel viewModel in this.RawDataOverviewDisplayViewModels)
            {
                // Every child is reassigned, so the previous selection is cleared. An ID that
                // matches no child leaves nothing selected.
                viewModel.IsSelected = viewModel.HwChannelID == zoomElectrodeId;
            }
        }

        /// <summary>
        /// Clears all displays.
        /// </summary>
        public void ClearDisplays(bool clearExperimentPhases = true)
        {
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                // Passing false keeps the experiment phase indication while the other display
                // content is cleared.
                display.ClearDisplay(clearExperimentPhases);
            }
        }

        /// <summary>
        /// Sets the experiment phases for all displays for the experiment explorer.
        /// </summary>
        /// <param name="experimentCycles">The experiment cycles.</param>
        public void SetExplorerExperimentPhases(SortedDictionary<int,InfoCycle> experimentCycles)
        {
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                // The same cycle dictionary instance is handed to every child.
                display.SetExplorerExperimentPhases(experimentCycles);
            }
        }

        /// <summary>
        /// Adds the experiment marker to all RawDataOverviewDisplayViewModels.
        /// </summary>
        /// <param name="marker">The marker.</param>
        public void AddExperimentMarker(PropertyMarker marker)
        {
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                display.AddExperimentMarker(marker);
            }
        }

        /// <summary>
        /// Adds the experiment roi defined by the variable from and to to all RawDataOverviewDisplayViewModels.
        /// </summary>
        /// <param name="from">The start position in microseconds.</param>
        /// <param name="to">The end position in microseconds.</param>
        public void AddRoi(long from, long to)
        {
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                // The same from and to values in microseconds are added to every child.
                display.AddRoi(from, to);
            }
        }

        /// <summary>
        /// Hands the same list instance to every child.
        /// </summary>
        public void SetROIs(List<Interval> rois)
        {
            foreach (RawDataOverviewDisplayViewModel display in this.RawDataOverviewDisplayViewModels)
            {
                display.SetROIs(rois);
            }
        }
    }
}
