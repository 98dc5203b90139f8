/*
 * Backs the main window of an instrument that is either online, with one ControlHeadstage per
 * entry in instrument.Controls, or offline, with a single ExplorerControl replaying a log file.
 * For each headstage or file it builds control panels, raw data overview displays, one shared zoom
 * display and results displays, and it exposes the settings of the focused experiment for binding.
 * Incoming data from AddElectrodeData, AddSpikes and AddBursts goes to every overview display, but
 * only data for selectedHardwareChannelID reaches the zoom display. The shared state is
 * electrodeArrayToDisplayInResults together with settingsExperiment, which points either at the
 * selected headstage's settings or at settingsDummy. A layout change event rebuilds every display,
 * then selects the first real electrode array, then refreshes all bindings.
 */
using BetaScreen.Analysis;
using BetaScreen.DataDisplays;
using BetaScreen.Dialogs;
using BetaScreen.ResultsDisplays;
using BetaScreen.TemperatureControl;
using Branelor.MeaConfigurations;
using Branelor.DataStream;
using CaldaNor;
using Microsoft.Win32;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;


namespace BetaScreen
{
    /// <summary>
    /// View model for MainWindow.xaml
    /// </summary>
    public class BetaScreenViewModel : ViewModelBase
    {
        #region fields for properties
        /// <summary>
        /// Initialize with appropriate value always!
        /// </summary>
        private BetaScreenInstrumentBase instrument;

        /// <summary>
        /// Unit strings serve both as the text shown in the unit combo boxes and as the keys that
        /// the duration getters and setters compare, to pick a factor for converting to and from
        /// microseconds.
        /// </summary>
        private const string c_unitMilliSeconds = "ms";
        private const string c_unitSeconds = "s";
        private const string c_unitMinutes = "min";
        /// <summary>
        /// Prefix for LogFilePathLabelShort, built in SetLogFileInfo; the recording date label
        /// below is built the same way.
        /// </summary>
        private const string c_logFileLabel = "Log File: ";
        private const string c_recordingDateLabel = "Recording Date: ";

        /// <summary>
        /// Settings object that gets bound whenever no headstage is selected. It is built with
        /// c_headstageIdDummy, and for an offline instrument ApplyBasicInitializationSettings
        /// forces its mode to Predefined and empties its predefined series.
        /// </summary>
        private SettingsExperiment settingsDummy = new SettingsExperiment(c_headstageIdDummy);

        /// <summary>
        /// Target of every settings-panel property (lab book, spike, burst, timing, temperature).
        /// ProcessSelectionInSettingsExpander and CmdOverview_Execute swap it between
        /// settingsDummy, a headstage's Settings and the explorer's Settings without calling any
        /// setter, so NotifyPropertiesChanged has to follow each swap.
        /// </summary>
        private SettingsExperiment settingsExperiment;

        /// <summary>
        /// Starts as the bare resource text; SetLogFileInfo replaces it with the prefixed label.
        /// </summary>
        private string shortenedLogFilePath = Properties.Resources.filepathLabel;

        private string userDefinedInstrumentName;

        private bool isDemoModeActive;

        private bool isDataAcquisitionRunning;

        /// <summary>
        /// Holds one control panel per headstage; it stays empty for an offline instrument, because
        /// only the online branch of the layout handler fills it.
        /// </summary>
        private ObservableCollection<HeadstageControlPanelViewModel> headstageControlPanelViewModels;

        private ObservableCollection<RawDataOverviewDisplaysViewModel> rawDataOverviewDisplaysViewModels;

        private ObservableCollection<ResultsDisplaysViewModel> resultsDisplaysViewModels;

        private RawDataZoomDisplayViewModel rawDataZoomDisplayViewModel;

        /// <summary>
        /// Counts of grid columns and rows that the overview displays need, computed by
        /// UpdateOverviewDisplayPosition.
        /// </summary>
        private int rawDataDisplayColumnCount;
        private int rawDataDisplayRowCount;

        /// <summary>
        /// Counts of grid columns and rows that the results displays need, computed by
        /// UpdateResultsSizes' sibling UpdateResultSizes.
        /// </summary>
        private int resultsDisplayColumnCount;
        private int resultsDisplayRowCount;

        private string resultsYAxisLabelContent = Properties.Resources.commonYAxis;
        private bool resultsYAxisLabelVisible;

        /// <summary>
        /// Sentinel for "no electrode array or headstage selected". It is compared against
        /// electrodeArrayToDisplayInResults and passed as FocusedChannelID to the temperature
        /// controls.
        /// </summary>
        private const int c_headstageIdDummy = -1;

        /// <summary>
        /// Reflects the last SetLogFileInfo call and feeds DilutionSeriesEnabled for offline
        /// instruments.
        /// </summary>
        private bool logFileLoaded;

        private string logFilePathFull;

        private string recordingDateLabel = Properties.Resources.unknown;

        /// <summary>
        /// Backs NewResultsForExport, which gates CmdExportResults together with
        /// AnalyzerSettingsInputEnabled.
        /// </summary>
        private bool exportToCSVNeeded;

        /// <summary>
        /// Start of the explorer's visible time window in microseconds, as last passed to
        /// SetExplorerXAxisPosition.
        /// </summary>
        private long explorerXVisibleIntervalOffsetInMicroSeconds;

        /// <summary>
        /// End of that window in microseconds (offset plus range). FileDurationLabel shows the
        /// window only while end minus offset is positive.
        /// </summary>
        private long explorerXVisibleIntervalMaxInMicroSeconds;

        private bool temperatureControlExpanded;

        private bool experimentSettingsExpanded;

        private bool spikeSettingsExpanded;

        private bool burstSettingsExpanded;

        private bool labbookExpanded;

        private bool hardwareSoftwareExpanded;

        /// <summary>
        /// Current overview Y range step; ++ and -- move it within its own list, and
        /// ApplyOverviewVoltageResolutionInterval turns it into a symmetric range.
        /// </summary>
        private VoltageResolutionInterval overviewVoltageResolutionInterval;

        /// <summary>
        /// Holds the selectable overview window lengths. It is first filled with fixed choices, and
        /// SetExplorerXAxisPosition replaces them with a single entry for offline files.
        /// </summary>
        private TimeResolutionInterval overviewTimeIntervalProvider = new TimeResolutionInterval();

        private ILabelProvider overviewXAxisLabelProvider = new TimeAxisLabelFormatter();

        /// <summary>
        /// Zoom counterpart of the overview voltage step; CmdResetZoom_Execute reapplies it.
        /// </summary>
        private VoltageResolutionInterval zoomVoltageResolutionInterval;

        private TimeResolutionInterval zoomTimeIntervalProvider = new TimeResolutionInterval();

        private ILabelProvider zoomXAxisLabelProvider = new TimeAxisLabelFormatter();

        private bool showSpikesOverview;

        private bool showBurstsOverview;

        private bool showExperimentPhasesOverview;

        private bool showThresholdsOverview;

        private bool showMarkersOverview;

        private bool showROIsOverview;

        private bool showSpikesZoom;

        private bool showBurstsZoom;

        /// <summary>
        /// Hardware channel currently shown in the zoom display. It filters which packets, spikes
        /// and bursts reach the zoom view model, and it stays at its default of zero until a
        /// channel is selected.
        /// </summary>
        private int selectedHardwareChannelID;

        /// <summary>
        /// Null until the first EvtMeaLayoutChanged arrives; every lookup of electrodes or arrays
        /// checks it first.
        /// </summary>
        private MeaLayout meaLayout = null;

        /// <summary>
        /// Array index or headstage ID that is currently focused, or c_headstageIdDummy in overview
        /// mode. It decides the border colours, the settings label, the result presentation mode
        /// and which electrodes are listed as result choices.
        /// </summary>
        private int electrodeArrayToDisplayInResults = c_headstageIdDummy;

        /// <summary>
        /// Unit of AnalysisIntervalSize, despite the name.
        /// </summary>
        private string analysisBurstIntervalUnit = c_unitSeconds;

        private string minBurstDurationUnit = c_unitSeconds;

        private string maxBurstMergeIntervalUnit = c_unitSeconds;

        /// <summary>
        /// Label currently selected from selectableResultPresentations.
        /// ApplyNewResultPresentationType parses it back into a parameter or an electrode name.
        /// </summary>
        private string resultPresentation;

        /// <summary>
        /// Null until SetAvailableResultUnits first runs at the end of construction; each call
        /// afterwards replaces it with a new list.
        /// </summary>
        private List<string> selectableResultPresentations;

        /// <summary>
        /// Created in ApplyBasicInitializationSettings before the temperature interval setter runs,
        /// because that setter writes into it.
        /// </summary>
        private TemperatureControlsViewModel temperatureControlsViewModel;

        private TimeResolutionInterval temperatureControlTimeIntervalProvider = new TimeResolutionInterval();
        #endregion

        #region events
        public event Action<RawDataOverviewDisplayViewModel.DisplayClickedEventArgs> EvtElectrodeDisplayClicked;

        /// <summary>
        /// Raised by CmdFakeData, which can run only while DemoMode is true.
        /// </summary>
        public event Action EvtDemoDataStartStop;
        #endregion

        #region properties
        public ICommand CmdOverview { get; set; }

        public ICommand CmdFakeData { get; set; }

        public ICommand CmdResetZoom { get; set; }

        public ICommand CmdExportResults { get; set; }

        /// <summary>
        /// Falls back to the default name from resources while no name has been set, so bindings
        /// never receive null from this getter.
        /// </summary>
        public string UserDefinedInstrumentName
        {
            get
            {
                if (userDefinedInstrumentName == null)
                {
                    return Properties.Resources.defaultInstrumentName;
                }
                return userDefinedInstrumentName;
            }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                // The shortened name is computed from this property, so it must be notified
                // alongside it.
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }

        public string ShortenedUserDefinedInstrumentName
        {
            // Cut to 16 characters with ellipses by StringTools, for places with limited space.
            get { return StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 16); }
        }

        public bool DemoMode
        {
            get { return isDemoModeActive; }
            set
            {
                isDemoModeActive = value;
                OnChanged(nameof(DemoMode));
                OnChanged(nameof(IsDataGeneratorStartStopButtonVisible));
            }
        }

        public bool IsDataGeneratorStartStopButtonVisible
        {
            // The start/stop button for generated data makes sense only for live acquisition in
            // demo mode; DemoMode's setter notifies this property.
            get { return IsOnlineInstrument && isDemoModeActive; }
        }

        public bool IsDataAcquisitionRunning
        {
            get { return isDataAcquisitionRunning; }
            set
            {
                isDataAcquisitionRunning = value;
                // Every headstage panel receives the running flag before the notifications, so
                // panels and the analyzer settings switch together.
                foreach (HeadstageControlPanelViewModel hs in HeadstageControlPanelViewModels)
                {
                    hs.IsDataAcquisitionRunning = isDataAcquisitionRunning;
                }
                OnChanged(nameof(IsDataAcquisitionRunning));
                // AnalyzerSettingsInputEnabled depends on this flag for offline instruments.
                OnChanged(nameof(AnalyzerSettingsInputEnabled));
            }
        }

        public ObservableCollection<HeadstageControlPanelViewModel> HeadstageControlPanelViewModels
        {
            get { return headstageControlPanelViewModels; }
            private set { headstageControlPanelViewModels = value; }
        }

        public ObservableCollection<RawDataOverviewDisplaysViewModel> RawDataOverviewDisplaysViewModels
        {
            get { return rawDataOverviewDisplaysViewModels; }
            private set { rawDataOverviewDisplaysViewModels = value; }
        }

        public ObservableCollection<ResultsDisplaysViewModel> ResultsDisplaysViewModels
        {
            get { return resultsDisplaysViewModels; }
            private set { resultsDisplaysViewModels = value; }
        }

        public RawDataZoomDisplayViewModel RawDataZoomDisplayViewModel
        {
            get { return rawDataZoomDisplayViewModel; }
            private set { rawDataZoomDisplayViewModel = value; }
        }

        public int RawDataDisplayColumnCount
        {
            get { return rawDataDisplayColumnCount; }
            set
            {
                rawDataDisplayColumnCount = value;
                OnChanged(nameof(RawDataDisplayColumnCount));
                // The star-column string is derived from the displays, so a change in the count
                // makes the view re-read it.
                OnChanged(nameof(RawDataDisplayStarColumns));
            }
        }

        /// <summary>Indices of the columns used by visible raw data overview displays</summary>
        public string RawDataDisplayStarColumns
        {
            // Collects, in first-seen order and without duplicates, every column that a visible
            // overview covers, and joins them with the separator resource. Example: a display at
            // column 0 spanning 2 and one at column 1 spanning 2 give 0, 1, 2. Hidden displays add
            // nothing, so with none visible the result is an empty string.
            get
            {
                List<int> starColumns = new List<int>();
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    if (!overviewDisplay.IsVisible)
                    {
                        continue;
                    }
                    for (int i = 0; i < overviewDisplay.ColumnCountDisplaySet; i++)
                    {
                        int column = overviewDisplay.ColumnIndexDisplaySet + i;
                        if (!starColumns.Contains(column))
                        {
                            starColumns.Add(column);
                        }
                    }
                }
                return string.Join(Properties.Resources.gridIndexSeparator, starColumns);
            }
        }

        public int RawDataDisplayRowCount
        {
            get { return rawDataDisplayRowCount; }
            set
            {
                rawDataDisplayRowCount = value;
                OnChanged(nameof(RawDataDisplayRowCount));
                OnChanged(nameof(RawDataDisplayStarRows));
            }
        }

        /// <summary>Indices of the rows used by visible raw data overview displays</summary>
        public string RawDataDisplayStarRows
        {
            // Same collection as the star columns, over rows: a visible display at row 1 spanning
            // 3 contributes rows 1, 2 and 3.
            get
            {
                List<int> starRows = new List<int>();
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    if (!overviewDisplay.IsVisible)
                    {
                        continue;
                    }
                    for (int i = 0; i < overviewDisplay.RowCountDisplaySet; i++)
                    {
                        int row = overviewDisplay.RowIndexDisplaySet + i;
                        if (!starRows.Contains(row))
                        {
                            starRows.Add(row);
                        }
                    }
                }
                return string.Join(Properties.Resources.gridIndexSeparator, starRows);
            }
        }

        public int ResultsDisplayColumnCount
        {
            get { return resultsDisplayColumnCount; }
            set
            {
                resultsDisplayColumnCount = value;
                OnChanged(nameof(ResultsDisplayColumnCount));
                OnChanged(nameof(ResultsDisplayStarColumns));
            }
        }

        /// <summary>Indices of the columns used by visible results displays</summary>
        public string ResultsDisplayStarColumns
        {
            // Same rule as RawDataDisplayStarColumns, applied to the visible results displays.
            get
            {
                List<int> starColumns = new List<int>();
                foreach (ResultsDisplaysViewModel resultsDisplayViewModel in ResultsDisplaysViewModels)
                {
                    if (!resultsDisplayViewModel.IsVisible)
                    {
                        continue;
                    }
                    for (int i = 0; i < resultsDisplayViewModel.ColumnCountDisplaySet; i++)
                    {
                        int column = resultsDisplayViewModel.ColumnIndexDisplaySet + i;
                        if (!starColumns.Contains(column))
                        {
                            starColumns.Add(column);
                        }
                    }
                }
                return string.Join(Properties.Resources.gridIndexSeparator, starColumns);
            }
        }

        public int ResultsDisplayRowCount
        {
            get { return resultsDisplayRowCount; }
            set
            {
                resultsDisplayRowCount = value;
                OnChanged(nameof(ResultsDisplayRowCount));
                OnChanged(nameof(ResultsDisplayStarRows));
            }
        }

        /// <summary>Indices of the rows used by visible results displays</summary>
        public string ResultsDisplayStarRows
        {
            // Same rule as RawDataDisplayStarRows, applied to the visible results displays.
            get
            {
                List<int> starRows = new List<int>();
                foreach (ResultsDisplaysViewModel resultsDisplayViewModel in ResultsDisplaysViewModels)
                {
                    if (!resultsDisplayViewModel.IsVisible)
                    {
                        continue;
                    }
                    for (int i = 0; i < resultsDisplayViewModel.RowCountDisplaySet; i++)
                    {
                        int row = resultsDisplayViewModel.RowIndexDisplaySet + i;
                        if (!starRows.Contains(row))
                        {
                            starRows.Add(row);
                        }
                    }
                }
                return string.Join(Properties.Resources.gridIndexSeparator, starRows);
            }
        }

        public string ResultsYAxisLabelContent
        {
            get { return resultsYAxisLabelContent; }
            set
            {
                resultsYAxisLabelContent = value;
                OnChanged(nameof(ResultsYAxisLabelContent));
            }
        }

        public bool IsResultsYAxisLabelVisible
        {
            get { return resultsYAxisLabelVisible; }
            set
            {
                resultsYAxisLabelVisible = value;
                OnChanged(nameof(IsResultsYAxisLabelVisible));
            }
        }

        public bool IsOverviewButtonVisible
        {
            // The overview button appears only when more than one headstage is online; offline or
            // single-headstage setups have nothing to switch between.
            get { return IsOnlineInstrument && instrument.Controls.Count > 1; }
        }

        public SolidColorBrush BorderColor
        {
            get
            {
                // A default brush while a headstage is selected, and the fixed colour only in
                // overview mode, when the selection equals the dummy.
                if (electrodeArrayToDisplayInResults != c_headstageIdDummy)
                {
                    return new SolidColorBrush();
                }
                return new SolidColorBrush(Color.FromArgb(255, 0, 110, 178));
            }
        }

        public SolidColorBrush BackColor
        {
            get
            {
                // Same selection rule as BorderColor, with a lighter fill colour for overview
                // mode.
                if (electrodeArrayToDisplayInResults != c_headstageIdDummy)
                {
                    return new SolidColorBrush();
                }
                return new SolidColorBrush(Color.FromArgb(255, 204, 235, 255));
            }
        }

        public bool SettingsExpanderEnabled
        {
            get
            {
                // Offline the settings expander always opens; online it needs at least one
                // headstage and a selected one, so it stays closed in overview mode.
                if (IsOfflineInstrument)
                {
                    return true;
                }
                if (instrument.Controls.Count > 0)
                {
                    return electrodeArrayToDisplayInResults != c_headstageIdDummy;
                }
                return false;
            }
        }

        public bool ExperimentSettingsInputEnabled
        {
            get
            {
                // Experiment settings can be edited only online, with a headstage selected and its
                // experiment Idle. The indexer relies on ProcessSelectionInSettingsExpander having
                // stored only keys present in Controls.
                if (IsOnlineInstrument
                    && instrument.Controls.Count > 0
                    && electrodeArrayToDisplayInResults != c_headstageIdDummy)
                {
                    return instrument.Controls[electrodeArrayToDisplayInResults].ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Idle;
                }
                return false;
            }
        }

        public bool DilutionSeriesEnabled
        {
            get
            {
                // The dilution series stays editable while the experiment settings are; offline it
                // becomes available once a log file is loaded, and otherwise it stays off.
                if (ExperimentSettingsInputEnabled)
                {
                    return true;
                }
                if (IsOfflineInstrument)
                {
                    return LogFileLoaded;
                }
                return false;
            }
        }

        public bool LogFileLoaded
        {
            get { return logFileLoaded; }
            private set
            {
                logFileLoaded = value;
                OnChanged(nameof(LogFileLoaded));
                // DilutionSeriesEnabled reads LogFileLoaded for offline instruments, so both are
                // notified together.
                OnChanged(nameof(DilutionSeriesEnabled));
            }
        }

        public string LogFilePathFull
        {
            get { return logFilePathFull; }
            private set
            {
                logFilePathFull = value;
                OnChanged(nameof(LogFilePathFull));
            }
        }

        public string LogFilePathLabelShort
        {
            get { return shortenedLogFilePath; }
            private set
            {
                shortenedLogFilePath = value;
                OnChanged(nameof(LogFilePathLabelShort));
            }
        }

        public string RecordingDateLabel
        {
            get { return recordingDateLabel; }
            set
            {
                recordingDateLabel = value;
                OnChanged(nameof(RecordingDateLabel));
            }
        }

        public string FileDurationLabel
        {
            get
            {
                string label = Properties.Resources.fileDurationLabel;
                // Shows the explorer window as start and end times formatted by
                // Nomenclature.GetTimeAsHhMmSs. Example: an offset of 0 and an end of
                // 3,600,000,000 µs give zero hours and one hour. An empty or inverted window gives
                // the "unknown" text.
                if (explorerXVisibleIntervalMaxInMicroSeconds - explorerXVisibleIntervalOffsetInMicroSeconds > 0)
                {
                    label = label + Nomenclature.GetTimeAsHhMmSs(explorerXVisibleIntervalOffsetInMicroSeconds)
                            + Properties.Resources.durationSeparator
                            + Nomenclature.GetTimeAsHhMmSs(explorerXVisibleIntervalMaxInMicroSeconds);
                }
                else
                {
                    label += Properties.Resources.durationUnknown;
                }
                return label;
            }
        }

        public bool AnalyzerSettingsInputEnabled
        {
            get
            {
                // Offline, the analyzer settings are open whenever no acquisition runs; online
                // they follow the same Idle rule as the experiment settings.
                if (IsOfflineInstrument && !IsDataAcquisitionRunning)
                {
                    return true;
                }
                return ExperimentSettingsInputEnabled;
            }
        }

        /// <summary>
        /// The setter raises no change event; the export command reads this value through its
        /// CanExecute.
        /// </summary>
        public bool NewResultsForExport
        {
            get { return exportToCSVNeeded; }
            set { exportToCSVNeeded = value; }
        }

        public string SettingsLabelText
        {
            get
            {
                // Online with a selection, the label names the focused headstage; otherwise it
                // shows the default text from resources.
                if (IsOnlineInstrument && electrodeArrayToDisplayInResults != c_headstageIdDummy)
                {
                    return instrument.Controls[electrodeArrayToDisplayInResults].HeadstageInfo.Label + Properties.Resources.settingsLabelSuffix;
                }
                return Properties.Resources.settingsLabelDefault;
            }
        }

        public bool IsSettingsLabelVisible
        {
            get
            {
                // The label is worth showing only when several headstages exist and one of them is
                // focused.
                if (IsOnlineInstrument && instrument.Controls.Count > 1)
                {
                    return electrodeArrayToDisplayInResults != c_headstageIdDummy;
                }
                return false;
            }
        }

        public bool TemperatureControlExpanded
        {
            get { return temperatureControlExpanded; }
            set
            {
                temperatureControlExpanded = value;
                OnChanged(nameof(TemperatureControlExpanded));
            }
        }

        public bool ExperimentSettingsExpanded
        {
            get { return experimentSettingsExpanded; }
            set
            {
                experimentSettingsExpanded = value;
                OnChanged(nameof(ExperimentSettingsExpanded));
            }
        }

        public bool SpikeSettingsExpanded
        {
            get { return spikeSettingsExpanded; }
            set
            {
                spikeSettingsExpanded = value;
                OnChanged(nameof(SpikeSettingsExpanded));
            }
        }

        public bool BurstSettingsExpanded
        {
            get { return burstSettingsExpanded; }
            set
            {
                burstSettingsExpanded = value;
                OnChanged(nameof(BurstSettingsExpanded));
            }
        }

        public bool LabbookExpanded
        {
            get { return labbookExpanded; }
            set
            {
                labbookExpanded = value;
                OnChanged(nameof(LabbookExpanded));
            }
        }

        public bool HardwareSoftwareExpanded
        {
            get { return hardwareSoftwareExpanded; }
            set
            {
                hardwareSoftwareExpanded = value;
                OnChanged(nameof(HardwareSoftwareExpanded));
            }
        }

        /// <summary>
        /// A new list is built on every read, with the three units in ascending size.
        /// </summary>
        public IReadOnlyList<string> SelectableBurstTimeUnits
        {
            get { return new List<string>() { c_unitMilliSeconds, c_unitSeconds, c_unitMinutes }; }
        }

        /// <summary>
        /// Raised only by the Increase/Decrease methods, because the interval object is changed in
        /// place through ++ and --.
        /// </summary>
        public string OverviewVoltageResolution
        {
            get { return overviewVoltageResolutionInterval.ActualDescription; }
        }

        public List<string> SelectableOverviewIntervals
        {
            get { return overviewTimeIntervalProvider.GetAllDescriptions(); }
        }

        public string SelectedOverviewInterval
        {
            get { return overviewTimeIntervalProvider.ActualDescription; }
            set
            {
                // Descriptions not offered by the provider are ignored without notification. A
                // valid one is converted from seconds to microseconds for each overview: 300 s
                // becomes 300,000,000.
                if (overviewTimeIntervalProvider.ContainsDescription(value))
                {
                    overviewTimeIntervalProvider.SelectTimeRange(value);
                    foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                    {
                        overviewDisplay.XVisibleIntervalInMicroSeconds = (long)(overviewTimeIntervalProvider.ActualValueInSeconds * 1000000); // convert to µs for chart
                    }
                    OnChanged(nameof(SelectedOverviewInterval));
                }
            }
        }

        public ILabelProvider OverviewXAxisLabelProvider
        {
            get { return overviewXAxisLabelProvider; }
            set
            {
                // The comparison is by reference, so assigning the same provider again does not
                // reset every overview's axis.
                if (overviewXAxisLabelProvider != value)
                {
                    overviewXAxisLabelProvider = value;
                    foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                    {
                        overviewDisplay.XAxisLabelProvider = value;
                    }
                    OnChanged(nameof(OverviewXAxisLabelProvider));
                }
            }
        }

        public string ZoomVoltageResolution
        {
            get { return zoomVoltageResolutionInterval.ActualDescription; }
        }

        public List<string> SelectableZoomIntervals
        {
            get { return zoomTimeIntervalProvider.GetAllDescriptions(); }
        }

        public string SelectedZoomInterval
        {
            get { return zoomTimeIntervalProvider.ActualDescription; }
            set
            {
                // Same validation and conversion as the overview interval, but only the single
                // zoom display receives the new width: 5 s becomes 5,000,000 µs.
                if (zoomTimeIntervalProvider.ContainsDescription(value))
                {
                    zoomTimeIntervalProvider.SelectTimeRange(value);
                    RawDataZoomDisplayViewModel.XVisibleIntervalInMicroSeconds = (long)(zoomTimeIntervalProvider.ActualValueInSeconds * 1000000); // convert to µs for chart
                    OnChanged(nameof(SelectedZoomInterval));
                }
            }
        }

        public ILabelProvider ZoomXAxisLabelProvider
        {
            get { return zoomXAxisLabelProvider; }
            set
            {
                if (zoomXAxisLabelProvider != value)
                {
                    zoomXAxisLabelProvider = value;
                    OnChanged(nameof(ZoomXAxisLabelProvider));
                }
            }
        }

        public bool ShowSpikesOverview
        {
            get { return showSpikesOverview; }
            set
            {
                showSpikesOverview = value;
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.ShowSpikes = value;
                }
                OnChanged(nameof(ShowSpikesOverview));
            }
        }

        public bool ShowBurstsOverview
        {
            get { return showBurstsOverview; }
            set
            {
                showBurstsOverview = value;
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.ShowBursts = value;
                }
                OnChanged(nameof(ShowBurstsOverview));
            }
        }

        public bool ShowExperimentPhasesOverview
        {
            get { return showExperimentPhasesOverview; }
            set
            {
                showExperimentPhasesOverview = value;
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.ShowExperimentPhases = value;
                }
                OnChanged(nameof(ShowExperimentPhasesOverview));
            }
        }

        public bool ShowThresholdsOverview
        {
            get { return showThresholdsOverview; }
            set
            {
                showThresholdsOverview = value;
                // Which threshold lines are shown depends on the detector target as well, so the
                // flag goes through UpdateSpikeThreshHolds instead of being copied to each
                // display.
                UpdateSpikeThreshHolds();
                OnChanged(nameof(ShowThresholdsOverview));
            }
        }

        public bool ShowMarkersOverview
        {
            get { return showMarkersOverview; }
            set
            {
                showMarkersOverview = value;
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.ShowMarkers = value;
                }
                OnChanged(nameof(ShowMarkersOverview));
            }
        }

        public bool IsMarkersCheckBoxVisible
        {
            // The markers check box is offered only in Basic experiment mode;
            // SelectedExperimentMode notifies it on every mode change.
            get { return settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic; }
        }

        public bool ShowROIsOverview
        {
            get { return showROIsOverview; }
            set
            {
                showROIsOverview = value;
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.ShowROIs = value;
                }
                OnChanged(nameof(ShowROIsOverview));
            }
        }

        public bool IsROIsCheckBoxVisible
        {
            // The ROI check box follows the same Basic-mode rule as the markers check box.
            get { return settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic; }
        }

        public bool ShowSpikesZoom
        {
            get { return showSpikesZoom; }
            set
            {
                showSpikesZoom = value;
                // Unlike the overview flags, the zoom flags go to the single zoom view model.
                RawDataZoomDisplayViewModel.ShowSpikes = value;
                OnChanged(nameof(ShowSpikesZoom));
            }
        }

        public bool ShowBurstsZoom
        {
            get { return showBurstsZoom; }
            set
            {
                showBurstsZoom = value;
                RawDataZoomDisplayViewModel.ShowBursts = value;
                OnChanged(nameof(ShowBurstsZoom));
            }
        }

        public IReadOnlyList<string> SelectableExperimentModes
        {
            get { return PropertyExperimentFlow.ExperimentModesAS(); }
        }

        public string SelectedExperimentMode
        {
            get { return PropertyExperimentFlow.TranslateExperimentMode(settingsExperiment.ExperimentFlow.ExperimentMode); }
            set
            {
                // Labels that do not translate into a mode give null and are ignored without
                // notification. A valid mode is written into the bound settings, and every
                // visibility property that depends on the mode is raised.
                PropertyExperimentFlow.enExperimentMode? mode = PropertyExperimentFlow.TranslateExperimentMode(value);
                if (mode.HasValue)
                {
                    settingsExperiment.ExperimentFlow.ExperimentMode = mode.Value;
                    OnChanged(nameof(SelectedExperimentMode));
                    OnChanged(nameof(IsDilutionSeriesVisible));
                    OnChanged(nameof(IsPhaseTimingVisible));
                    OnChanged(nameof(IsAnalysisIntervalVisible));
                    OnChanged(nameof(IsMarkersCheckBoxVisible));
                    OnChanged(nameof(IsROIsCheckBoxVisible));
                }
            }
        }

        public string ExperimentModeToolTip
        {
            get
            {
                // Joins the tooltips of the four modes in a fixed order, separated by the info
                // separator resource.
                return PropertyExperimentFlow.ToolTipExperimentMode(PropertyExperimentFlow.enExperimentMode.Predefined)
                    + Properties.Resources.infoSeparator
                    + PropertyExperimentFlow.ToolTipExperimentMode(PropertyExperimentFlow.enExperimentMode.FixedDurations)
                    + Properties.Resources.infoSeparator
                    + PropertyExperimentFlow.ToolTipExperimentMode(PropertyExperimentFlow.enExperimentMode.Manual)
                    + Properties.Resources.infoSeparator
                    + PropertyExperimentFlow.ToolTipExperimentMode(PropertyExperimentFlow.enExperimentMode.Basic);
            }
        }

        public bool IsDilutionSeriesVisible
        {
            get
            {
                // Offline, the dilution series is shown for every mode except Basic; online it is
                // shown only in Predefined mode.
                if (IsOfflineInstrument
                    && settingsExperiment.ExperimentFlow.ExperimentMode != PropertyExperimentFlow.enExperimentMode.Basic)
                {
                    return true;
                }
                return settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Predefined;
            }
        }

        public string DilutionSeriesLabel
        {
            get
            {
                string label = Properties.Resources.dilutionSeriesDefault;
                // Online, the label counts the predefined series of the bound settings, which is
                // the dummy's count in overview mode. Offline it counts the cycles in the loaded
                // experiment log.
                if (IsOnlineInstrument)
                {
                    label = Properties.Resources.dilutionSeriesPrefix + settingsExperiment.PredefinedSeries.Count + Properties.Resources.dilutionSeriesSuffix;
                }
                else if (IsOfflineInstrument)
                {
                    label = Properties.Resources.dilutionSeriesFromFilePrefix + instrument.ExplorerControl.ExperimentLogFromFile.ExperimentCycles.Count + Properties.Resources.dilutionSeriesFromFileSuffix;
                }
                return label;
            }
        }

        public bool IsPhaseTimingVisible
        {
            get
            {
                // Phase timing (wash-in and test durations) applies only to modes with predefined
                // phase lengths.
                return settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Predefined
                    || settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.FixedDurations;
            }
        }

        public long AnalysisIntervalSize
        {
            get
            {
                // DefaultRoiSize is stored in microseconds and shown in the selected unit,
                // truncated toward zero: 90,000,000 µs reads as 90 in s and as 1 in min. An
                // unrecognized unit reads as 0.
                string unit = SelectedAnalysisIntervalSizeUnit;
                if (unit == c_unitMilliSeconds)
                {
                    return (long)(settingsExperiment.Analysis.Statistics.DefaultRoiSize * 0.001);
                }
                if (unit == c_unitSeconds)
                {
                    return (long)(settingsExperiment.Analysis.Statistics.DefaultRoiSize * 0.000001);
                }
                if (unit == c_unitMinutes)
                {
                    return (long)(settingsExperiment.Analysis.Statistics.DefaultRoiSize * 0.000001 / 60);
                }
                return 0;
            }
            set
            {
                // Converts the shown value back to microseconds for the current unit; with an
                // unrecognized unit the stored size is left as it is.
                string unit = SelectedAnalysisIntervalSizeUnit;
                if (unit == c_unitMinutes)
                {
                    settingsExperiment.Analysis.Statistics.DefaultRoiSize = value * 1000000 * 60;
                }
                else if (unit == c_unitSeconds)
                {
                    settingsExperiment.Analysis.Statistics.DefaultRoiSize = value * 1000000;
                }
                else if (unit == c_unitMilliSeconds)
                {
                    settingsExperiment.Analysis.Statistics.DefaultRoiSize = value * 1000;
                }
                // The explorer's default ROIs are rebuilt after every write, even when the unit
                // was not recognized.
                instrument.ExplorerControl.UpdateDefaultROIs();
                OnChanged(nameof(AnalysisIntervalSize));
            }
        }

        public IReadOnlyList<string> SelectableAnalysisIntervalUnits
        {
            // Only seconds and minutes are offered here, though ApplySettingsToDisplays can still
            // set the backing unit to milliseconds.
            get { return new List<string>() { c_unitSeconds, c_unitMinutes }; }
        }

        public string SelectedAnalysisIntervalSizeUnit
        {
            get { return analysisBurstIntervalUnit; }
            set
            {
                // Keeps the displayed number and writes it back under the new unit, so the stored
                // duration changes: 120 shown in s becomes 120 min, which is 7,200,000,000 µs.
                // ApplySettingsToDisplays sets the field directly to avoid this.
                long size = AnalysisIntervalSize;
                analysisBurstIntervalUnit = value;
                AnalysisIntervalSize = size;
                OnChanged(nameof(SelectedAnalysisIntervalSizeUnit));
            }
        }

        public bool IsAnalysisIntervalVisible
        {
            get { return settingsExperiment.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic; }
        }

        public bool IsOnlineInstrument
        {
            // Both flags come from the instrument passed to the constructor and cannot change
            // while this view model exists.
            get { return !instrument.IsOfflineInstrument; }
        }

        public bool IsOfflineInstrument
        {
            get { return instrument.IsOfflineInstrument; }
        }

        public int TestDuration
        {
            // The duration is stored in seconds and shown in whole minutes, so integer division
            // truncates: 150 s reads as 2. Writing 3 stores 180 s.
            get { return settingsExperiment.ExperimentFlow.PredefinedMeasurementDuration / 60; }
            set
            {
                settingsExperiment.ExperimentFlow.PredefinedMeasurementDuration = value * 60;
                OnChanged(nameof(TestDuration));
            }
        }

        public int WashInDuration
        {
            // Same seconds-to-minutes mapping as TestDuration, applied to the wash-in phase.
            get { return settingsExperiment.ExperimentFlow.PredefinedWashInDuration / 60; }
            set
            {
                settingsExperiment.ExperimentFlow.PredefinedWashInDuration = value * 60;
                OnChanged(nameof(WashInDuration));
            }
        }

        public IReadOnlyList<string> SelectableSpikeDetectorTargets
        {
            get { return PropertySpikeDetector.TargetsAS(); }
        }

        public string SelectedSpikeDetectorTarget
        {
            get { return PropertySpikeDetector.TranslateExperimentMode(settingsExperiment.Analysis.SpikeDetector.Target); }
            set
            {
                // An unknown label leaves the target as it is, but thresholds are still refreshed
                // and the change is raised, so the combo box snaps back to the stored target.
                PropertySpikeDetector.enTarget? target = PropertySpikeDetector.TranslateExperimentMode(value);
                if (target.HasValue)
                {
                    settingsExperiment.Analysis.SpikeDetector.Target = target.Value;
                }
                UpdateSpikeThreshHolds();
                OnChanged(nameof(SelectedSpikeDetectorTarget));
            }
        }

        public double ThresholdFactor
        {
            // The factor is stored as an integer in hundredths: 4.5 is stored as 450. Writing
            // 4.567 stores 456, because the cast truncates.
            get { return settingsExperiment.Analysis.SpikeDetector.StdDevFactor / 100.0; }
            set
            {
                settingsExperiment.Analysis.SpikeDetector.StdDevFactor = (int)(value * 100.0);
                OnChanged(nameof(ThresholdFactor));
            }
        }

        public long SpikeDeadTime
        {
            // Dead time is stored in microseconds and shown in milliseconds: 3 ms is stored as
            // 3000 µs, and 2500 µs reads as 2.
            get { return (long)(settingsExperiment.Analysis.SpikeDetector.DeadTime * 0.001); }
            set
            {
                settingsExperiment.Analysis.SpikeDetector.DeadTime = value * 1000;
                OnChanged(nameof(SpikeDeadTime));
            }
        }

        public int MinNumberOfSpikesInBurst
        {
            get { return settingsExperiment.Analysis.BurstAnalyzer.MinNumberOfSpikesInBurst; }
            set
            {
                settingsExperiment.Analysis.BurstAnalyzer.MinNumberOfSpikesInBurst = value;
                OnChanged(nameof(MinNumberOfSpikesInBurst));
            }
        }

        public long MinBurstDuration
        {
            get
            {
                // Same unit conversion as AnalysisIntervalSize, but based on
                // SelectedMinBurstDurationUnit and the burst analyzer's MinBurstDuration in
                // microseconds.
                string unit = SelectedMinBurstDurationUnit;
                if (unit == c_unitMilliSeconds)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration * 0.001);
                }
                if (unit == c_unitSeconds)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration * 0.000001);
                }
                if (unit == c_unitMinutes)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration * 0.000001 / 60);
                }
                return 0;
            }
            set
            {
                // The write-back mirrors the getter; unlike AnalysisIntervalSize it does not
                // trigger any ROI update.
                string unit = SelectedMinBurstDurationUnit;
                if (unit == c_unitMinutes)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration = value * 1000000 * 60;
                }
                else if (unit == c_unitSeconds)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration = value * 1000000;
                }
                else if (unit == c_unitMilliSeconds)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration = value * 1000;
                }
                OnChanged(nameof(MinBurstDuration));
            }
        }

        public string SelectedMinBurstDurationUnit
        {
            get { return minBurstDurationUnit; }
            set
            {
                // Same rule as the analysis unit: the number stays and its meaning changes. 2 in s
                // switched to min stores 120,000,000 µs.
                long duration = MinBurstDuration;
                minBurstDurationUnit = value;
                MinBurstDuration = duration;
                OnChanged(nameof(SelectedMinBurstDurationUnit));
            }
        }

        public double MinBurstRateStart
        {
            // Shown as a rate in Hz, the reciprocal of the largest allowed inter-spike interval in
            // microseconds: 10,000 µs reads as 100 Hz.
            get { return 1000000.0 / settingsExperiment.Analysis.BurstAnalyzer.MaxStartInterSpikeInterval; }
            set
            {
                // The rate is rounded to 0.1 Hz before inversion, so 33.33 becomes 33.3 and the
                // interval becomes the truncated 1,000,000 / 33.3 = 30,030 µs.
                double rate = Math.Round(value, 1, MidpointRounding.AwayFromZero);
                settingsExperiment.Analysis.BurstAnalyzer.MaxStartInterSpikeInterval = (int)(1000000.0 / rate);
                OnChanged(nameof(MinBurstRateStart));
            }
        }

        public double MinBurstRateEnd
        {
            // Same reciprocal mapping as MinBurstRateStart, for the interval that ends a burst.
            get { return 1000000.0 / settingsExperiment.Analysis.BurstAnalyzer.MaxEndInterSpikeInterval; }
            set
            {
                double rate = Math.Round(value, 1, MidpointRounding.AwayFromZero);
                settingsExperiment.Analysis.BurstAnalyzer.MaxEndInterSpikeInterval = (int)(1000000.0 / rate);
                OnChanged(nameof(MinBurstRateEnd));
            }
        }

        public long MaxBurstMergeInterval
        {
            get
            {
                // Same unit conversion as MinBurstDuration, applied to the burst analyzer's
                // MaxMergeInterval in microseconds.
                string unit = SelectedMaxBurstMergeIntervalUnit;
                if (unit == c_unitMilliSeconds)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval * 0.001);
                }
                if (unit == c_unitSeconds)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval * 0.000001);
                }
                if (unit == c_unitMinutes)
                {
                    return (long)(settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval * 0.000001 / 60);
                }
                return 0;
            }
            set
            {
                string unit = SelectedMaxBurstMergeIntervalUnit;
                if (unit == c_unitMinutes)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval = value * 1000000 * 60;
                }
                else if (unit == c_unitSeconds)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval = value * 1000000;
                }
                else if (unit == c_unitMilliSeconds)
                {
                    settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval = value * 1000;
                }
                OnChanged(nameof(MaxBurstMergeInterval));
            }
        }

        public string SelectedMaxBurstMergeIntervalUnit
        {
            get { return maxBurstMergeIntervalUnit; }
            set
            {
                // Same keep-the-number rule as the other unit selectors.
                long interval = MaxBurstMergeInterval;
                maxBurstMergeIntervalUnit = value;
                MaxBurstMergeInterval = interval;
                OnChanged(nameof(SelectedMaxBurstMergeIntervalUnit));
            }
        }

        public string LabBookProject
        {
            // The lab book fields read and write the currently bound settings directly, so
            // changing the selection switches which lab book is edited; NotifyPropertiesChanged
            // refreshes them after each swap.
            get { return settingsExperiment.LabBook.Project; }
            set
            {
                settingsExperiment.LabBook.Project = value;
                OnChanged(nameof(LabBookProject));
            }
        }

        public string LabBookExperiment
        {
            get { return settingsExperiment.LabBook.Experiment; }
            set
            {
                settingsExperiment.LabBook.Experiment = value;
                OnChanged(nameof(LabBookExperiment));
            }
        }

        public string LabBookInstitution
        {
            get { return settingsExperiment.LabBook.Institution; }
            set
            {
                settingsExperiment.LabBook.Institution = value;
                OnChanged(nameof(LabBookInstitution));
            }
        }

        public string LabBookDirector
        {
            get { return settingsExperiment.LabBook.Director; }
            set
            {
                settingsExperiment.LabBook.Director = value;
                OnChanged(nameof(LabBookDirector));
            }
        }

        public string LabBookAssistant
        {
            get { return settingsExperiment.LabBook.Assistant; }
            set
            {
                settingsExperiment.LabBook.Assistant = value;
                OnChanged(nameof(LabBookAssistant));
            }
        }

        public string LabBookSolution
        {
            // Maps onto the lab book's Medium field.
            get { return settingsExperiment.LabBook.Medium; }
            set
            {
                settingsExperiment.LabBook.Medium = value;
                OnChanged(nameof(LabBookSolution));
            }
        }

        public string LabBookCompound
        {
            get { return settingsExperiment.LabBook.Compound; }
            set
            {
                settingsExperiment.LabBook.Compound = value;
                OnChanged(nameof(LabBookCompound));
            }
        }

        public string LabBookNotes
        {
            get { return settingsExperiment.LabBook.Notes; }
            set
            {
                settingsExperiment.LabBook.Notes = value;
                OnChanged(nameof(LabBookNotes));
            }
        }

        public DlgDefineSeriesViewModel CompoundSeriesViewModel
        {
            get
            {
                // An empty InfoHeadstage stands in when the selection is not a key in Controls,
                // which covers overview mode and the offline explorer.
                InfoHeadstage headstageInfo = new InfoHeadstage();
                if (instrument.Controls.ContainsKey(electrodeArrayToDisplayInResults))
                {
                    headstageInfo = instrument.Controls[electrodeArrayToDisplayInResults].HeadstageInfo;
                }
                // A new dialog view model is created on each read, over the currently bound
                // settings.
                return new DlgDefineSeriesViewModel(settingsExperiment, headstageInfo);
            }
        }

        public DlgViewLogViewModel ViewLogViewModel
        {
            // A new dialog view model is created on each read, over the explorer's experiment log.
            get { return new DlgViewLogViewModel(instrument.ExplorerControl.ExperimentLogFromFile); }
        }

        public bool ZoomDisplayPaused
        {
            // Maps directly onto ZoomingEnabled, so setting false, as selection and construction
            // do, sets ZoomingEnabled to false.
            get { return RawDataZoomDisplayViewModel.ZoomingEnabled; }
            set
            {
                RawDataZoomDisplayViewModel.ZoomingEnabled = value;
                OnChanged(nameof(ZoomDisplayPaused));
            }
        }

        public string SoftwareInfo
        {
            get
            {
                // Joins the software, plug-in and OS versions read from the loaded log with the
                // info separator.
                return instrument.ExplorerControl.ExperimentLogFromFile.SoftwareInfo.SoftwareVersion
                    + Properties.Resources.infoSeparator
                    + instrument.ExplorerControl.ExperimentLogFromFile.SoftwareInfo.PlugInVersion
                    + Properties.Resources.infoSeparator
                    + instrument.ExplorerControl.ExperimentLogFromFile.SoftwareInfo.OSVersion;
            }
        }

        public string HardwareInfo
        {
            get
            {
                // Joins device name, serial and hardware version from the loaded log, using
                // separate separator resources.
                return instrument.ExplorerControl.ExperimentLogFromFile.HardwareInfo.DeviceName
                    + Properties.Resources.hardwareSerialSeparator
                    + instrument.ExplorerControl.ExperimentLogFromFile.HardwareInfo.DeviceSerial
                    + Properties.Resources.hardwareVersionSeparator
                    + instrument.ExplorerControl.ExperimentLogFromFile.HardwareInfo.HardwareVersion;
            }
        }

        public string FirmwareInfo
        {
            get
            {
                string info = Properties.Resources.firmwareLabel;
                // Appends each firmware entry as key, comma, value after the separator. With no
                // entries, the "unknown" text follows the label.
                foreach (KeyValuePair<string, string> firmwareVersion in instrument.ExplorerControl.ExperimentLogFromFile.HardwareInfo.FirmwareVersions)
                {
                    info = info + Properties.Resources.infoSeparator + firmwareVersion.Key + ", " + firmwareVersion.Value;
                }
                if (instrument.ExplorerControl.ExperimentLogFromFile.HardwareInfo.FirmwareVersions.Count == 0)
                {
                    info += Properties.Resources.firmwareUnknown;
                }
                return info;
            }
        }

        public IReadOnlyList<string> SelectableResultPresentations
        {
            get { return selectableResultPresentations; }
        }

        public string SelectedResultPresentation
        {
            get { return resultPresentation; }
            set
            {
                // The value is not checked against the list; ApplyNewResultPresentationType parses
                // it and configures every results display immediately.
                resultPresentation = value;
                ApplyNewResultPresentationType();
                OnChanged(nameof(SelectedResultPresentation));
            }
        }

        public List<string> SelectableTemperatureControlIntervals
        {
            get { return temperatureControlTimeIntervalProvider.GetAllDescriptions(); }
        }

        public string SelectedTemperatureControlInterval
        {
            get { return temperatureControlTimeIntervalProvider.ActualDescription; }
            set
            {
                // Same validation as the other interval selectors, but the temperature chart takes
                // the width in seconds as a double rather than in microseconds.
                if (temperatureControlTimeIntervalProvider.ContainsDescription(value))
                {
                    temperatureControlTimeIntervalProvider.SelectTimeRange(value);
                    TemperatureControlsViewModel.XVisibleIntervalInSeconds = temperatureControlTimeIntervalProvider.ActualValueInSecondsD;
                    OnChanged(nameof(SelectedTemperatureControlInterval));
                }
            }
        }

        public TemperatureControlsViewModel TemperatureControlsViewModel
        {
            get { return temperatureControlsViewModel; }
            private set { temperatureControlsViewModel = value; }
        }

        public double TargetTemperature
        {
            get { return settingsExperiment.TemperatureControl.TargetTemperature; }
            set
            {
                settingsExperiment.TemperatureControl.TargetTemperature = value;
                OnChanged(nameof(TargetTemperature));
            }
        }

        public bool IsHardwareWithTemperatureControl
        {
            // Passed through from the temperature view model; its PropertyChanged handler
            // re-raises this property when the underlying value changes.
            get { return TemperatureControlsViewModel.IsHardwareWithTemperatureControl; }
        }

        public bool IsTemperatureControlDisconnected
        {
            get { return !TemperatureControlsViewModel.IsConnected; }
        }

        public string ExpanderHeader
        {
            get
            {
                // The header text depends on whether the hardware has temperature control.
                if (!TemperatureControlsViewModel.IsHardwareWithTemperatureControl)
                {
                    return Properties.Resources.expanderHeaderWithoutTemperatureControl;
                }
                return Properties.Resources.expanderHeaderWithTemperatureControl;
            }
        }
        #endregion

        //
        // construction
        //
        /// <summary>Parameterless constructor to enable design view in XAML</summary>
        /// <remarks>Usage: see also xmlns:vm="clr-namespace:BetaScreen" in MainWindow.xaml</remarks>
        public BetaScreenViewModel() : this(new BetaScreenInstrumentAnalyzer())
        {
        }

        public BetaScreenViewModel(BetaScreenInstrumentBase instrument)
        {
            this.instrument = instrument;
            // Every field that a property getter reads is prepared here before any event can reach
            // this instance.
            ApplyBasicInitializationSettings();
        }

        /// <summary>Apply initial values/settings to the viewmodel</summary>
        private void ApplyBasicInitializationSettings()
        { 
            // Offline files start with the spike and burst settings expanded; online instruments
            // start with them collapsed.
            BurstSettingsExpanded = IsOfflineInstrument;
            SpikeSettingsExpanded = IsOfflineInstrument;
            LabbookExpanded = false;
            HardwareSoftwareExpanded = false;

            // The offline dummy uses Predefined mode with no series, so IsDilutionSeriesVisible
            // and the phase timing start in a defined state.
            if (IsOfflineInstrument)
            {
                settingsDummy.ExperimentFlow.ExperimentMode = PropertyExperimentFlow.enExperimentMode.Predefined;
                settingsDummy.PredefinedSeries.Clear();
            }

            // The collections must exist before the setters below, which loop over them; with no
            // layout yet they stay empty.
            HeadstageControlPanelViewModels = new ObservableCollection<HeadstageControlPanelViewModel>();
            RawDataOverviewDisplaysViewModels = new ObservableCollection<RawDataOverviewDisplaysViewModel>();
            RawDataZoomDisplayViewModel = new RawDataZoomDisplayViewModel();

            // Applying to the still-empty overview collection changes nothing now;
            // UpdateRawDataOverviewDisplays reapplies the interval to each newly built display.
            overviewVoltageResolutionInterval = new VoltageResolutionInterval(100);
            ApplyOverviewVoltageResolutionInterval(overviewVoltageResolutionInterval);

            // Selectable overview widths in seconds, from 10 s to 2 h, with 300 s selected at
            // first.
            List<decimal> timeRangeList = new List<decimal>();
            timeRangeList.Add(10.0m);
            timeRangeList.Add(30.0m);
            timeRangeList.Add(60.0m);
            timeRangeList.Add(300.0m);
            timeRangeList.Add(600.0m);
            timeRangeList.Add(1800.0m);
            timeRangeList.Add(3600.0m);
            timeRangeList.Add(7200.0m);
            overviewTimeIntervalProvider.InitTimeRange(timeRangeList, 300.0m);// default value is 300s
            // Assigning the provider's own description runs the setter, which pushes the
            // microsecond width to the displays and raises the change.
            SelectedOverviewInterval = overviewTimeIntervalProvider.ActualDescription;

            // The zoom view model already exists, so its Y range and labels are set at once.
            zoomVoltageResolutionInterval = new VoltageResolutionInterval(100);
            ApplyZoomVoltageResolutionInterval(zoomVoltageResolutionInterval);

            List<decimal> timeRangeList2 = new List<decimal>();
            timeRangeList2.Add(1.0m);
            timeRangeList2.Add(5.0m);
            timeRangeList2.Add(10.0m);
            timeRangeList2.Add(30.0m);
            timeRangeList2.Add(60.0m);
            // Zoom widths run from 1 s to 60 s, and the default of 5 s becomes 5,000,000 µs on the
            // zoom display.
            zoomTimeIntervalProvider.InitTimeRange(timeRangeList2, 5.0m);// default value is 5s
            SelectedZoomInterval = zoomTimeIntervalProvider.ActualDescription;

            // Must exist before SetAvailableResultUnits, because choosing a presentation loops
            // over the results displays.
            ResultsDisplaysViewModels = new ObservableCollection<ResultsDisplaysViewModel>();

            // settingsExperiment must be bound before ApplySettingsToDisplays and before
            // ShowThresholdsOverview, because both read the analyzer settings.
            settingsExperiment = settingsDummy;
            ApplySettingsToDisplays();

            // Sets ZoomingEnabled to false on the zoom view model.
            ZoomDisplayPaused = false;

            ShowSpikesOverview = true;
            ShowBurstsOverview = true;
            ShowExperimentPhasesOverview = true;
            // This setter calls UpdateSpikeThreshHolds, which reads the detector target from the
            // dummy settings bound above.
            ShowThresholdsOverview = true;
            ShowMarkersOverview = true;
            ShowROIsOverview = true;

            ShowSpikesZoom = true;
            ShowBurstsZoom = false;

            TemperatureControlExpanded = true;
            ExperimentSettingsExpanded = true;

            // Created and subscribed before the temperature interval is selected, because that
            // setter writes XVisibleIntervalInSeconds into it.
            TemperatureControlsViewModel = new TemperatureControlsViewModel();
            TemperatureControlsViewModel.PropertyChanged += TemperatureControlsViewModel_PropertyChanged;

            // Temperature chart widths of 1 min, 10 min and 1 h, with 600 s selected at first.
            List<decimal> timeRangeList3 = new List<decimal>();
            timeRangeList3.Add(60.0m);
            timeRangeList3.Add(600.0m);
            timeRangeList3.Add(3600.0m);
            temperatureControlTimeIntervalProvider.InitTimeRange(timeRangeList3, 600.0m);
            SelectedTemperatureControlInterval = temperatureControlTimeIntervalProvider.ActualDescription;

            CmdOverview = new ActionCommand(CmdOverview_Execute, CmdOverview_CanExecute);
            CmdFakeData = new ActionCommand(CmdFakeData_Execute, CmdFakeData_CanExecute);
            CmdResetZoom = new ActionCommand(CmdResetZoom_Execute, CmdResetZoom_CanExecute);
            CmdExportResults = new ActionCommand(CmdExportResults_Execute, CmdExportResults_CanExecute);
            // With no layout and no selection yet, the list holds the six parameters and the
            // electrode entry; FOPP is selected, which runs ApplyNewResultPresentationType once.
            SetAvailableResultUnits(Results.enParameter.FOPP);

            // Instrument events are subscribed last, so a layout or state event always finds every
            // collection and command ready.
            instrument.EvtMeaLayoutChanged += Instrument_EvtMeaLayoutChanged;
            instrument.EvtExperimentState += Instrument_EvtExperimentState;
        }

        private void TemperatureControlsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises temperature state under this view model's property names, so bindings to
            // the wrapper properties update.
            if (e.PropertyName == nameof(TemperatureControlsViewModel.IsConnected))
            {
                OnChanged(nameof(IsTemperatureControlDisconnected));
            }
            else if (e.PropertyName == nameof(TemperatureControlsViewModel.IsHardwareWithTemperatureControl))
            {
                OnChanged(nameof(IsHardwareWithTemperatureControl));
                OnChanged(nameof(ExpanderHeader));
            }
        }

        /// <summary>Update list of selectable result dispay types</summary>
        void SetAvailableResultUnits(Results.enParameter? preferredParameter = null)
        {
            // The list is rebuilt from scratch on every call, so electrode entries from a
            // previously selected array disappear.
            selectableResultPresentations = new List<string>();

            // Add channel independent presentations
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.SpikeCount, false));
            // The six parameters and the electrode entry are always offered, whatever is selected.
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.BurstCount, false));
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.FOPP, false));
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.BurstDuration, false));
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.InterBurstInterval, false));
            selectableResultPresentations.Add(Results.GetResultLabel(Results.enParameter.SpikesPerBurst, false));

            // Add electrode presentation
            selectableResultPresentations.Add(Results.GetResultLabel(null, true));

            // Electrodes of the selected headstage
            if (meaLayout != null && electrodeArrayToDisplayInResults != c_headstageIdDummy)
            {
                // Only electrodes of the selected array are listed, by name and in layout order;
                // overview mode adds none.
                foreach (MeaElectrode e in meaLayout.electrodes)
                {
                    if (e.ArrayIndex == electrodeArrayToDisplayInResults)
                    {
                        selectableResultPresentations.Add(e.Name);
                    }
                }
            }

            // Raised before the selection changes, so the bound list already contains the value
            // selected next.
            OnChanged(nameof(SelectableResultPresentations));

            // Attempt to select preferred result type
            string descriptionOfPreferredParameter = preferredParameter.HasValue ? Results.GetResultLabel(preferredParameter.Value, false) : "";
            // The preferred parameter wins if its label is listed. Otherwise the current choice is
            // kept if still listed, or replaced by the first entry, the spike count label. Keeping
            // the choice does not re-apply it, so callers that need a refresh call
            // ApplyNewResultPresentationType themselves.
            if (preferredParameter != null && selectableResultPresentations.Contains(descriptionOfPreferredParameter))
            {
                SelectedResultPresentation = descriptionOfPreferredParameter;
            }
            // Keep old setting, if possible, otherwise default to first one in list
            else if (!selectableResultPresentations.Contains(SelectedResultPresentation))
            {
                SelectedResultPresentation = selectableResultPresentations.First();
            }
        }

        /// <summary>Enforce result presentation setting to all result displays</summary>
        private void ApplyNewResultPresentationType()
        {
            // Default: a specific parameter for all experiments, or for all channels of the selected headstage
            ResultsDisplaysViewModel.enResultPresentation selectedResultPresentation = electrodeArrayToDisplayInResults != c_headstageIdDummy
                ? ResultsDisplaysViewModel.enResultPresentation.AllChannelsSpecificParameter
                : ResultsDisplaysViewModel.enResultPresentation.AllExperimentsSpecificParameter;

            // GetParameterFromString returns a parameter for a plain result label; for other
            // labels it returns null and reports through isCommonParameter whether the label is
            // the common header view or an electrode name.
            bool isCommonParameter;
            Nullable<Results.enParameter> parameter = Results.GetParameterFromString(SelectedResultPresentation, out isCommonParameter);

            // GetParameterFromString sets isCommonParameter to TRUE,
            //    if the presentation is not shown for a specific electrode (and the values for parameter are not given in the header)
            int electrodeIDForResults = -1;

            // A recognized parameter keeps the default mode: per channel with a selection, per
            // experiment in overview mode.
            if (parameter == null)
            {
                if (isCommonParameter)
                {
                    // Values are given in header, which is shown VERTICALLY if NO headstage is selected
                    if (electrodeArrayToDisplayInResults == c_headstageIdDummy)
                    {
                        selectedResultPresentation = ResultsDisplaysViewModel.enResultPresentation.MetaAllParameterVertical;
                    }
                    else
                    {
                        // Values are given in header, which is shown HORIZONTALLY if a headstage IS selected
                        selectedResultPresentation = ResultsDisplaysViewModel.enResultPresentation.MetaAllParameterHorizontal;
                    }
                }
                else
                {
                    // All parameters of a single electrode
                    selectedResultPresentation = ResultsDisplaysViewModel.enResultPresentation.SingleChannelAllParameter;

                    // Resolves the selected electrode name within the focused array into the
                    // layout electrode ID; without a layout or selection the ID stays -1.
                    if (meaLayout != null && electrodeArrayToDisplayInResults != c_headstageIdDummy)
                    {
                        foreach (MeaElectrode e in meaLayout.electrodes)
                        {
                            if (e.ArrayIndex == electrodeArrayToDisplayInResults
                                && SelectedResultPresentation == e.Name)
                            {
                                electrodeIDForResults = e.ID;
                                break;
                            }
                        }
                    }
                }
            }

            // Each results display looks up the electrode with that ID in its own array (matched
            // by v.ID) and takes its hardware ID for single-channel views.
            foreach (ResultsDisplaysViewModel v in ResultsDisplaysViewModels)
            {
                int? forHardwareChannelID = null;
                if (meaLayout != null)
                {
                    foreach (MeaElectrode e in meaLayout.electrodes)
                    {
                        if (e.ArrayIndex == v.ID
                            && e.ID == electrodeIDForResults)
                        {
                            forHardwareChannelID = e.HardwareID;
                            break;
                        }
                    }
                }

                // Set result type to every single display...
                if (selectedResultPresentation != ResultsDisplaysViewModel.enResultPresentation.SingleChannelAllParameter
                    || forHardwareChannelID != null)
                {
                    // Displays receive the presentation unless single-channel mode found no
                    // matching electrode in their array; those are cleared instead of showing
                    // another channel's data.
                    v.SetResultPresentation(selectedResultPresentation, parameter, forHardwareChannelID);
                }
                // ... except, when not relevant
                else
                {
                    v.ClearDisplays(); // if the channel is irrelevant, erase it's display
                }
            }

            // Spans can depend on the presentation, so the results grid is measured again.
            UpdateResultSizes();

            // Common presentation inside header: refresh yLabel content
            IsResultsYAxisLabelVisible = ResultsDisplaysViewModel.CommonYAxisLabels(selectedResultPresentation);
            // The common Y label is the resource prefix followed by the parameter's description;
            // the parameter is null for header and electrode views.
            ResultsYAxisLabelContent = Properties.Resources.commonYAxis + ResultsDisplaysViewModel.GetYAxisDescription(parameter);
        }

        /// <summary>Report status changes of currently focused experiment</summary>
        private void Instrument_EvtExperimentState(ControlExperiment.StateEventArgs e)
        {
            // Experiment state decides which settings are editable, so the three gating properties
            // are raised on every state event.
            OnChanged(nameof(ExperimentSettingsInputEnabled));
            OnChanged(nameof(AnalyzerSettingsInputEnabled));
            OnChanged(nameof(DilutionSeriesEnabled));
        }

        /// <summary>React on new Mea</summary>
        private void Instrument_EvtMeaLayoutChanged(BetaScreenInstrumentBase.MeaLayoutEventArgs e)
        {
            // The layout is stored first, because every display built below reads it.
            meaLayout = e.MeaLayout;

            // Headstage panels and temperature controllers exist only for live instruments.
            if (IsOnlineInstrument)
            {
                UpdateAvailableAnalysisInstruments();
                UpdateTemperatureController();
            }

            // Overview and results displays are rebuilt for both instrument kinds, one per
            // headstage online or one for the file offline.
            UpdateRawDataOverviewDisplays();
            UpdateResultsDisplays();

            // Preselect first electrode array
            int initialElectrodeArrayToDisplayInResults = -1;
            // Picks the first array that is not a placeholder; without array info, or with only
            // placeholders, the selection stays -1.
            if (meaLayout?.MultiWellInfo?.MultiwellArrayInfo?.ElectrodeArrayInfos != null)
            {
                foreach (ElectrodeArrayInfo arrayInfo in meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    if (!arrayInfo.IsPlaceholder)
                    {
                        initialElectrodeArrayToDisplayInResults = arrayInfo.ArrayIndex;
                        break;
                    }
                }
            }
            
            // Selecting -1 drops to the dummy settings and hides every display whose ID is not -1;
            // a real index shows only that array's displays.
            ProcessSelectionInSettingsExpander(initialElectrodeArrayToDisplayInResults);
            if (IsOnlineInstrument)
            {
                // Online, the zoom display moves to the first electrode of the chosen array, so
                // that array needs at least one electrode, because First throws on an empty
                // sequence.
                if (initialElectrodeArrayToDisplayInResults >= 0)
                {
                    // select first channel of this headstage
                    MeaElectrode electrode = meaLayout.Electrodes(initialElectrodeArrayToDisplayInResults).First();

                    // indirect call: electrode clicked == select raw data channel
                    ProcessClickedOnElectrodeDisplayInRawDataDisplays(new RawDataOverviewDisplayViewModel.DisplayClickedEventArgs(electrode.HardwareID, electrode.Name));
                }
            }

            // Raised after the rebuild, so the view reads counts, labels and settings of the new
            // layout.
            NotifyPropertiesChanged();

            // To update names of displays
            SetAvailableResultUnits();
        }

        /// <summary>Remove old headstages and generate viewmodels for the real ones</summary>
        private void UpdateAvailableAnalysisInstruments()
        {
            // Handlers on old panels are removed before they are dropped, so discarded panels can
            // no longer change the selection.
            foreach (HeadstageControlPanelViewModel hs in HeadstageControlPanelViewModels)
            {
                hs.EvtFocusClicked -= ProcessFocusClickOnExperimentForSettingsExpander;
            }
            HeadstageControlPanelViewModels.Clear();

            foreach (ControlHeadstage h in instrument.Controls.Values)
            {
                HeadstageControlPanelViewModel hvm = new HeadstageControlPanelViewModel(h);
                // The single-experiment flag is true only when exactly one headstage exists.
                hvm.IsSingleExperiment = instrument.Controls.Count == 1;
                hvm.EvtFocusClicked += ProcessFocusClickOnExperimentForSettingsExpander;
                HeadstageControlPanelViewModels.Add(hvm);
            }
        }

        /// <summary>Update temperature controllers visible in the settings expander</summary>
        private void UpdateTemperatureController()
        {
            // One temperature control per headstage, in the enumeration order of Controls.
            List<TemperatureControl.TemperatureControl> newTemperatureControls = new List<TemperatureControl.TemperatureControl>();
            foreach (ControlHeadstage h in instrument.Controls.Values)
            {
                newTemperatureControls.Add(h.TemperatureControl);
            }

            TemperatureControlsViewModel.Initialize(newTemperatureControls);
            // Temperature-dependent properties and all others are raised once the controllers are
            // swapped.
            NotifyPropertiesChanged();
        }

        /// <summary>Update results displays, columns and rows</summary>
        private void UpdateResultsDisplays()
        {
            // Old results displays are dropped, because their IDs and layout may no longer match.
            ResultsDisplaysViewModels.Clear();

            if (IsOnlineInstrument)
            {
                // One results display per headstage
                foreach (ControlHeadstage h in instrument.Controls.Values)
                {
                    // Each results display is named after its headstage label and takes its ID
                    // from the headstage.
                    ResultsDisplaysViewModel newResultViewModel_ = new ResultsDisplaysViewModel(h, meaLayout);
                    newResultViewModel_.Name = h.HeadstageInfo.Label;
                    ResultsDisplaysViewModels.Add(newResultViewModel_);
                }
            }
            else
            {
                // Offline there is exactly one results display, fed by the explorer and named with
                // the file data resource.
                ResultsDisplaysViewModel newResultViewModel_ = new ResultsDisplaysViewModel(instrument.ExplorerControl, meaLayout);
                newResultViewModel_.Name = Properties.Resources.fileData;
                ResultsDisplaysViewModels.Add(newResultViewModel_);
            }

            // The grid size must follow the new displays before the view lays them out.
            UpdateResultSizes();
        }
        
        /// <summary>Update columns and rows while taking into account non-converted arrangements</summary>
        private void UpdateResultSizes()
        {
            // Maps each starting column or row to the widest span that begins there. Example:
            // spans (col 0, 2), (col 0, 1) and (col 3, 1) give {0:2, 3:1}. Gaps 1 and 2 are then
            // filled with 0, and each entry counts at least 1, so the total is 2+1+1+1 = 5
            // columns.
            Dictionary<int, int> widthPerColumn = new Dictionary<int, int>();
            Dictionary<int, int> heightPerRow = new Dictionary<int, int>();

            // Find out, how many columns and rows to consider, taking also those
            // inbetween into account, which are not filled
            foreach (ResultsDisplaysViewModel resultsDisplayViewModel in ResultsDisplaysViewModels)
            {
                if (!widthPerColumn.ContainsKey(resultsDisplayViewModel.ColumnIndexDisplaySet))
                {
                    widthPerColumn.Add(resultsDisplayViewModel.ColumnIndexDisplaySet, resultsDisplayViewModel.ColumnCountDisplaySet);
                }
                else if (resultsDisplayViewModel.ColumnCountDisplaySet > widthPerColumn[resultsDisplayViewModel.ColumnIndexDisplaySet])
                {
                    widthPerColumn[resultsDisplayViewModel.ColumnIndexDisplaySet] = resultsDisplayViewModel.ColumnCountDisplaySet;
                }

                if (!heightPerRow.ContainsKey(resultsDisplayViewModel.RowIndexDisplaySet))
                {
                    heightPerRow.Add(resultsDisplayViewModel.RowIndexDisplaySet, resultsDisplayViewModel.RowCountDisplaySet);
                }
                else if (resultsDisplayViewModel.RowCountDisplaySet > heightPerRow[resultsDisplayViewModel.RowIndexDisplaySet])
                {
                    heightPerRow[resultsDisplayViewModel.RowIndexDisplaySet] = resultsDisplayViewModel.RowCountDisplaySet;
                }
            }

            // Adds zero-width entries for every index below the largest start, so empty columns
            // between displays still take a grid slot.
            if (widthPerColumn.Count > 0)
            {
                for (int i = 0; i < widthPerColumn.Keys.Max(); i++)
                {
                    if (!widthPerColumn.ContainsKey(i))
                    {
                        widthPerColumn.Add(i, 0);
                    }
                }
            }

            if (heightPerRow.Count > 0)
            {
                for (int i = 0; i < heightPerRow.Keys.Max(); i++)
                {
                    if (!heightPerRow.ContainsKey(i))
                    {
                        heightPerRow.Add(i, 0);
                    }
                }
            }

            // Each slot counts at least once, so zero-width gaps add one column. With no displays
            // both counts end at 0.
            int columns = 0;
            foreach (int i in widthPerColumn.Values)
            {
                columns += Math.Max(1, i);
            }

            int rows = 0;
            foreach (int i in heightPerRow.Values)
            {
                rows += Math.Max(1, i);
            }

            // These setters also raise the star-string properties that depend on the counts.
            ResultsDisplayColumnCount = columns;
            ResultsDisplayRowCount = rows;
        }

        /// <summary>Update raw data displays, columns and rows</summary>
        private void UpdateRawDataOverviewDisplays()
        {
            // Detaches the click handlers before the displays are rebuilt.
            RemoveRawDataOverviewDisplays();
            
            // One overview per headstage ID online, or one for the explorer's ID offline.
            if (IsOnlineInstrument)
            {
                foreach (ControlHeadstage controlHeadstage in instrument.Controls.Values)
                {
                    AddSingleRawDataOverviewDisplay(controlHeadstage.ID, meaLayout);
                }
            }
            else
            {
                AddSingleRawDataOverviewDisplay(instrument.ExplorerControl.ID, meaLayout);
            }

            // Grid counts are derived from the new displays' positions.
            UpdateOverviewDisplayPosition();

            // New displays do not have the current Y range yet, so the stored interval is applied
            // to each of them.
            ApplyOverviewVoltageResolutionInterval(overviewVoltageResolutionInterval);
        }

        /// <summary>Remove all raw data overview displays</summary>
        private void RemoveRawDataOverviewDisplays()
        {
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                // Unsubscribes before clearing, so removed displays can no longer move the zoom
                // selection.
                overviewDisplay.EvtElectrodeDisplayClicked -= ProcessClickedOnElectrodeDisplayInRawDataDisplays;
            }
            RawDataOverviewDisplaysViewModels.Clear();
        }

        /// <summary>Add a single raw data overview display</summary>
        private void AddSingleRawDataOverviewDisplay(int id, MeaLayout meaLayout)
        {
            // Create from headstage
            RawDataOverviewDisplaysViewModel newOverview = new RawDataOverviewDisplaysViewModel(id, meaLayout, IsOfflineInstrument)
            {
                XVisibleIntervalInMicroSeconds = (long)(overviewTimeIntervalProvider.ActualValueInSeconds * 1000000), // convert to µs for chart
                XAxisDescription = Properties.Resources.descriptionXAxisCollectiveOverview,
                ShowSpikes = ShowSpikesOverview,
                ShowBursts = ShowBurstsOverview
            }; 
            // Clicks on electrodes in any overview are routed to the zoom selection logic.
            newOverview.EvtElectrodeDisplayClicked += ProcessClickedOnElectrodeDisplayInRawDataDisplays;

            RawDataOverviewDisplaysViewModels.Add(newOverview);
        }

        /// <summary>Update display parameters based on raw data overview display configuration</summary>
        private void UpdateOverviewDisplayPosition()
        {
            // Same measuring rule as UpdateResultSizes, applied to the overview displays: spans
            // (row 0, 1) and (row 2, 1) fill row 1 with 0, giving 1+1+1 = 3 rows.
            Dictionary<int, int> widthPerColumn = new Dictionary<int, int>();
            Dictionary<int, int> heightPerRow = new Dictionary<int, int>();

            // Find out, how many columns and rows to consider, taking also those
            // inbetween into account, which are not filled
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                if (!widthPerColumn.ContainsKey(overviewDisplay.ColumnIndexDisplaySet))
                {
                    widthPerColumn.Add(overviewDisplay.ColumnIndexDisplaySet, overviewDisplay.ColumnCountDisplaySet);
                }
                else if (overviewDisplay.ColumnCountDisplaySet > widthPerColumn[overviewDisplay.ColumnIndexDisplaySet])
                {
                    widthPerColumn[overviewDisplay.ColumnIndexDisplaySet] = overviewDisplay.ColumnCountDisplaySet;
                }

                if (!heightPerRow.ContainsKey(overviewDisplay.RowIndexDisplaySet))
                {
                    heightPerRow.Add(overviewDisplay.RowIndexDisplaySet, overviewDisplay.RowCountDisplaySet);
                }
                else if (overviewDisplay.RowCountDisplaySet > heightPerRow[overviewDisplay.RowIndexDisplaySet])
                {
                    heightPerRow[overviewDisplay.RowIndexDisplaySet] = overviewDisplay.RowCountDisplaySet;
                }
            }

            if (widthPerColumn.Count > 0)
            {
                for (int i = 0; i < widthPerColumn.Keys.Max(); i++)
                {
                    if (!widthPerColumn.ContainsKey(i))
                    {
                        widthPerColumn.Add(i, 0);
                    }
                }
            }

            if (heightPerRow.Count > 0)
            {
                for (int i = 0; i < heightPerRow.Keys.Max(); i++)
                {
                    if (!heightPerRow.ContainsKey(i))
                    {
                        heightPerRow.Add(i, 0);
                    }
                }
            }

            int columns = 0;
            foreach (int i in widthPerColumn.Values)
            {
                columns += Math.Max(1, i);
            }

            int rows = 0;
            foreach (int i in heightPerRow.Values)
            {
                rows += Math.Max(1, i);
            }

            RawDataDisplayColumnCount = columns;
            RawDataDisplayRowCount = rows;
        }
        
        private void ProcessClickedOnElectrodeDisplayInRawDataDisplays(RawDataOverviewDisplayViewModel.DisplayClickedEventArgs e)
        {
            // Electrode clicks only take effect for live instruments; offline clicks are ignored.
            if (IsOnlineInstrument)
            {
                ProcessClickedOnElectrodeDisplayInRawDataDisplays_OnlineData(e);
            }
        }

        private void ProcessClickedOnElectrodeDisplayInRawDataDisplays_OnlineData(RawDataOverviewDisplayViewModel.DisplayClickedEventArgs e)
        {
            // Stores the channel used to filter zoom data, and tells every overview which channel
            // to highlight.
            selectedHardwareChannelID = e.HwChannelID;
            foreach (RawDataOverviewDisplaysViewModel overview in RawDataOverviewDisplaysViewModels)
            {
                overview.SetElectrodeSelection(selectedHardwareChannelID);
            }

            string electrodeName = "";
            if (meaLayout != null)
            {
                // The label comes from the layout when one exists; an empty result falls back to
                // the hardware ID's digits, so channel 17 is labelled 17.
                electrodeName = Nomenclature.CreateElectrodeLabel(meaLayout, e.HwChannelID);
            }

            if (electrodeName == "") electrodeName = e.HwChannelID.ToString();

            // The zoom display switches to the channel under the label computed above.
            RawDataZoomDisplayViewModel.SetChannel(selectedHardwareChannelID, electrodeName);
                        
            ZoomDisplayPaused = false; // to restart X axis

        }

        /// <summary>Select the headstage whose focus was clicked</summary>
        private void ProcessFocusClickOnExperimentForSettingsExpander(HeadstageControlPanelViewModel.ClickEventArgs e)
        {
            // A focus click on a headstage panel selects that headstage, just as the layout
            // handler does.
            ProcessSelectionInSettingsExpander(e.ID);
        }

        private void ProcessSelectionInSettingsExpander(int headstageId)
        {
            if (IsOnlineInstrument)
            {
                // Only IDs present in Controls are accepted; others fall back to the dummy
                // settings and no temperature focus.
                if (instrument.Controls.ContainsKey(headstageId))
                {
                    // Selection, bound settings and temperature focus are switched together, so
                    // every settings binding refers to one headstage.
                    electrodeArrayToDisplayInResults = headstageId;
                    // Change all property bindings of settings panel via new settings
                    settingsExperiment = instrument.Controls[headstageId].Settings; 
                    TemperatureControlsViewModel.FocusedChannelID = headstageId;
                    // If the zoomed channel lies in another array, the zoom moves to the electrode
                    // at the same grid row and column in the new array. A channel unknown to the
                    // layout falls back to the new array's first electrode. Example: row 2, column
                    // 3 of array 0 becomes row 2, column 3 of the new array.
                    if (meaLayout != null
                        && electrodeArrayToDisplayInResults != meaLayout.GetArrayFromHardwareID(selectedHardwareChannelID))
                    {
                        MeaElectrode eHWSelected = meaLayout.GetElectrodeFromHardwareID(selectedHardwareChannelID);
                        MeaElectrode eHWSelectedInOtherHS = null;
                        if (eHWSelected == null)
                        {
                            if (meaLayout.Electrodes(electrodeArrayToDisplayInResults).Count > 0)
                            {
                                eHWSelectedInOtherHS = meaLayout.Electrodes(electrodeArrayToDisplayInResults).First();
                            }
                        }
                        else
                        {
                            eHWSelectedInOtherHS = meaLayout.GetElectrodeFromRowCol(eHWSelected.GridRow, eHWSelected.GridColumn, electrodeArrayToDisplayInResults);
                        }

                        // Re-selects only if a target exists and is a different channel, which
                        // avoids resetting the zoom for no reason.
                        if (eHWSelectedInOtherHS != null
                            && selectedHardwareChannelID != eHWSelectedInOtherHS.HardwareID)
                        {
                            ProcessClickedOnElectrodeDisplayInRawDataDisplays(new RawDataOverviewDisplayViewModel.DisplayClickedEventArgs(eHWSelectedInOtherHS.HardwareID, eHWSelectedInOtherHS.Name));
                        }
                    }
                }
                else
                {
                    electrodeArrayToDisplayInResults = c_headstageIdDummy;
                    settingsExperiment = settingsDummy; // Change to no selection for settings expander
                    TemperatureControlsViewModel.FocusedChannelID = c_headstageIdDummy;
                }
            }
            else
            {
                // Offline the only valid ID is the explorer's; any other value falls back to the
                // dummy settings.
                if (instrument.ExplorerControl.ID == headstageId)
                {
                    electrodeArrayToDisplayInResults = headstageId;
                    settingsExperiment = instrument.ExplorerControl.Settings;
                }
                else
                {
                    electrodeArrayToDisplayInResults = c_headstageIdDummy;
                    settingsExperiment = settingsDummy;
                }
            }

            // Exactly the panel with the matching ID gets focus, and with the dummy ID none does.
            foreach (HeadstageControlPanelViewModel hs in HeadstageControlPanelViewModels)
            {
                hs.ExperimentHasFocus = hs.ID == headstageId;
            }

            // Shows only the displays of the selected ID, so with an unknown ID all raw displays
            // are hidden.
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                raw.IsVisible = raw.ID == headstageId;
            }

            foreach (ResultsDisplaysViewModel resultViewModel in ResultsDisplaysViewModels)
            {
                resultViewModel.IsVisible = resultViewModel.ID == headstageId;
            }

            // The units are chosen from the newly bound settings, so this must run after the swap
            // above.
            ApplySettingsToDisplays();

            SetAvailableResultUnits();

            // Called explicitly, because SetAvailableResultUnits re-applies only when the selected
            // label changes.
            ApplyNewResultPresentationType();

            // Threshold lines depend on the new settings' detector target.
            UpdateSpikeThreshHolds();

            NotifyPropertiesChanged();
        }

        /// <summary>Select suitable time units for the current burst and analysis interval settings</summary>
        private void ApplySettingsToDisplays()
        {
            // Works on microseconds. Milliseconds become seconds once the value is a whole number
            // of seconds of at least 1 s. Any other value of at least 1 s, and anything below 1 s,
            // forces milliseconds. Example: 2,000,000 switches ms to s, 1,500,000 and 500,000
            // force ms, and 120,000,000 under min stays min. The field is set directly, so the
            // stored value does not change.
            if (minBurstDurationUnit == c_unitMilliSeconds
                && settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration >= 1 * 1000000
                && settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration % 1000000 == 0)
            {
                minBurstDurationUnit = c_unitSeconds;
            }
            else if ((settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration >= 1 * 1000000 && settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration % 1000000 != 0)
                || settingsExperiment.Analysis.BurstAnalyzer.MinBurstDuration < 1 * 1000000)
            {
                minBurstDurationUnit = c_unitMilliSeconds;
            }
            OnChanged(nameof(SelectedMinBurstDurationUnit));

            // Same unit rule for the merge interval.
            if (maxBurstMergeIntervalUnit == c_unitMilliSeconds
                && settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval >= 1 * 1000000
                && settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval % 1000000 == 0)
            {
                maxBurstMergeIntervalUnit = c_unitSeconds;
            }
            else if ((settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval >= 1 * 1000000 && settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval % 1000000 != 0)
                || settingsExperiment.Analysis.BurstAnalyzer.MaxMergeInterval < 1 * 1000000)
            {
                maxBurstMergeIntervalUnit = c_unitMilliSeconds;
            }
            OnChanged(nameof(SelectedMaxBurstMergeIntervalUnit));

            // Same unit rule for the analysis interval. It can pick milliseconds, which
            // SelectableAnalysisIntervalUnits does not list.
            if (analysisBurstIntervalUnit == c_unitMilliSeconds
                && settingsExperiment.Analysis.Statistics.DefaultRoiSize >= 1 * 1000000
                && settingsExperiment.Analysis.Statistics.DefaultRoiSize % 1000000 == 0)
            {
                analysisBurstIntervalUnit = c_unitSeconds;
            }
            else if ((settingsExperiment.Analysis.Statistics.DefaultRoiSize >= 1 * 1000000 && settingsExperiment.Analysis.Statistics.DefaultRoiSize % 1000000 != 0)
                || settingsExperiment.Analysis.Statistics.DefaultRoiSize < 1 * 1000000)
            {
                analysisBurstIntervalUnit = c_unitMilliSeconds;
            }
            OnChanged(nameof(SelectedAnalysisIntervalSizeUnit));
        }
        
        private void UpdateSpikeThreshHolds()
        {
            bool showPos = false, showNeg = false;
            // A target of Any shows both lines, Positive only rising and Negative only falling;
            // with the overview flag off both lines are hidden.
            if (ShowThresholdsOverview)
            {
                showPos = settingsExperiment.Analysis.SpikeDetector.Target == PropertySpikeDetector.enTarget.Any || settingsExperiment.Analysis.SpikeDetector.Target == PropertySpikeDetector.enTarget.Positive ? true : false;
                showNeg = settingsExperiment.Analysis.SpikeDetector.Target == PropertySpikeDetector.enTarget.Any || settingsExperiment.Analysis.SpikeDetector.Target == PropertySpikeDetector.enTarget.Negative ? true : false;
            }
            foreach (RawDataOverviewDisplaysViewModel overview in RawDataOverviewDisplaysViewModels)
            {
                overview.ShowThresholdsRising = showPos;
                overview.ShowThresholdsFalling = showNeg;
            }
        }

        /// <summary>
        /// Raises every property derived from settingsExperiment, the selection or the layout.
        /// Changes made by swapping objects instead of calling setters need this to reach the view.
        /// </summary>
        public void NotifyPropertiesChanged()
        {
            OnChanged(nameof(SelectedExperimentMode));
            OnChanged(nameof(WashInDuration));
            OnChanged(nameof(TestDuration));

            OnChanged(nameof(AnalysisIntervalSize));
            OnChanged(nameof(SelectedSpikeDetectorTarget));
            OnChanged(nameof(ThresholdFactor));
            OnChanged(nameof(SpikeDeadTime));
            OnChanged(nameof(MinNumberOfSpikesInBurst));
            OnChanged(nameof(MinBurstDuration));
            OnChanged(nameof(MinBurstRateStart));
            OnChanged(nameof(MinBurstRateEnd));
            OnChanged(nameof(MaxBurstMergeInterval));

            OnChanged(nameof(LabBookProject));
            OnChanged(nameof(LabBookExperiment));
            OnChanged(nameof(LabBookInstitution));
            OnChanged(nameof(LabBookDirector));
            OnChanged(nameof(LabBookAssistant));
            OnChanged(nameof(LabBookSolution));
            OnChanged(nameof(LabBookCompound));
            OnChanged(nameof(LabBookNotes));

            OnChanged(nameof(SettingsLabelText));
            OnChanged(nameof(IsSettingsLabelVisible));
            OnChanged(nameof(BorderColor));
            OnChanged(nameof(BackColor));
            OnChanged(nameof(SettingsExpanderEnabled));
            OnChanged(nameof(IsOverviewButtonVisible));

            OnChanged(nameof(ExperimentSettingsInputEnabled));
            OnChanged(nameof(AnalyzerSettingsInputEnabled));
            OnChanged(nameof(DilutionSeriesEnabled));

            OnChanged(nameof(SoftwareInfo));
            OnChanged(nameof(HardwareInfo));
            OnChanged(nameof(FirmwareInfo));

            OnChanged(nameof(IsDilutionSeriesVisible));
            OnChanged(nameof(DilutionSeriesLabel));
            OnChanged(nameof(IsPhaseTimingVisible));
            OnChanged(nameof(IsAnalysisIntervalVisible));

            OnChanged(nameof(RawDataDisplayStarColumns));
            OnChanged(nameof(RawDataDisplayStarRows));
            OnChanged(nameof(RawDataDisplayColumnCount));
            OnChanged(nameof(RawDataDisplayRowCount));
            OnChanged(nameof(ResultsDisplayStarColumns));
            OnChanged(nameof(ResultsDisplayStarRows));
            OnChanged(nameof(ResultsDisplayColumnCount));
            OnChanged(nameof(ResultsDisplayRowCount));
            OnChanged(nameof(ResultsYAxisLabelContent));
            OnChanged(nameof(IsResultsYAxisLabelVisible));

            OnChanged(nameof(TargetTemperature));
            OnChanged(nameof(IsHardwareWithTemperatureControl));
            OnChanged(nameof(IsTemperatureControlDisconnected));
            OnChanged(nameof(ExpanderHeader));

            OnChanged(nameof(LogFileLoaded));
            OnChanged(nameof(LogFilePathLabelShort));
            OnChanged(nameof(LogFilePathFull));
            OnChanged(nameof(FileDurationLabel));

            OnChanged(nameof(ShowExperimentPhasesOverview));
            OnChanged(nameof(ShowThresholdsOverview));
            OnChanged(nameof(ShowMarkersOverview));
            OnChanged(nameof(IsMarkersCheckBoxVisible));
            OnChanged(nameof(ShowROIsOverview));
            OnChanged(nameof(IsROIsCheckBoxVisible));
        }

        private void CmdOverview_Execute(object o)
        {
            // Overview mode: no panel has focus and every overview and results display is visible.
            // ProcessSelectionInSettingsExpander with the dummy ID would hide them instead.
            foreach (HeadstageControlPanelViewModel hs in HeadstageControlPanelViewModels)
            {
                hs.ExperimentHasFocus = false;
            }
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                raw.IsVisible = true;
            }
            foreach (ResultsDisplaysViewModel resultViewModel in ResultsDisplaysViewModels)
            {
                resultViewModel.IsVisible = true;
            }
            // Every settings expander collapses, because no headstage settings are bound in this
            // mode.
            TemperatureControlExpanded = false;
            ExperimentSettingsExpanded = false;
            SpikeSettingsExpanded = false;
            BurstSettingsExpanded = false;
            LabbookExpanded = false;
            HardwareSoftwareExpanded = false;

            // Returns to the dummy selection, so the settings panel shows settingsDummy and the
            // temperature controls lose focus.
            electrodeArrayToDisplayInResults = c_headstageIdDummy;
            settingsExperiment = settingsDummy;
            TemperatureControlsViewModel.FocusedChannelID = c_headstageIdDummy;

            // The list loses all electrode entries, and re-applying switches the results to the
            // per-experiment or header layout.
            SetAvailableResultUnits();

            ApplyNewResultPresentationType();
            NotifyPropertiesChanged();
        }

        private bool CmdOverview_CanExecute(object o)
        {
            return true;
        }

        private void CmdFakeData_Execute(object o)
        {
            // Only raises the event for start/stop of generated data; what happens next is up to
            // its subscribers.
            EvtDemoDataStartStop?.Invoke();
        }

        private bool CmdFakeData_CanExecute(object o)
        {
            // Enabled only in demo mode.
            return DemoMode;
        }

        private void CmdResetZoom_Execute(object o)
        {
            // Reset zoom to user saved settings
            ApplyZoomVoltageResolutionInterval(zoomVoltageResolutionInterval);
            // Restores the stored zoom Y range and the selected zoom width, converted from seconds
            // to microseconds.
            RawDataZoomDisplayViewModel.XVisibleIntervalInMicroSeconds = (long)(zoomTimeIntervalProvider.ActualValueInSeconds * 1000000); // convert to us for chart
        }

        private bool CmdResetZoom_CanExecute(object o)
        {
            return true;
        }

        private void CmdExportResults_Execute(object o)
        {
            // Proposes a name from the current time, without any extension.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = ControlBase.GetExportFileNameWithoutExtension(DateTime.Now, null); // Default file name
            dlg.AddExtension = false; // Don't append extension
            dlg.OverwritePrompt = true; // Prompt before overwriting files
            dlg.DefaultExt = Export.ExcelExtension; // Default file extension
            dlg.Filter = Properties.Resources.exporttoCSVFilter; // Filter files by extension

            bool exported = false;

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                string exportFilePath = dlg.FileName;
                // AddExtension is off and ExportToExcel receives a path without extension, so a
                // name typed with that extension has it removed.
                if (exportFilePath.EndsWith(Export.ExcelExtension))
                {
                    exportFilePath = exportFilePath.Remove(exportFilePath.Length - Export.ExcelExtension.Length, Export.ExcelExtension.Length);
                }

                exported = instrument.ExplorerControl.ExportToExcel(exportFilePath);
            }

            // A successful export clears the flag; a cancelled or failed export leaves new results
            // marked for export.
            NewResultsForExport = !exported;
        }

        private bool CmdExportResults_CanExecute(object o)
        {
            // Export is possible only when new results exist and the analyzer settings are not
            // locked by a running experiment.
            return NewResultsForExport && AnalyzerSettingsInputEnabled;
        }

        public void IncreaseOverviewVoltageResolution()
        {
            // The interval steps only while a next value exists, so repeated clicks at the end
            // change nothing.
            if (overviewVoltageResolutionInterval.HasSuccessor)
            {
                overviewVoltageResolutionInterval++;
                ApplyOverviewVoltageResolutionInterval(overviewVoltageResolutionInterval);

                OnChanged(nameof(OverviewVoltageResolution));
            }
        }

        public void DecreaseOverviewVoltageResolution()
        {
            // Mirrors the increase at the lower end of the list.
            if (overviewVoltageResolutionInterval.HasPredecessor)
            {
                overviewVoltageResolutionInterval--;
                ApplyOverviewVoltageResolutionInterval(overviewVoltageResolutionInterval);
                
                OnChanged(nameof(OverviewVoltageResolution));
            }
        }

        private void ApplyOverviewVoltageResolutionInterval(VoltageResolutionInterval voltageResolutionInterval)
        {
            // Builds a symmetric range around zero: a value of 100 gives -100 to 100 µV, with a
            // label formatter built from a new interval of the same value.
            int minYAxes = -voltageResolutionInterval.ActualValueInMicroVolt;
            int maxYAxes = voltageResolutionInterval.ActualValueInMicroVolt;
            ILabelProvider labelProvider = new VoltageAxisLabelFormatter(new VoltageResolutionInterval(voltageResolutionInterval.ActualValueInMicroVolt));
            IRange voltageRange = new DoubleRange(minYAxes, maxYAxes);

            foreach (RawDataOverviewDisplaysViewModel rawDataOverviewDisplayViewModel in RawDataOverviewDisplaysViewModels)
            {
                // Every overview display receives the same unit description, label provider and
                // range object.
                rawDataOverviewDisplayViewModel.YAxisDescription = Properties.Resources.voltage + " [" + voltageResolutionInterval.ActualUnit + "]";
                rawDataOverviewDisplayViewModel.YAxisLabelProvider = labelProvider;
                rawDataOverviewDisplayViewModel.YVisibleRange = voltageRange;
            }
        }

        public void IncreaseZoomVoltageResolution()
        {
            // Same stepping rule as the overview, applied to the zoom display.
            if (zoomVoltageResolutionInterval.HasSuccessor)
            {
                zoomVoltageResolutionInterval++;

                OnChanged(nameof(ZoomVoltageResolution));

                ApplyZoomVoltageResolutionInterval(zoomVoltageResolutionInterval);
            }
        }


        public void DecreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolutionInterval.HasPredecessor)
            {
                // Mirrors the zoom increase at the lower end of the list.
                zoomVoltageResolutionInterval--;

                OnChanged(nameof(ZoomVoltageResolution));

                ApplyZoomVoltageResolutionInterval(zoomVoltageResolutionInterval);
            }
        }

        private void ApplyZoomVoltageResolutionInterval(VoltageResolutionInterval voltageResolutionInterval)
        {
            int minYAxes = -voltageResolutionInterval.ActualValueInMicroVolt;
            int maxYAxes = voltageResolutionInterval.ActualValueInMicroVolt;
            ILabelProvider labelProvider = new VoltageAxisLabelFormatter(new VoltageResolutionInterval(voltageResolutionInterval.ActualValueInMicroVolt));
            IRange voltageRange = new DoubleRange(minYAxes, maxYAxes);

            // Only the zoom view model receives the range, label provider and unit description.
            RawDataZoomDisplayViewModel.YRawDataVisibleRange = voltageRange;
            RawDataZoomDisplayViewModel.YAxisLabelProvider = labelProvider;
            RawDataZoomDisplayViewModel.YAxisDescription = Properties.Resources.voltage + " [" + voltageResolutionInterval.ActualUnit + "]";
        }
        
        public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
        {
            // The analog stream info goes to every overview and to the zoom display.
            foreach (RawDataOverviewDisplaysViewModel rawDataOverviewDisplayViewModel in RawDataOverviewDisplaysViewModels)
            {
                rawDataOverviewDisplayViewModel.SetInputStreamInfo(infoStreamAnalog);
            }

            RawDataZoomDisplayViewModel.SetInputStreamInfo(infoStreamAnalog);
        }

        public void AddElectrodeData(RawDataPacket<int> rawDataPacket,
            Dictionary<int, DownSampledElectrodeData> downSampledData = null,
            Dictionary<int, InfoPhase.enPhase> currentExperimentPhases = null)
        {
            // Each overview gets the whole packet and its own experiment phase looked up by
            // display ID; Undefined is used when no phase map or entry exists.
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                InfoPhase.enPhase experimentPhase = InfoPhase.enPhase.Undefined;
                if (currentExperimentPhases != null)
                {
                    if (currentExperimentPhases.ContainsKey(overviewDisplay.ID))
                    {
                        experimentPhase = currentExperimentPhases[overviewDisplay.ID];
                    }
                }
                overviewDisplay.AddElectrodeData(rawDataPacket, downSampledData, experimentPhase);
            }
            // The zoom display receives the packet only if it contains the selected channel, and
            // without down-sampled data or a phase.
            if (rawDataPacket.Data.ContainsKey(selectedHardwareChannelID))
            {
                RawDataZoomDisplayViewModel.AddElectrodeData(rawDataPacket, null, InfoPhase.enPhase.Undefined);
            }
        }

        public void SetSpikeDetectorThresholds(int hardwareChannelID, int positiveThreshold, int negativeThreshold)
        {
            // Every overview receives the thresholds; their rising/falling visibility is
            // controlled separately by UpdateSpikeThreshHolds.
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                raw.SetSpikeDetectorThresholds(hardwareChannelID, positiveThreshold, negativeThreshold);
            }
        }

        public void AddSpikes(int hardwareChannelID, List<Spike> spikes)
        {
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                overviewDisplay.AddSpikes(hardwareChannelID, spikes);
            }
            // Spikes of every channel reach all overviews, but the zoom only gets those of the
            // selected channel.
            if (hardwareChannelID == selectedHardwareChannelID)
            {
                RawDataZoomDisplayViewModel.AddSpikes(hardwareChannelID, spikes);
            }
        }

        public void AddBursts(int hardwareChannelID, List<Burst> bursts, Burst developingBurst)
        {
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                overviewDisplay.AddBursts(hardwareChannelID, bursts, developingBurst);
            }
            // Same filter as AddSpikes, including the burst still in progress.
            if (hardwareChannelID == selectedHardwareChannelID)
            {
                RawDataZoomDisplayViewModel.AddBursts(hardwareChannelID, bursts, developingBurst);
            }
        }

        public void ClearRawDataDisplays(bool clearExperimentPhases = true)
        {
            foreach (RawDataOverviewDisplaysViewModel overview in RawDataOverviewDisplaysViewModels)
            {
                // The flag decides only whether the overviews drop their experiment phases; the
                // zoom display is always cleared with true.
                overview.ClearDisplays(clearExperimentPhases);
            }
            RawDataZoomDisplayViewModel.ClearDisplay(true);
        }

        public void ClearResultDisplays()
        {
            foreach (ResultsDisplaysViewModel resultsDisplayViewModel in ResultsDisplaysViewModels)
            {
                // Clears every results display regardless of visibility.
                resultsDisplayViewModel.ClearDisplays();
            }
        }

        public void SetLogFileInfo(bool loaded, string path, DateTime dateTime)
        {
            string pathLabel = c_logFileLabel;
            // Paths longer than 35 characters are cut to their first 35 characters plus an
            // ellipsis; shorter paths are shown whole.
            if (loaded)
            {
                LogFilePathFull = path;
                RecordingDateLabel = c_recordingDateLabel + dateTime.ToShortDateString() + ", " + dateTime.ToLongTimeString();
                if (path.Length > 35)
                {
                    pathLabel = pathLabel + path.Substring(0, 35) + "...";
                }
                else
                {
                    pathLabel += path;
                }
            }
            else
            {
                // Unloading resets the full path to null and the date to the "unknown" resource.
                LogFilePathFull = null;
                RecordingDateLabel = Properties.Resources.unknown;
                pathLabel += Properties.Resources.filepathLabel;
            }
            LogFilePathLabelShort = pathLabel;
            // Set last, so its notification and DilutionSeriesEnabled follow the updated labels.
            LogFileLoaded = loaded;
        }

        public void SetExplorerExperimentPhases(SortedDictionary<int, InfoCycle> experimentCycles)
        {
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                // Every overview receives the same cycle map.
                raw.SetExplorerExperimentPhases(experimentCycles);
            }
        }

        public void SetExplorerMarkers(SortedDictionary<int, PropertyMarker> markers)
        {
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                // Every marker is added to every overview, unlike AddExperimentMarker, which
                // filters by experiment ID.
                foreach (PropertyMarker marker in markers.Values)
                {
                    overviewDisplay.AddExperimentMarker(marker);
                }
            }
        }

        public void SetExplorerROIs(List<Interval> rois)
        {
            foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
            {
                // The same ROI list goes to every overview.
                overviewDisplay.SetROIs(rois);
            }
        }

        public void SetExplorerXAxisPosition(long offsetInMicroSeconds, long rangeInMicroSeconds)
        {
            // Only a change of offset or end rebuilds the interval provider. Example: offset
            // 10,000,000 and range 60,000,000 give a 60 s single-entry list and an end of
            // 70,000,000.
            if (explorerXVisibleIntervalOffsetInMicroSeconds != offsetInMicroSeconds
                || explorerXVisibleIntervalMaxInMicroSeconds != offsetInMicroSeconds + rangeInMicroSeconds)
            {
                decimal rangeInS = (decimal)(rangeInMicroSeconds * 0.000001);
                // The provider is re-initialized with one entry equal to the file window, so the
                // overview combo box offers only that width.
                overviewTimeIntervalProvider.InitTimeRange(new List<decimal>() { rangeInS }, rangeInS);
                foreach (RawDataOverviewDisplaysViewModel overviewDisplay in RawDataOverviewDisplaysViewModels)
                {
                    overviewDisplay.XVisibleIntervalInMicroSeconds = (long)(overviewTimeIntervalProvider.ActualValueInSeconds * 1000000);
                    // Each overview receives both the window width and its start offset in
                    // microseconds.
                    overviewDisplay.ExplorerXVisibleIntervalOffsetInMicroSeconds = offsetInMicroSeconds;
                }
                explorerXVisibleIntervalOffsetInMicroSeconds = offsetInMicroSeconds;
                explorerXVisibleIntervalMaxInMicroSeconds = offsetInMicroSeconds + rangeInMicroSeconds;
                OnChanged(nameof(SelectableOverviewIntervals));
                OnChanged(nameof(SelectedOverviewInterval));
            }
            // Raised on every call, even when the window is unchanged.
            OnChanged(nameof(FileDurationLabel));
        }

        public void AddExperimentMarker(int experimentID, PropertyMarker marker)
        {
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                // Only the overview whose ID matches the experiment receives the marker.
                if (raw.ID == experimentID)
                {
                    raw.AddExperimentMarker(marker);
                }
            }
        }

        public void AddRoi(int experimentID, long from, long to)
        {
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                // Adds the ROI, from and to, only to the matching overview.
                if (raw.ID == experimentID)
                {
                    raw.AddRoi(from, to);
                }
            }
        }

        public void SetROIs(int experimentID, List<Interval> rois)
        {
            foreach (RawDataOverviewDisplaysViewModel raw in RawDataOverviewDisplaysViewModels)
            {
                // Replaces the ROIs only on the overview of the given experiment.
                if (raw.ID == experimentID)
                {
                    raw.SetROIs(rois);
                }
            }
        }

    }

}
