/*
 * Opens a recorded data file's stored stream settings and lets the user browse the sweeps of one
 * sampled stream and one electrode array. It can also replay the whole recording downstream
 * through a single StreamDFx output port. Initialize creates the view model, then OpenFile leads
 * through DisplaySelectedStreamData to OpenDataFile, directly or via HandleSelectedArrayChanged.
 * OpenDataFile builds the reader, the exploration cache and the dispatcher, and shows the first
 * sweeps. Navigation requests, x-axis positions, sync messages and panel clicks all end in
 * GetDataSegments, which rewrites sweepTimestampList for GetNextSweepInterval and Explore to read.
 * StartDataAcquisition replays the recording through the dispatcher, whose segment, finish and
 * state events are forwarded to the output port and UI.
 */
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using CaldaNor;
using CaldaNor.Extensions;
using BranelorDisplayControls.SweepExplorerDisplay;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using CyriVan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using WpfTools;

namespace ExplorerPlugins.SyreNor
{
    [BranelorExtensionMetadata(UniqueName = "SweepExplorer", Description = "Explore recorded sweeps", DisplayName = "Sweep Explorer",
       DeviceCategory = "DataSource", PaletteCategory = "Data Sources", Guid = "D459F28E-ED50-4FBE-9B90-2553FEAB0BD9", OperationMode = "Analyzer", VersionMajor = 1, VersionMinor = 0,
       VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single", BundleName = "NorroRo", Author = "Northwind Labs Ltd",
       Copyright = "(c) 2015-2017 Northwind Labs Ltd. All rights reserved.", Url = "http://www.northwind-labs.example", IconImagePath = @"Resources/Images/SyreNorIcon.png")]
    public class SweepExplorer : Common.ExplorerBase, IDataAcquisition
    {
        #region declarations

        /// <summary>
        /// Holds the start timestamp and Last flag of each sweep from the first channel of the most
        /// recent read. It is null until a settings file opens, and is recreated empty on every
        /// DisplaySelectedStreamData.
        /// </summary>
        private List<Tuple<long, bool>> sweepTimestampList;

        /// <summary>
        /// Raised by DoExplore with the region-of-interest bounds just before the dispatcher
        /// starts.
        /// </summary>
        public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;
        /// <summary>
        /// Raised after each dispatcher segment batch has been forwarded to the output port.
        /// </summary>
        public event Action EvtDispatcherSegment;
        /// <summary>
        /// Raised when the dispatcher reports Finished; only with a subscriber is
        /// IsAnalysisNotRunning set back afterwards.
        /// </summary>
        public event Action EvtDispatcherFinished;

        /// <summary>
        /// Created only in Initialize, so every method that touches the view model needs Initialize
        /// to have run first.
        /// </summary>
        private SweepExplorerViewModel sweepExplorerViewModel;
        
        /// <summary>
        /// Maps hardware IDs to the entity IDs used by the reader; it is rebuilt for each data file
        /// opened in OpenDataFile.
        /// </summary>
        private Common.ExplorationCache.ISegmentExplorationCache<int> sweepExplorationCache;
        
        #endregion

        #region properties

        /// <summary>
        /// Typed view of the base Settings object; the cast assumes Settings always holds a
        /// SweepExplorerSettings, as the constructor and SetSettingsFromXmlString ensure.
        /// </summary>
        public SweepExplorerSettings SweepExplorerSettings
        {
            get
            {
                return (SweepExplorerSettings)Settings;
            }
            set
            {
                Settings = value;
            }
        }

        /// <summary>
        /// True once a stream's settings were picked from a settings file, not once sweeps were
        /// actually read.
        /// </summary>
        public bool HasSweeps => selectedSettings != null;

        #endregion

        #region constructors

        /// <summary>
        /// Starts with default settings, one StreamDFx sampled output port named "Sweeps", and a
        /// time-code sync output port. DisplaySelectedStreamData later replaces the data port with
        /// the selected stream's settings.
        /// </summary>
        public SweepExplorer()
        {
            Settings = new SweepExplorerSettings();

            SampledDataStreamSettings sampledSettings = new SampledDataStreamSettings(EnStreamType.StreamDFx, EnStreamSpecificType.FloatingPointSegment, "Sweeps", false);
            // A segment info stream is attached so downstream ports see segment-type metadata even
            // before a file opens.
            sampledSettings.InfoStream = new Branelor.DataStream.InfoStreamSegment();
            AddStreamSettingsAndPort(sampledSettings);
            SyncChannelSettings syncSettings = new SyncChannelSettings();
            AddSyncSettingsAndPort(syncSettings);
        }

        #endregion

        #region methods

        /// <summary>
        /// Stores the folder paths used to locate settings and data files, then builds the view
        /// model, which receives this explorer for its callbacks.
        /// </summary>
        public void Initialize(string dataFilePath, string pathToConfigFiles, string pathToCampdenAbetFiles, string pathToCampdenVideoFiles, string dataFileToOpen, string userCfgPath)
        {
            SweepExplorerSettings.PathToDataFiles = dataFilePath;
            SweepExplorerSettings.PathToConfigFiles = pathToConfigFiles;
            SweepExplorerSettings.PathToCampdenAbetFiles = pathToCampdenAbetFiles;
            SweepExplorerSettings.PathToCampdenVideoFiles = pathToCampdenVideoFiles;
            SweepExplorerSettings.PathToUserConfig = userCfgPath;

            sweepExplorerViewModel = new SweepExplorerViewModel(this);
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the view model's displayed name in step with the base class name; this needs
            // Initialize to have run.
            sweepExplorerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Set by the settings file handler each time stream data is displayed, and returned by
        /// GetOriginalFileName.
        /// </summary>
        private string originalFileName;
        /// <summary>
        /// Base name without extension; the per-array or single data file names are derived from
        /// it.
        /// </summary>
        private string currentDataFileWithoutExtension;
        /// <summary>
        /// When true, DoExplore takes every electrode of the layout instead of only those of the
        /// selected array.
        /// </summary>
        private bool currentAllInOneFile;
        /// <summary>
        /// Settings of the stream being explored; most reading and port code depends on it, and
        /// HasSweeps tests it.
        /// </summary>
        private SampledDataStreamSettings selectedSettings;

        /// <summary>
        /// Adds the output port and binds the settings to it as both own and origin port. Lookup is
        /// by stream type, so this relies on a single port per type.
        /// </summary>
        private void AddStreamSettingsAndPort(StreamSettings settings)
        {
            Ports.AddDataOutPort(this, EnPortMultiplicity.SingleInstance, settings);
            settings.SetOwnPort(Ports.GetDataOutPort(settings.StreamID.StreamType));
            settings.SetOriginPort(Ports.GetDataOutPort(settings.StreamID.StreamType));
        }

        /// <summary>
        /// Removes the output port of the given stream type so a new one can be added with other
        /// settings.
        /// </summary>
        private void RemoveDataOutPortAndPort(EnStreamType streamType)
        {
            var port = Ports.GetDataOutPort(streamType);
            Ports.RemoveDataOutPort(port);
        }

        private void AddSyncSettingsAndPort(SyncChannelSettings settings)
        {
            // Registers a time-code sync out port of data-file type and binds the settings to it.
            SyncPorts.AddSyncOutPort(this, settings, SyncPort.EnSyncChannelType.TimeCode, SyncPort.EnSyncPortType.DataFile);
            settings.SetOwnPort(SyncPorts.GetSyncOutPort(settings));
        }

        /// <summary>
        /// Records the file base name, the all-in-one flag and the array index, then displays the
        /// chosen stream as an open from file.
        /// </summary>
        public ResultTuple OpenFile(string dataFileWithoutExtension, CampdenDataHandling.CampdenSessionIdentifier sid, string abetFile, string annotationFile, string videoFile,
                                    StreamID selectedStreamID, int selectedArrayIndex, bool allInOneFile)
        {
            currentDataFileWithoutExtension = dataFileWithoutExtension;
            currentAllInOneFile = allInOneFile;
            SweepExplorerSettings.SelectedArrayIndex = selectedArrayIndex;
            return DisplaySelectedStreamData(true, selectedStreamID);
        }

        /// <summary>
        /// Loads the settings file for the current base name and picks the stream. It rebuilds the
        /// output port and view model state for the recorded layout, then opens the matching data
        /// file. On a settings load failure it shows an error box and returns that result
        /// unchanged.
        /// </summary>
        public ResultTuple DisplaySelectedStreamData(bool fromOpenFile, StreamID selectedStreamID)
        {
            SettingsFileHandler settingsFileHandler = new SettingsFileHandler(SweepExplorerSettings.PathToDataFiles, SweepExplorerSettings.PathToConfigFiles);
            // Fills originalFileName as a side effect.
            settingsFileHandler.GetOriginalFileName(currentDataFileWithoutExtension, out originalFileName);

            // Also fills streamSettingsPersistent, which every later step of this method reads.
            ResultTuple result = settingsFileHandler.OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent);
            if (result.IsOK()) 
            {
                bool hasTriggerEvents = streamSettingsPersistent.HasTriggerEvents();
                // The selected stream's settings become the source for HasSweeps, channel lists
                // and the new output port.
                selectedSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedStreamID);

                // A multi-linear recording whose stored layout is not W2100 multiwell gets a
                // layout generated from its multi-linear info, so array and headstage lookups
                // below work on it.
                if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && !selectedSettings.MeaLayout.IsW2100Multiwell)
                {
                    selectedSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, selectedSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo,
                                                                                   "Wireless", "MultiLinear", 
                                                                                   "Linear", 8, true);
                }
                // Instruments are disconnected here and reconnected at the end because the output
                // port is removed and re-added in between.
                OnEvtDisconnectInstrumentsFromExplorer();

                // The constructor always adds a StreamDFx port, so on a normal open this removes
                // it before adding one bound to the selected settings.
                if (Ports.GetDataOutPort(EnStreamType.StreamDFx) != null)
                {
                    RemoveDataOutPortAndPort(EnStreamType.StreamDFx);
                }
                AddStreamSettingsAndPort(selectedSettings);

                sweepExplorerViewModel.AvailableTriggerEventStreams.Clear();

                // A fresh empty list makes the first GetNextSweepInterval return 0, so the first
                // read starts at the beginning.
                sweepTimestampList = new List<Tuple<long, bool>>();

                // Headstage selection is offered only for multi-linear or W2100 multiwell
                // recordings.
                sweepExplorerViewModel.AllowHeadstageSelection = (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() || streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell);

                // W2100 multiwell offers arrays by name with their index; multi-linear offers
                // layout serial numbers numbered from 0.
                if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell)
                {
                    List<Tuple<string, int>> availableSerials = new List<Tuple<string, int>>();

                    // fill list of available serial numbers and look up the headstage index of each
                    for (int idx = 0; idx < selectedSettings.MeaLayout.MultiWellInfo.NumberOfArrays; ++idx)
                    {
                        // On an SCU device only arrays whose name is a valid ME2100 headstage
                        // serial are offered; on other devices every array is listed.
                        if (GetOriginalDeviceID().IsScuDevice())
                        {
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(selectedSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[idx].ArrayName))
                                availableSerials.Add(Tuple.Create(selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(idx), idx));
                        }
                        else
                            availableSerials.Add(Tuple.Create(selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(idx), idx));
                    }

                    // The preselected entry is built from the stored array index even if that
                    // array was filtered out of the list above.
                    Tuple<string, int> availableSerialSelected = Tuple.Create(selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(SweepExplorerSettings.SelectedArrayIndex), SweepExplorerSettings.SelectedArrayIndex);
                    
                    sweepExplorerViewModel.InitMultiLinearSerialNumbers(availableSerials, availableSerialSelected);
                }
                else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    List<Tuple<string, int>> availableSerials = new List<Tuple<string, int>>();
                    var serialNumbers = selectedSettings.MeaLayout.GetSerialNumbers();
                    var ctr = 0;
                    foreach (var serialNumber in serialNumbers)
                    {
                        availableSerials.Add(Tuple.Create(serialNumber, ctr));
                        ++ctr;
                    }
                    // The first serial is preselected; First throws if the layout returns no
                    // serial numbers.
                    var availableSerialSelected = availableSerials.First();
                    
                    sweepExplorerViewModel.InitMultiLinearSerialNumbers(availableSerials, availableSerialSelected);
                }

                // make copy of the channel state map containing the channels of all arrays and update the map with the currently selected channels
                ChannelStateMap channelStateMap = selectedSettings.ChannelStateMap.Copy();
                // The copy keeps channels of all arrays and takes the current selection states
                // from the original map.
                channelStateMap.GenerateMapWithSelection(selectedSettings.ChannelStateMap);

                 // configure correct gui
                if (selectedSettings.MeaLayout.GetNumberOfArrays() == 1)
                {
                    // For a single-array multi-linear layout the panel setup is left as it is.
                    if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    {
                        sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
                        sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
                        sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
                        sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(selectedSettings.MeaLayout, true);

                        // now update layout so that corrects channels are selected
                        foreach (var channelState in channelStateMap.ChannelIDs)
                        {
                            var hwid = channelState.Key;
                            var electrode = selectedSettings.MeaLayout.GetElectrodeFromHardwareID(hwid);
                            var channelStateSettings = channelState.Value;
                            // The cast maps a channel state to a button state by its underlying
                            // enum value, so both enums must keep matching numbers.
                            sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateSettings);
                        }
                    }
                }
                else
                {
                    // The 6-well or 9-well selector is shown only when the recorded multiwell type
                    // is exactly 6 or 9.
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6;
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9;

                    // The panel shows only the selected array, extracted into its own layout.
                    MeaLayout arrayMeaLayout = MeaLayout.GetMeaLayoutForArray(SweepExplorerSettings.SelectedArrayIndex, selectedSettings.MeaLayout);
                    
                    // set buttons of first array as default
                    var layoutSettings = new MultiwellLayoutSettings
                    {
                        SelecteArrayColumn = 0,
                        SelecteArrayRow = 0,
                        SelectedArrayIndex = 0,
                    };
                    layoutSettings.InitButtonStates(arrayMeaLayout, ButtonPanelItem.EnMeaButtonState.NotAvailable);
                    
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(arrayMeaLayout, true);

                    // now update layout so that corrects channels are selected
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(SweepExplorerSettings.SelectedArrayIndex);
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(SweepExplorerSettings.SelectedArrayIndex);

                    // Inside the extracted layout the selected array is at index 0.
                    var hwids = arrayMeaLayout.GetHardwareIDsForArray(0);
                    foreach (var hwid in hwids)
                    {
                        var electrode = arrayMeaLayout.GetElectrodeFromHardwareID(hwid);
                        sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateMap.ChannelIDs[hwid]);
                    }
                }

                // Enabled for every layout, including the single-array multi-linear case skipped
                // above.
                sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;

                // update settings
                SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);
                selectedSettings.SelectedArrayIndex = SweepExplorerSettings.SelectedArrayIndex;

                // Any multiwell type above 0 or a multi-linear layout means one data file per
                // array, opened by array name; otherwise one file without an array name.
                if (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 || streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout()) // more than one array
                {
                    result = HandleSelectedArrayChanged(fromOpenFile, SweepExplorerSettings.SelectedArrayIndex);
                }
                else
                {
                    // Passing null for the array name yields the single data file name for this
                    // base name.
                    string arrayDataFileNameWithExt = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, null, null);
                    string dataFile = Path.Combine(SweepExplorerSettings.PathToDataFiles, arrayDataFileNameWithExt);
                    result = OpenDataFile(dataFile);

                    // Trigger-event availability reaches the view model only on the single-file
                    // path.
                    sweepExplorerViewModel.HasTriggerEvents = hasTriggerEvents;
                }

                // Listeners are told the file opened before instruments are reconnected to the new
                // port.
                OnEvtExplorerFileOpened(new Common.ExplorerEvents.ExplorerFileOpenedEventArgs(this));

                OnEvtReconnectInstrumentsToExplorer();
            }
            else
                StandardMessageBoxes.DisplayStandardErrorMessage($"Could not load settings file {currentDataFileWithoutExtension}: {result.Message}");

            return result;
        }

        /// <summary>
        /// Opens a data file for the selected array. It builds the reader, exploration cache and
        /// dispatcher, sets up the display and reads the first sweeps. With no selected channels on
        /// the array it opens nothing and still returns OK. On failure reader and dispatcher are
        /// reset to null.
        /// </summary>
        private ResultTuple OpenDataFile(string dataFileWithExtension) // call after settings are loaded
        {
            var result = ResultTuple.CreateOkTuple();

            var identifierList = SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);

            // Example: if the selection and the array share no hardware ID, the list is empty and
            // no reader is created.
            if (identifierList.Count > 0)
            {
                reader = new Reader();

                try
                {
                    // open file, create new cache, open dispatcher and connect
                    reader.FileOpen(dataFileWithExtension);
                    // The cache is tied to this reader, file and stream guid; entity IDs used by
                    // every later read come from it.
                    sweepExplorationCache = new Common.ExplorationCache.SegmentExplorationCache<int>(reader, dataFileWithExtension, selectedSettings.StreamID.Guid, 0);
                    dispatcher = new Dispatcher { FileMagic = "SOLNENOR_SUITE" };
                    // Handlers are attached to each new dispatcher, so segments, stream end and
                    // state of this file flow to the output port.
                    dispatcher.EvtSegments += Dispatcher_EvtSegments;
                    dispatcher.EvtStreamFinished += Dispatcher_EvtStreamFinished;
                    dispatcher.EvtState += Dispatcher_EvtState;
                    dispatcher.FileOpen(dataFileWithExtension);

                    // Pre and post intervals come from the first info entity of the selected array
                    // and size each displayed sweep.
                    var preInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                    var postInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;

                    sweepExplorerViewModel.SetLayout(selectedSettings.MeaLayout, SweepExplorerSettings.SelectedArrayIndex, preInterval, postInterval);

                    sweepExplorerViewModel.SweepExplorerDisplayVm.ClearAllData();
                    sweepExplorerViewModel.SweepExplorerDisplayVm.ResetFocusedChannel();

                    // Sets the display's total x range from the first recording header; the
                    // channel argument does not affect it.
                    DisplayRangeData(identifierList.First());

                    SetupSweepDisplay();

                    try
                    {
                        // The first overlay set is read from time 0, because the timestamp list is
                        // still empty at this point.
                        result = doNextSweep(identifierList);
                    }
                    catch (ExplorerPlugins.Common.ExplorationCache.ChannelNotFoundException ex)
                    {
                        // A channel missing from the cache fails the open quietly; any other
                        // exception shows a message box before failing.
                        reader = null;
                        dispatcher = null;
                        result = ResultTuple.CreateFailTuple(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    reader = null;
                    dispatcher = null;
                    result = ResultTuple.CreateFailTuple(ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the range display's total x extent from 0 to the first recording header's Duration
        /// divided by 1e6. A file without headers leaves the display unchanged.
        /// </summary>
        public void DisplayRangeData(int channel)
        {
            int nofFiles = reader.RecordingHdr.Count;

            if (nofFiles > 0)
            {
                sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.Empty = false;
                sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.SetXAxisTotalRange(0, (reader.RecordingHdr[0].Duration / 1e06));
            }
        }

        /// <summary>
        /// Reads OverlayNumber sweeps for the given channels starting at the first listed sweep and
        /// shows them, without sending anything downstream.
        /// </summary>
        private ResultTuple doNextSweep(List<int> channels)
        {
            return GetDataSegments(channels, SweepNavigateEventArgs.EnDirection.None, SweepExplorerSettings.SweepExplorerDisplaySettings.OverlayNumber, true, false);
        }

        /// <summary>
        /// Reads forward from an absolute position instead of a navigation direction. It fails when
        /// no stream is selected.
        /// </summary>
        private ResultTuple DoXAxisPos(List<int> channels, long xAxisPos, int overlayCount, bool fromMove, bool fromExplore)
        {
            if (HasSweeps)
            {
                return GetDataSegments(channels, xAxisPos, true, overlayCount, fromMove, fromExplore);
            }
            else
                return ResultTuple.CreateFailTuple("File does not have sweeps");
        }

        /// <summary>
        /// Turns a navigation direction into a start position and read direction, then performs the
        /// read.
        /// </summary>
        private ResultTuple GetDataSegments(List<int> channels, SweepNavigateEventArgs.EnDirection direction, int count, bool fromMove, bool fromExplore)
        {
            if (HasSweeps)
            {
                long xAxisPos = GetNextSweepInterval(direction);
                // None and Left read forward; only Right reads backward from the earliest
                // displayed sweep.
                bool forward = (direction == SweepNavigateEventArgs.EnDirection.None) ? true : ((direction == SweepNavigateEventArgs.EnDirection.Left) ? true : false);

                return GetDataSegments(channels, xAxisPos, forward, count, fromMove, fromExplore);
            }
            else
                return ResultTuple.CreateFailTuple("File does not have sweeps");
        }

        /// <summary>
        /// Determines the start time of the next sweep that will be displayed when sweep navigation is triggered.
        /// 
        /// When navigating forward: this gets the last(most recent) sweep being displayed; if that sweep is not finished,
        /// the time for PreInterval and PostInterval is added to its timestamp.
        /// 
        /// When navigating backward: this gets the first(earliest) sweep being displayed.
        /// 
        /// </summary>
        /// <param name="direction">None - resets navigation; Left - Forward; Right - Backward</param>
        /// <returns>A new sweep start time(nanoseconds) when resetting, navigating backward/forward; 0 if no sweeps are listed</returns>
        private long GetNextSweepInterval(SweepNavigateEventArgs.EnDirection direction)
        {
            // Stays 0 when the list is null or empty, so reading starts at the beginning of the
            // file.
            long xAxisPos = 0;
            if (sweepTimestampList != null && sweepTimestampList.Count > 0)
            {
                // no navigation, reset to first sweep
                if (direction == SweepNavigateEventArgs.EnDirection.None) 
                    xAxisPos = sweepTimestampList.First().Item1;

                // navigate forward
                if (direction == SweepNavigateEventArgs.EnDirection.Left)
                {
                    // last sweep finished, just return the next sweep
                    if (sweepTimestampList.Last().Item2)
                        xAxisPos = sweepTimestampList.Last().Item1;
                    // return next overlap sweep
                    else
                    {
                        // Both intervals are taken as microseconds and scaled by 1000 to match the
                        // sweep timestamps.
                        var preInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PreInterval; // must be in microseconds
                        var postInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;

                        // Example: last sweep at 5,000,000 with pre 100 and post 400 gives
                        // 5,000,000 + 500 * 1000 = 5,500,000.
                        xAxisPos = sweepTimestampList.Last().Item1 + ((preInterval + postInterval) * 1000);
                    }
                }

                // navigate backward
                else if (direction == SweepNavigateEventArgs.EnDirection.Right)
                {
                    // Backward reading uses the earliest displayed sweep as its marker.
                    xAxisPos = sweepTimestampList.First().Item1; // start time (ns)
                }
            }

            return xAxisPos;
        }

        /// <summary>
        /// Reads up to count sweeps per channel from begin and rebuilds sweepTimestampList from the
        /// first channel's result. It sends them downstream if fromExplore is set and adds them to
        /// the display if fromMove is set. It fails when no reader is open or the first channel
        /// returns nothing.
        /// </summary>
        private ResultTuple GetDataSegments(List<int> channels, long begin, bool forward, int count, bool fromMove, bool fromExplore)
        {
            var result = ResultTuple.CreateOkTuple();

            // Covers the case after a failed open, where OpenDataFile reset reader to null.
            if (reader == null)
                return ResultTuple.CreateFailTuple("No data file open");

            Dictionary<int, List<DataSegment<int>>> segments = new Dictionary<int, List<DataSegment<int>>>();

            foreach ( var channel in channels)
            {
                // Channels with no cache entity are skipped without an error.
                var cacheIndex = sweepExplorationCache.MapChannelIdToEntityId(channel);
                if (cacheIndex.HasValue)
                {
                    List<DataSegment<int>> s = null;

                    // If the position cannot be set but the channel holds data, a single segment
                    // is read backward from where the reader stands.
                    if (reader.SetReaderPosition(0, selectedSettings.StreamID.Guid, cacheIndex.Value, begin, forward))
                    {
                        s = reader.ReadSegments<int>(selectedSettings.StreamID.Guid, cacheIndex.Value, TypeHelper.SizeOf(typeof(int)), count, forward);

                        // Backward reads that come up short are topped up from the marker forward.
                        // Example: count 5 and 3 sweeps before begin gives a forward read of 2,
                        // appended after them.
                        if (!forward && s.Count < count)
                        {
                            // read part before marker
                            if (reader.SetReaderPosition(0, selectedSettings.StreamID.Guid, cacheIndex.Value, begin, true))
                            {
                                var s_pre = reader.ReadSegments<int>(selectedSettings.StreamID.Guid, cacheIndex.Value, TypeHelper.SizeOf(typeof(int)), count - s.Count, true);
                                s.AddRange(s_pre);
                            }
                        }
                    }
                    else if (reader.RecordingHdr[0].GetSize(selectedSettings.StreamID.Guid, cacheIndex.Value) > 0)
                        s = reader.ReadSegments<int>(selectedSettings.StreamID.Guid, cacheIndex.Value, TypeHelper.SizeOf(typeof(int)), 1, false); // just read any first frame

                    if (s != null)
                        segments.Add(channel, s);
                }
            }

            // Only the first dictionary entry decides success, so an empty first channel fails the
            // whole read.
            if (segments.Any() && segments.First().Value.Any())
            {
                if (sweepTimestampList != null)
                {
                    // The list now describes only this read's sweeps, which the next
                    // GetNextSweepInterval navigates from.
                    sweepTimestampList.Clear();
                    foreach (var segment in segments.First().Value)
                        sweepTimestampList.Add(Tuple.Create(segment.TimeStamp, segment.Last));

                    // The left annotation is placed at the first sweep's timestamp divided by 1e6.
                    sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.LeftAnnotationPos = sweepTimestampList.First().Item1 / 1000000.0;
                }

                var preInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                var postInterval = ((InfoStreamSegment)selectedSettings.InfoStream).Entities.GetItems(SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;

                // Sent downstream only for explore runs, not for UI navigation.
                if (fromExplore)
                {
                    SendOverlapSegments(segments);
                }

                if (fromMove)
                {
                    sweepExplorerViewModel.SweepExplorerDisplayVm.AddSweepData(segments, preInterval, postInterval);
                }
            }
            else
                result = ResultTuple.CreateFailTuple("No sweeps found");

            return result;
        }

        /// <summary>
        /// Ignores the requested range and runs Explore over the currently displayed sweeps.
        /// </summary>
        protected override void ExploreInMuSec(long begin, long interval)
        {
            if (reader == null)
                return;

            Explore();
        }

        /// <summary>
        /// Sends started, overlay data packets, x-axis position and finished events through the
        /// StreamDFx port in that order. It works from the currently displayed sweeps and does
        /// nothing without a reader or sweeps.
        /// </summary>
        public void Explore()
        {
            var lastReader = reader;

            if (lastReader != null)
            {
                // Throws if sweepTimestampList is still null, which is the case before any
                // settings file opened.
                bool anyTimestamps = sweepTimestampList.Any();
                if (anyTimestamps)
                {
                    var firstData = sweepTimestampList.First();
                    var lastData = sweepTimestampList.Last();

                    long from = firstData.Item1;
                    // Example: sweeps at 2,000,000 and 5,000,000 give an interval of 3,000,000; a
                    // single sweep gives a fixed 1,000,000.
                    long interval = sweepTimestampList.Count == 1 ? 1000000 : lastData.Item1 - firstData.Item1;
                    Ports.GetDataOutPort(EnStreamType.StreamDFx).SendEvtExplorerStarted(firstData.Item1);
                    // Sends the data packets between the started and position events; this also
                    // rewrites sweepTimestampList, but from and interval were already taken.
                    AnnotationCallback();
                    var eventArgs = new ExplorerXAxisPositionEventArgs(from, interval);
                    Ports.GetDataOutPort(EnStreamType.StreamDFx).SendEvtExplorerXAxisPosition(eventArgs);

                    Ports.GetDataOutPort(EnStreamType.StreamDFx).SendEvtExplorerFinished();
                }
            }
        }

        /// <summary>
        /// Rereads OverlayNumber sweeps from the first listed sweep for the selected channels with
        /// fromExplore set, so they go out as data packets and not to the display.
        /// </summary>
        private void AnnotationCallback()
        {
            var identifierList = SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);
            var result = GetDataSegments(identifierList, SweepNavigateEventArgs.EnDirection.None, SweepExplorerSettings.SweepExplorerDisplaySettings.OverlayNumber, false, true);
        }

        /// <summary>
        /// Uses the parent port to trigger sendEvtExplorerDatapacket to the child ports. 
        /// Each segment is cloned and addressed with the entity id of its channel.
        /// </summary>
        /// <param name="segments">Sweep segments per hardware id</param>
        private void SendOverlapSegments(Dictionary<int, List<DataSegment<int>>> segments)
        {
            // Sends one explorer data packet per sweep segment, addressed to the channel's entity
            // ID instead of its hardware ID.
            if (selectedSettings != null)
            {
                foreach (var s in segments)
                {
                    // Dictionary keys are hardware IDs; those without an entity are skipped.
                    var entityId = sweepExplorationCache.MapChannelIdToEntityId(s.Key);

                    if (entityId.HasValue)
                    {
                        foreach (var ss in s.Value)
                        {
                            var clonedSegments = ss.Segments.GetDeepClone();
                            var clone = new DataSegment<int>(entityId.Value, ss.TimeStamp, ss.Last, clonedSegments, ss.Tag);

                            var sEvArgs = new DataSegmentEventArgs(selectedSettings.StreamID, clone);
                            Ports.GetDataOutPort(EnStreamType.StreamDFx).SendEvtExplorerDatapacket(sEvArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the display to an absolute position, reading OverlayNumber sweeps forward from it.
        /// </summary>
        public void SetNewXAxisPosition(long pos)
        {
            var availableHwids = SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);
            var result = DoXAxisPos(availableHwids, pos, SweepExplorerSettings.SweepExplorerDisplaySettings.OverlayNumber, true, false);
        }

        /// <summary>
        /// Navigates by the direction and sweep count carried in the event arguments.
        /// </summary>
        public void SweepNavigate(SweepNavigateEventArgs sweepNavigateEventArgs)
        {
            var availableHwids = SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);
            var result = GetDataSegments(availableHwids, sweepNavigateEventArgs.Direction, sweepNavigateEventArgs.NumberOfSweeps, true, false);
        }

        /// <summary>
        /// Passes the stream's sample rate and ADC conversion factor to the display; without a
        /// stream or unit info the display keeps its values.
        /// </summary>
        private void SetupSweepDisplay()
        {
            SampledDataStreamSettings settingsForSelectedStream = this.selectedSettings;
            PhysicalUnitInfoHandler physicalUnitInfoHandler = (settingsForSelectedStream != null) ? settingsForSelectedStream.PhysicalUnitInfoHandler : null;
            if (physicalUnitInfoHandler != null)
            {
                sweepExplorerViewModel.SweepExplorerDisplayVm.ElectrodeSampleRate = this.selectedSettings.PhysicalUnitInfoHandler.GetSampleRate();
                // The conversion factor is divided by 1e6 before the display uses it.
                sweepExplorerViewModel.SweepExplorerDisplayVm.ElectrodeAdcStepFactor = (this.selectedSettings.PhysicalUnitInfoHandler.GetConversionFactor()) / 1000000;
            }
        }

        /// <summary>
        /// Returns the selected channels that belong to the given array and refills the view
        /// model's available-channel list with them. It returns null when no stream is selected.
        /// </summary>
        public List<int> SetAvailableChannels(int selectedArrayIndex)
        {
            if (selectedSettings != null)
            {
                // The output follows the order of this selection list. Example: selection [1, 5,
                // 9] with array IDs [5, 9, 12] returns [5, 9].
                List<int> selHwid = selectedSettings.ChannelStateMap.GetSelectedChannelIDs();
                List<int> availableHwid = new List<int>();

                sweepExplorerViewModel.AvailableChannels.Clear();

                List<int> arrayHardwareIDs = selectedSettings.MeaLayout.GetHardwareIDsForArray(selectedArrayIndex);
                foreach (var hwid in selHwid)
                {
                    if (arrayHardwareIDs.Contains(hwid))
                    {
                        sweepExplorerViewModel.AvailableChannels.Add(hwid);
                        availableHwid.Add(hwid);
                    }
                }
                return availableHwid;
            }
            else
                return null;
        }
        
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            // The settings XML is taken from the first child node of the given root element.
            ResultTuple result = ExplorerPlugins.SyreNor.SweepExplorerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SweepExplorerSettings settings);
            
            // The parsed settings are assigned even when the parse result reports a failure.
            this.SweepExplorerSettings = settings;

            // Setting the name makes the base class call HandleUserDefinedInstrumentNameChanged,
            // as the override above handles.
            UserDefinedInstrumentName = this.SweepExplorerSettings.UserDefinedName;

            return result;
        }

        /// <summary>
        /// Builds the view and binds its main, display and layout parts to the matching view
        /// models, which Initialize must already have created.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var sweepExplorerUi = new SweepExplorerUI();
            sweepExplorerUi.DataContext = sweepExplorerViewModel;
            sweepExplorerUi.Display.DataContext = sweepExplorerViewModel.SweepExplorerDisplayVm;

            sweepExplorerUi.MeaLayoutDisplayCtrl.SetDataContext(sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel, sweepExplorerUi.MeaLayoutDisplayCtrl.Mea6WellArraySelector, sweepExplorerUi.MeaLayoutDisplayCtrl.Mea9WellArraySelector);
            // The view model keeps a reference to the view it was bound to.
            sweepExplorerViewModel.SetView(sweepExplorerUi);

            return sweepExplorerUi;
        }

        /// <summary>
        /// Replays the recording of the selected channels through the dispatcher.
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            return DoExplore();
        }

        /// <summary>
        /// Stopping is done through StopDispatcher instead.
        /// </summary>
        public void StopDataAcquisition()
        { }

        /// <summary>
        /// Only the end of the selected stream produces a stop packet.
        /// </summary>
        private void Dispatcher_EvtStreamFinished(Guid id)
        {
            if (selectedSettings.StreamID.Guid == id)
            {
                Ports.GetDataOutPort(selectedSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(selectedSettings.StreamID));
            }
        }

        /// <summary>
        /// Forwards the segments delivered by the dispatcher to the data out port.
        /// </summary>
        /// <param name="id">Stream guid</param>
        /// <param name="timestamp">Start of the delivered range</param>
        /// <param name="end">End of the delivered range</param>
        /// <param name="channels">Segments per channel</param>
        private void Dispatcher_EvtSegments(Guid id, long timestamp, long end, Dictionary<int, List<DataSegment<int>>> channels)
        {
            // The guid argument is not compared; each batch is forwarded as belonging to the
            // selected stream.
            StreamID selectedStreamId = selectedSettings.StreamID;
            if (selectedStreamId != null)
            {
                DispatcherSegmentEvent(selectedStreamId, timestamp, end, channels);

                // The delegate is copied to a local first, so a subscriber leaving between the
                // null check and the call cannot cause a null invoke.
                var dispatcherSegment = EvtDispatcherSegment;
                dispatcherSegment?.Invoke();
            }
        }

        /// <summary>
        /// Sends first-data, new-sweeps and progress events for one batch through the stream's
        /// output port.
        /// </summary>
        private void DispatcherSegmentEvent(StreamID streamID, long timestamp, long end, Dictionary<int, List<DataSegment<int>>> channels)
        {
            // Finds the earliest segment timestamp across all channels. Example: 300, 120 and 450
            // give 120.
            long firstDataTime = long.MaxValue;
            foreach (List<DataSegment<int>> cd in channels.Values)
            {
                foreach (DataSegment<int> ds in cd)
                {
                    if (ds.TimeStamp < firstDataTime)
                        firstDataTime = ds.TimeStamp;
                }
            }

            // A batch without any segment leaves the value at long.MaxValue, so no first-data
            // event is sent.
            if (firstDataTime < long.MaxValue)
                Ports.GetDataOutPort(streamID.StreamType).SendEvtFirstData(new ProgressEventArgs(firstDataTime, streamID));

            var newEvent = new DataSweepsEventArgs(streamID, timestamp, end, channels);
            Ports.GetDataOutPort(streamID.StreamType).SendEvtNewDataSweeps(newEvent);

            // Progress is reported at the end of the delivered range.
            var progressEvent = new ProgressEventArgs(end, streamID);
            Ports.GetDataOutPort(streamID.StreamType).SendEvtProgress(progressEvent);
        }

        /// <summary>
        /// Reacts only to the Finished state.
        /// </summary>
        private void Dispatcher_EvtState(object sender, DispatcherBase.StateEventArgs e)
        {
            DispatcherBase.enState state = e.State;
            if (state == DispatcherBase.enState.Finished)
            {
                if (EvtDispatcherFinished != null)
                {
                    EvtDispatcherFinished();

                    // BeginInvoke queues the flag reset onto the UI thread without blocking the
                    // dispatcher thread.
                    UI.Dispatcher.BeginInvoke(new Action(AllowNextStateChange));
                }
            }
        }

        public void HandleShutdown()
        { }

        public override bool DispatcherIsNull()
        {
            return (dispatcher == null);
        }

        /// <summary>
        /// Checks if the reader is null
        /// </summary>
        /// <returns>True if the reader is null, False otherwise</returns>
        public override bool ReaderIsNull()
        {
            return (reader == null);
        }

        /// <summary>
        /// Only the raw data path is taken from the offline paths; options are ignored.
        /// </summary>
        public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
        {
            SweepExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;
        }

        public override string GetOriginalFileName()
        {
            return originalFileName;
        }

        /// <summary>
        /// Switches to another array's data file. It stores the index in both settings objects,
        /// opens the file, announces ArrayChanged downstream and redraws the button panel for that
        /// array. On a failed open the panel and the downstream ports stay unchanged.
        /// </summary>
        public ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
        {
            // The stream ID is marked as coming from this instrument before downstream ports are
            // notified.
            selectedSettings.StreamID.SetSourceInstrument(this.ID);
            SweepExplorerSettings.SelectedArrayIndex = arrayIndex;
            selectedSettings.SelectedArrayIndex = arrayIndex;

            // The per-array file name is derived from the base name and the array's name.
            string arrayDataFileNameWithExt = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex), null);
            string dataFile = Path.Combine(SweepExplorerSettings.PathToDataFiles, arrayDataFileNameWithExt);

            var result = OpenDataFile(dataFile);
            if (result.IsOK())
            {
                var portdata = Ports.GetDataOutPort(EnStreamType.StreamDFx);
                // The nested initializer sets SelectedArrayIndex on the event's existing
                // StreamSettings object.
                var eventArgs = new StreamSettingsChangedEventArgs(portdata.OutPortStreamSettings, portdata, EnStreamSettingsChangedAction.ArrayChanged)
                {
                    StreamSettings =
                                { SelectedArrayIndex = arrayIndex }
                };

                eventArgs.SourcePort.SendEvtStreamSettingsChanged(eventArgs);

                // The panel shows only this array, extracted into its own layout where it sits at
                // index 0.
                MeaLayout curMeaLayout = MeaLayout.GetMeaLayoutForArray(arrayIndex, selectedSettings.MeaLayout);

                // reset layout
                MultiwellLayoutSettings layoutSettings = new MultiwellLayoutSettings
                {
                    SelecteArrayRow = 0,
                    SelecteArrayColumn = 0,
                    SelectedArrayIndex = 0,
                };

                layoutSettings.InitButtonStates(curMeaLayout, ButtonPanelItem.EnMeaButtonState.NotAvailable);
            
                sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(curMeaLayout, true);

                var hwids = curMeaLayout.GetHardwareIDsForArray(0);

                // make copy of the channel state map containing the channels of all arrays and update the map with the currently selected channels
                ChannelStateMap channelStateMap = selectedSettings.ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(selectedSettings.ChannelStateMap);

                foreach (var hwid in hwids)
                {
                    var electrode = curMeaLayout.GetElectrodeFromHardwareID(hwid);

                    // Button states mirror channel states by enum value, as in
                    // DisplaySelectedStreamData.
                    sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateMap.ChannelIDs[hwid]);
                }
            }
            return result;
        }

        /// <summary>
        /// Shows or clears one channel, records its new state in the channel map and tells
        /// downstream ports that the selection changed.
        /// </summary>
        public void HandlePanelButtonClicked(int hwid, bool selected)
        {
            var hardwareIds = new List<int>();

            if (selected)
                hardwareIds.Add(hwid);

            // A newly selected channel gets only its own sweeps, read from the first listed sweep.
            // This also replaces sweepTimestampList with that channel's timestamps.
            if (selected)
                doNextSweep(hardwareIds);
            else
                sweepExplorerViewModel.SweepExplorerDisplayVm.ClearData(hwid);

            // The map entry is written whatever the read result, so the stream selection follows
            // the click.
            selectedSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.SelectedForStream : ChannelStateMap.EnChannelState.UnselectedForStream;

            var port = Ports.GetDataOutPort(EnStreamType.StreamDFx);
            var eventArgs = new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port, EnStreamSettingsChangedAction.ChannelsSelectionChanged);
            eventArgs.SourcePort.SendEvtStreamSettingsChanged(eventArgs);
        }

        /// <summary>
        /// Starts the dispatcher over the whole recording for the selected channels of the selected
        /// array, or of every electrode in an all-in-one file. It needs OpenDataFile to have
        /// created the dispatcher and reader.
        /// </summary>
        private ResultTuple DoExplore()
        {
            if (dispatcher != null)
            {
                // Marks analysis as running; each failure path below clears the flag, and on
                // success it is cleared after the dispatcher reports Finished.
                sweepExplorerViewModel.IsAnalysisNotRunning = false;

                // An empty recording header means there is nothing to replay.
                var availableHardwareIds = new List<int>(dispatcher.RecordingHeader.Keys);

                if (availableHardwareIds.Any())
                {
                    if (selectedSettings != null)
                    {
                        var hwids = currentAllInOneFile ? selectedSettings.MeaLayout.GetAvailableElectrodeHardwareIDs() : selectedSettings.MeaLayout.GetHardwareIDsForArray(SweepExplorerSettings.SelectedArrayIndex);
                        var selectedHwids = new List<int>();

                        foreach (var hwid in hwids)
                        {
                            ChannelStateMap.EnChannelState state;
                            // Channels missing from the map or not SelectedForStream are left out.
                            if (selectedSettings.ChannelStateMap.ChannelIDs.TryGetValue(hwid, out state) && (state == ChannelStateMap.EnChannelState.SelectedForStream))
                                selectedHwids.Add(hwid);
                        }

                        // map HWID to cache indexes
                        var selectedIndexes = new List<int>();
                        // Hardware IDs are translated to cache entity IDs, and those without an
                        // entity are dropped.
                        foreach (var selectedHwid in selectedHwids)
                        {
                            var cacheIndex = sweepExplorationCache.MapChannelIdToEntityId(selectedHwid);
                            if (cacheIndex.HasValue)
                                selectedIndexes.Add(cacheIndex.Value);
                        }

                        // The region runs from 0 to the Duration of the first recording header.
                        var first = reader.RecordingHdr.First();
                        var microSec = first.Value.Duration;
                        var roi = new DispatcherBase.RegionOfInterest
                        {
                            From = 0,
                            To = microSec,
                            Channels = selectedIndexes
                        };

                        EvtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(roi.From, roi.To, true));

                        // The first recording header key is passed as the recording to replay.
                        dispatcher.Start(availableHardwareIds.First(), selectedSettings.StreamID.Guid, new List<DispatcherBase.RegionOfInterest> { roi });
                        return ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        sweepExplorerViewModel.IsAnalysisNotRunning = true;
                        return ResultTuple.CreateFailTuple("No stream selected");
                    }
                }
                else
                {
                    sweepExplorerViewModel.IsAnalysisNotRunning = true;
                    return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
                }
            }
            else
            {
                return ResultTuple.CreateFailTuple("Dispatcher is null");
            }
        }

        /// <summary>
        /// Requires a dispatcher, which exists only after a successful OpenDataFile.
        /// </summary>
        public void StopDispatcher()
        {
            dispatcher.Stop();
        }

        public override void HandleSyncInportMessage(SyncMessageEventArgs segmentEventArgs)
        {
            // sync port enables explorer to receive sync message and set x axis position
            var availableHwids = SetAvailableChannels(SweepExplorerSettings.SelectedArrayIndex);

            // The message's relative time is used as the absolute read position for the selected
            // channels.
            DoXAxisPos(availableHwids, segmentEventArgs.TimeRelative, SweepExplorerSettings.SweepExplorerDisplaySettings.OverlayNumber, true, false);
        }

        // UI related items
        private void AllowNextStateChange()
        {
            // Re-enables analysis controls once a dispatcher run has finished.
            sweepExplorerViewModel.IsAnalysisNotRunning = true;
        }

        #endregion
    }
}
