/*
 * Opens a recorded electrode raw-data file, rebuilds the explorer's output ports from the file's
 * saved stream settings, and feeds that data both to the plugin's own display view model and to
 * connected instruments. OpenFile drives loading: DisplaySelectedStreamData reads the settings
 * file, recreates ports and the electrode button panel, then either opens the data file itself or,
 * for multiwell and multi-linear layouts, goes through HandleSelectedArrayChanged to open the
 * per-array file. OpenReader then builds the exploration caches and the dispatcher. Browsing
 * (Explore, SetNewXAxisPosition, incoming sync messages) reads time windows from the caches, while
 * StartDataAcquisition replays a region of interest through the dispatcher, whose callbacks
 * forward packets to the hardware port. The methods share selectedSettings, reader, dispatcher and
 * the cached file events, so Initialize must run before LoadUI, and a file must open successfully
 * before browsing or acquisition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.Common.VideoSyncToTimeMapper;
using CaldaNor;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.EventExplorerDisplay;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using CyriVan;
using Panlab = ExplorerPlugins.Common.Panlab;
using BranelorWpfTools;
using WpfTools;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using TorlaNia;
using System.Diagnostics;
using CampdenDataHandling;

namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// Declares the explorer to the extension host as a data-source plugin with single cardinality
    /// in analyzer mode, with version 1.6.0 and a palette icon.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "RawDataExplorer", Description = "Electrode raw data Explorer", DisplayName = "Raw Data Explorer", DeviceCategory = "DataSource", PaletteCategory = "Data Sources", Guid = "1BACC09C-E694-4950-9498-1EA1019D7F49", OperationMode = "Analyzer", VersionMajor = 1, VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single", BundleName = "BranelorExplorerPlugins", Author = "Example Instruments GmbH", Copyright = "(c) 2014 - 2018 Example Instruments GmbH. All rights reserved.", Url = "http://www.instruments.example", IconImagePath = "Resources/DataSourceIcon.png")]
    public class RawDataExplorer : ExplorerWithEvents, IDataAcquisition
    {
        /// <summary>
        /// Cache over the selected electrode stream of the open data file, keyed by that stream's
        /// GUID; replaced on each OpenReader call that gets past FileOpen, and read by the range
        /// preview and by UpdateEventDataForChannels.
        /// </summary>
        private IRawDataExplorationCache<int> rawDataExplorationCache;
        /// <summary>
        /// Cache over the auxiliary analog stream; null when the file has no auxiliary layout, and
        /// UpdateEventDataForChannels uses that null to skip auxiliary data entirely.
        /// </summary>
        private IRawDataExplorationCache<int> auxiliaryDataExplorationCache;
        /// <summary>
        /// Cancels pending range-preview work; OpenReader cancels the previous source before
        /// creating a new one, so preview results computed for an earlier file or array are
        /// dropped.
        /// </summary>
        private CancellationTokenSource previewRenderTaskCancellationTokenSource;
        /// <summary>
        /// File path passed from Initialize to the view model in LoadUI; it is cleared after that
        /// hand-off.
        /// </summary>
        private string explorerDataFileToOpen;
        /// <summary>
        /// Settings of the electrode stream chosen in DisplaySelectedStreamData; null until a
        /// settings file loads, which is why acquisition, export and several handlers check it
        /// first.
        /// </summary>
        private SampledDataStreamSettings selectedSettings;
        /// <summary>
        /// Settings of the auxiliary analog stream from the same settings file; may be null or
        /// carry no layout when the recording has no auxiliary channels.
        /// </summary>
        private SampledDataStreamSettings selectedAuxiliarySettings;
        /// <summary>
        /// Filled by SettingsFileHandler when a file is opened and returned unchanged by
        /// GetOriginalFileName.
        /// </summary>
        private string originalFileName;
        /// <summary>
        /// Base path of the open recording without extension; data file names, the default
        /// annotation path and the event-bundle key are all derived from it.
        /// </summary>
        private string currentDataFileWithoutExtension;
        /// <summary>
        /// Events read from the data file: the base file path, the file header GUID and one bundle
        /// per recording and event stream. SendEventData only forwards them when the path is
        /// non-null and the GUID non-empty.
        /// </summary>
        private (string, Guid, List<EventBundle>) eventsFromFile;

        /// <summary>
        /// Cast of the base view model; null until Initialize creates it, so any member that uses
        /// ViewModel needs Initialize to have run.
        /// </summary>
        private RawDataExplorerViewModel ViewModel => (RawDataExplorerViewModel)explorerWithEventsViewModel;

        /// <summary>
        /// Typed view of the base Settings object; the private setter lets SetSettingsFromXmlString
        /// replace it.
        /// </summary>
        public RawDataExplorerSettings RawDataExplorerSettings
        {
            get { return (RawDataExplorerSettings)this.Settings; }
            private set { this.Settings = value; }
        }

        /// <summary>
        /// Raised just before the dispatcher starts, carrying the start and stop times of the
        /// replayed region in microseconds.
        /// </summary>
        public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;
        /// <summary>
        /// Raised after each packet of the selected stream has been forwarded to the hardware port,
        /// with the packet's time span and channel count.
        /// </summary>
        public event Action<DispatcherRawDataEventArgs> EvtDispatcherRawDataInt32;
        /// <summary>
        /// Raised when the dispatcher reports the Finished state.
        /// </summary>
        public event Action EvtDispatcherFinished;

        /// <summary>
        /// Creates a new Raw Data Explorer
        /// </summary>
        public RawDataExplorer()
        {
            // Settings must exist before anything else, because Initialize and SetDataPath write
            // their paths into it.
            this.Settings = new RawDataExplorerSettings();

            // Creates a hardware output port before any file is opened; DisplaySelectedStreamData
            // later removes it and adds one built from the file's own stream settings.
            NorneMex.Core.Streams.SampledDataStreamSettings electrodeDataStreamSettings = new NorneMex.Core.Streams.SampledDataStreamSettings(NorneMex.Core.Streams.EnStreamType.Hardware, NorneMex.Core.Streams.EnStreamSpecificType.SingleChannel, "Electrode Raw Data", true)
            {
                PhysicalUnitInfoHandler = new Branelor.DeviceTools.PhysicalUnitInfoHandler(),
                InfoStream = new Branelor.DataStream.InfoStreamAnalog()
            };
            this.InitDataOutPort(electrodeDataStreamSettings);

            var syncChannelSettings = new NorneMex.Core.Streams.SyncChannelSettings();
            // The sync port is a slave port, used to send video open and skip-to-time messages and
            // to receive sync messages from other plugins.
            InitSyncOutPort(syncChannelSettings);

            explorerDataFileToOpen = string.Empty;
            this.videoSyncNavigator = new VideoSyncToTimeMapper();
        }

        /// <summary>
        /// Loads the settings
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            RawDataExplorerSettings settings;
            // The XML string must contain an outer element whose first child node is the
            // serialized settings; only that child is passed on, and invalid XML makes
            // XElement.Parse throw.
            ResultTuple result = ExplorerSettingsWithEvents.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out settings);
            this.RawDataExplorerSettings = settings;

            // Copies the user-defined name from the loaded settings so the instrument name matches
            // the persisted configuration.
            this.UserDefinedInstrumentName = this.RawDataExplorerSettings.UserDefinedName;

            return result;
        }

        /// <summary>
        /// Builds the WPF view. It relies on the view model from Initialize; without it, ViewModel
        /// is null and the data-context assignments below throw.
        /// </summary>
        protected override System.Windows.FrameworkElement LoadUI()
        {
            var ui = new RawDataExplorerUI();

            ui.DataContext = this.explorerWithEventsViewModel;
            ui.Display.DataContext = ViewModel.ExplorerDataDisplayVm;

            CyriVan.MeaLayoutDisplay.MeaLayoutDisplayCtrl meaLayoutDisplayCtrl = ui.MeaLayoutDisplayCtrl;
            CyriVan.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel meaLayoutDisplayCtrlVm = ViewModel.MeaLayoutDisplayCtrlViewModel;
            CyriVan.Mea6WellArraySelector.Mea6WellArraySelector mea6WellArraySelector = meaLayoutDisplayCtrl.Mea6WellArraySelector;
            CyriVan.Mea9WellArraySelector.Mea9WellArraySelector mea9WellArraySelector = ui.MeaLayoutDisplayCtrl.Mea9WellArraySelector;
            // The layout control receives its view model together with both well-array selector
            // controls so it can switch between them for 6-well and 9-well layouts.
            meaLayoutDisplayCtrl.SetDataContext(meaLayoutDisplayCtrlVm, mea6WellArraySelector, mea9WellArraySelector);

            ViewModel.SetView(ui);
            // Gives the pending file to the view model; clearing the field afterwards keeps a
            // later LoadUI from opening the same file again.
            ViewModel.SetDataFileToOpen(this.explorerDataFileToOpen);
            this.explorerDataFileToOpen = null;

            return ui;
        }

        /// <summary>
        /// must be called directly after creation of analyzer and before plugins or instruments are connected.
        /// </summary>
        /// <param name="pathToConfigFiles">path which contains multielectrode array configurations</param>
        /// <param name="dataPaths">paths to the data files</param>
        /// <param name="dataFileToOpen">data file to open after plugins are connected</param>
        /// <param name="applicationSettingsEventDisplayShowEmptyEventChannels">shows empty event channels in event display if true</param>
        public void Initialize(string pathToConfigFiles, OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options, string dataFileToOpen, string userCfgPath,
                                bool applicationSettingsEventDisplayShowEmptyEventChannels, string recorderDataFilePath)
        {
            // SetDataPath only updates the view model if one exists; at this point it does not
            // exist yet, so the options reach the view model through its constructor below.
            this.SetDataPath(dataPaths, options);
            this.RawDataExplorerSettings.PathToConfigFiles = pathToConfigFiles;
            this.explorerDataFileToOpen = dataFileToOpen;
            this.RawDataExplorerSettings.PathToUserConfig = userCfgPath;
            this.eventDisplayShowEmptyEventChannels = applicationSettingsEventDisplayShowEmptyEventChannels;

            // The view model keeps a reference to this explorer and the recorder data path; LoadUI
            // and every handler that touches ViewModel depend on this assignment.
            this.explorerWithEventsViewModel = new RawDataExplorerViewModel(this, options, recorderDataFilePath);
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the view model's displayed instrument name in sync with the name the base
            // class has just changed.
            this.ViewModel.UserDefinedInstrumentName = this.UserDefinedInstrumentName;
        }

        #region Load file

        /// <summary>
        /// Connects to the file and loads available signals
        /// </summary>
        public Tuple<ResultTuple, ResultTuple> OpenFile(string dataFileWithoutExtension, 
                                                        CampdenSessionIdentifier sid,
                                                        string abetFile,
                                                        string annotationFile, 
                                                        List<string> videoFiles,
                                                        StreamID selectedStreamID, 
                                                        int selectedArrayIndex, 
                                                        bool fileIsFromCampdenDevice, 
                                                        Panlab.PanlabSmartEventFiles smartEventFiles,
                                                        bool allInOneFile)
        {
            // Stores the per-file inputs first, because DisplaySelectedStreamData, the video sync
            // and the annotation code read them from these fields rather than from parameters.
            this.currentDataFileWithoutExtension = dataFileWithoutExtension;

            this.currentFileIsFromCampdenDevice = fileIsFromCampdenDevice;
            this.currentVideoFiles = videoFiles;
            this.currentAllInOneFile = allInOneFile;

            // An invalid session identifier is treated like none, which later makes
            // SendSyncVideoFilename fall back to the plain video file list and keeps
            // SendVideoSynchronization from sending time codes.
            if (null != sid && sid.IsValid)
            {
                this.currentSid = sid;
            }
            else
            {
                this.currentSid = null;
            }

            // The array index must be stored before stream loading, because
            // DisplaySelectedStreamData and OpenReader read it from the settings.
            this.RawDataExplorerSettings.SelectedArrayIndex = selectedArrayIndex;

            this.SendSyncVideoClose();

            // HINT: used to restore old event related stuff if we do multilinear correlation
            this.eventsFromFile.Item1 = null;
            // Resetting the GUID and the bundle list means that if loading fails, SendEventData
            // sends nothing instead of the previous file's events.
            this.eventsFromFile.Item2 = Guid.Empty;
            this.eventsFromFile.Item3 = new List<EventBundle>();

            // Passing true resets the display time offset to zero and, for multiwell data, tells
            // HandleSelectedArrayChanged not to reload event data itself, since this method does
            // it next.
            var result = this.DisplaySelectedStreamData(true, selectedStreamID);
            ResultTuple eventResult = null;

            if (result.IsOK())
            {
                // The view model is told whether the original device belongs to either of the two
                // device families checked here.
                this.ViewModel?.HandleFileOpened(this.GetOriginalDeviceID().IsW2100Device() || this.GetOriginalDeviceID().IsMe2100Device());

                this.currentAbetFile = abetFile;
                // The event file path is kept so HandleSelectedArrayChanged can reload events
                // later when the user switches arrays.
                eventResult = this.DisplayEventData(abetFile, smartEventFiles);

                if (selectedSettings != null)
                {
                    // A video open message is sent only when there is a valid session identifier
                    // or at least one video file.
                    if (this.currentSid != null || (this.currentVideoFiles != null && this.currentVideoFiles.Count >= 1))
                    {
                        this.SendSyncVideoFilename();
                    }

                    // Old annotations are cleared before an annotation file is read, so
                    // annotations from different recordings never mix.
                    this.ClearVideoAnnotations();

                    if (AnnotationFileHandling.IsValidAnnotationFile(annotationFile))
                    {
                        this.RawDataExplorerSettings.PathToAnnotationFile = annotationFile;
                        this.ReadAnnotationsFromFile(this.RawDataExplorerSettings.PathToAnnotationFile);
                    }
                    else
                    {
                        // Without a valid annotation file, new annotations go next to the
                        // recording; for a base path "C:\data\rec1" the target is
                        // "C:\data\rec1.msra", which AddOrUpdateVideoAnnotation writes to.
                        this.RawDataExplorerSettings.PathToAnnotationFile = this.currentDataFileWithoutExtension + ".msra";
                    }
                }

                // The reader is null when opening the data file threw or failed with a channel
                // error; in that case no file events are collected and eventsFromFile stays empty.
                if (this.reader != null)
                {
                    this.eventsFromFile.Item1 = this.currentDataFileWithoutExtension;
                    this.eventsFromFile.Item2 = this.reader.FileHdr.Guid;

                    // Walks every recording and every event stream in it, collecting the events of
                    // each event entity by its ID; a repeated entity ID within one stream would
                    // make Dictionary.Add throw.
                    foreach (var recHeader in this.reader.RecordingHdr.Values)
                    {
                        int recordingId = recHeader.RecordingID;
                        foreach (var infoStream in recHeader.EventStreams.Values)
                        {
                            var eventsByChannel = new Dictionary<int, List<DataEvent<int>>>();
                            foreach (var infoEvent in infoStream.Entities)
                            {
                                eventsByChannel.Add(infoEvent.ID, this.reader.GetEvents<int>(recordingId, infoStream.Stream, infoEvent.ID));
                            }
                            this.eventsFromFile.Item3.Add(new EventBundle(infoStream, recordingId, eventsByChannel));
                        }
                    }
                }

                // Publishes the freshly collected events on the tags port so connected instruments
                // get them immediately after opening.
                this.SendEventData();
            }
            
            // The second result is null when the stream data failed to load, because event data is
            // only read after a successful load.
            return Tuple.Create(result, eventResult);
        }

        public ResultTuple DisplaySelectedStreamData(bool fromOpenFile, StreamID selectedStreamID)
        {
            // The handler resolves both the settings file and the original file name from the data
            // and configuration folders set in SetDataPath and Initialize.
            SettingsFileHandler settingsFileHandler = new SettingsFileHandler(this.RawDataExplorerSettings.PathToDataFiles, this.RawDataExplorerSettings.PathToConfigFiles);
            settingsFileHandler.GetOriginalFileName(this.currentDataFileWithoutExtension, out this.originalFileName);
            ResultTuple settingsResult = settingsFileHandler.OpenSettingsFile(this.currentDataFileWithoutExtension, out this.streamSettingsPersistent);

            if (settingsResult.IsOK())
            {
                // Re-recording information is built from the file's recorder settings before any
                // stream is selected, so it is in place for StartRequestingRawData.
                this.AccumulateReRecordingInfos();

                this.ViewModel.HasTriggerEvents = this.streamSettingsPersistent.HasTriggerEvents();

                this.selectedSettings = this.streamSettingsPersistent.GetSampledDataStreamSettings(selectedStreamID);
                // May be null or carry no layout; OpenReader checks this to decide whether
                // auxiliary data is shown.
                selectedAuxiliarySettings = this.streamSettingsPersistent.GetAnalogRawDataSettings();

                // A recording with a multi-linear recorder layout gets a generated multi-linear
                // layout from the stored layout info, unless the stored layout has the multiwell
                // flag tested here set.
                if (this.streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && !this.selectedSettings.MeaLayout.IsW2100Multiwell)
                {
                    this.selectedSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true,
                                                                selectedSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "MultiLinear", "Linear", 8, true);
                }

                // Instruments are disconnected before the ports they use are removed, and are only
                // reconnected once the data file opens successfully.
                this.OnEvtDisconnectInstrumentsFromExplorer();

                // Each of the four port types is removed only if present, because InitDataOutPort
                // looks ports up by stream type and a stale port would conflict with the new one.
                if (Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Hardware) != null)
                {
                    RemoveOutPort(NorneMex.Core.Streams.EnStreamType.Hardware);
                }
                if (Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.TriggerEvents) != null)
                {
                    RemoveOutPort(NorneMex.Core.Streams.EnStreamType.TriggerEvents);
                }
                if (Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Analog) != null)
                {
                    RemoveOutPort(NorneMex.Core.Streams.EnStreamType.Analog);
                }
                if (Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Tags) != null)
                {
                    RemoveOutPort(NorneMex.Core.Streams.EnStreamType.Tags);
                }

                // The hardware port is rebuilt from the selected stream; only the first
                // trigger-event stream, if any, gets a port of its own.
                this.InitDataOutPort(selectedSettings);
                var eventStreamSettings = this.streamSettingsPersistent.GetTriggerEventSettings();
                if (eventStreamSettings?.Count > 0)
                {
                    this.InitDataOutPort(eventStreamSettings[0]);
                }
                this.ViewModel.AvailableTriggerEventStreams.Clear();

                // Headstage or array selection is offered only for multi-linear layouts or
                // multiwell recordings.
                this.ViewModel.AllowHeadstageSelection = (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() || streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell);

                // For multiwell recordings one entry is built per array index. The serial number
                // comes from the electrode array info for one device type, and only if it passes
                // the headstage serial check; from the multiwell array name for another; otherwise
                // the display name is reused.
                if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell)
                {
                    var serialNumberInfoList = new List<RawDataExplorerViewModel.SerialNumberInfo>();

                    for (int index = 0; index < this.selectedSettings.MeaLayout.MultiWellInfo.NumberOfArrays; index++)
                    {
                        var arrayName = this.GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(index);
                        if (this.GetOriginalDeviceID().IsScuDevice())
                        {
                            var serialNumber = this.selectedSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                            {
                                serialNumberInfoList.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, index, serialNumber));
                            }
                        }
                        else if(this.GetOriginalDeviceID().IsW2100Device())
                        {
                            var serialNumber = this.GetSelectedSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(index);
                            serialNumberInfoList.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, index, serialNumber));
                        }
                        else
                        {
                            serialNumberInfoList.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, index, arrayName));
                        }
                    }

                    // The preselected entry uses the stored array index; only for the second
                    // device type does its serial differ from its display name.
                    var deviceId = this.GetOriginalDeviceID();
                    var displayText = this.GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
                    var selectedSerial = displayText;
                    if (deviceId.IsW2100Device())
                    {
                        selectedSerial = this.GetSelectedSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
                    }

                    var e = new RawDataExplorerViewModel.SerialNumberInfo(displayText, this.RawDataExplorerSettings.SelectedArrayIndex, selectedSerial);
                    this.ViewModel.InitMultiLinearSerialNumbers(serialNumberInfoList, e);
                }
                else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    // Multi-linear layouts list one entry per serial number, indexed in layout
                    // order; First throws if the layout yields no serial numbers.
                    var serialNumberInfoList = new List<RawDataExplorerViewModel.SerialNumberInfo>();
                    var serialNumbers = this.GetSelectedSettings().MeaLayout.GetSerialNumbers();
                    int index = 0;
                    foreach (var serialNumber in serialNumbers)
                    {
                        serialNumberInfoList.Add(new RawDataExplorerViewModel.SerialNumberInfo(serialNumber, index, serialNumber));
                        index++;
                    }
                    var e = serialNumberInfoList.First();
                    this.ViewModel.InitMultiLinearSerialNumbers(serialNumberInfoList, e);
                }

                // Works on a copy of the channel state map so that setting button states here does
                // not change the map in selectedSettings.
                var channelStateMap = this.GetSelectedSettings().ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(this.GetSelectedSettings().ChannelStateMap);

                // A single-array layout hides both well selectors; a multi-linear single-array
                // layout is left unchanged by this branch.
                if (this.selectedSettings.MeaLayout.GetNumberOfArrays() == 1)
                {
                    if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    {
                        this.ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
                        this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
                        this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
                        this.ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(selectedSettings.MeaLayout, true);

                        foreach (var idState in channelStateMap.ChannelIDs)
                        {
                            var electrode = this.selectedSettings.MeaLayout.GetElectrodeFromHardwareID(idState.Key);
                            // The cast assumes channel states and button states share their
                            // numeric values.
                            this.ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)idState.Value);
                        }
                    }
                }
                else
                {
                    // For multiwell data only the selected array is shown; its layout is cut out
                    // of the full layout, so its electrodes are addressed as array 0 below.
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6);
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9);
                    MeaLayout singleArrayLayout = MeaLayout.GetMeaLayoutForArray(this.RawDataExplorerSettings.SelectedArrayIndex, selectedSettings.MeaLayout);

                    var multiwellLayoutSettings = new MultiwellLayoutSettings();
                    multiwellLayoutSettings.SelecteArrayColumn = 0;
                    multiwellLayoutSettings.SelecteArrayRow = 0;
                    multiwellLayoutSettings.SelectedArrayIndex = 0;
                    multiwellLayoutSettings.InitButtonStates(singleArrayLayout, ButtonPanelItem.EnMeaButtonState.Selected);

                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(singleArrayLayout, true);

                    // Both well selectors are told the stored array index even though only one of
                    // them is visible, so switching layout type keeps the selection.
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);

                    var ids = singleArrayLayout.GetHardwareIDsForArray(0);

                    foreach (var id in ids)
                    {
                        var electrode = singleArrayLayout.GetElectrodeFromHardwareID(id);
                        // The indexer throws if the single-array layout contains a hardware ID
                        // that is missing from the channel state map.
                        this.ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateMap.ChannelIDs[id]);
                    }
                }

                this.ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;

                // The returned channel list is not needed here; the call refreshes the view
                // model's list of available channels for the selected array.
                this.UpdateChannelsForArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);

                // Only a newly opened file resets the view to the start; with a 1000 ms interval
                // the x-axis becomes 0 to 1 s. Array switches keep the current position.
                if (fromOpenFile)
                {
                    this.ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec = 0;
                    this.ViewModel.ExplorerDataDisplayVm.ExplorerZoomDisplayViewModel.SetXAxisRange(
                        this.ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec / 1000.0,
                        (this.ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec + this.ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec) / 1000.0);
                }
                // The selected stream carries the array index too, so ports and instruments
                // receiving these settings see the same array.
                selectedSettings.SelectedArrayIndex = this.RawDataExplorerSettings.SelectedArrayIndex;

                // For multiwell or multi-linear data the file name depends on the array name, so
                // HandleSelectedArrayChanged builds it and opens the reader, and its result is
                // returned directly.
                if (this.streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 || this.streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    this.OnEvtExplorerFileOpened(new ExplorerPlugins.Common.ExplorerEvents.ExplorerFileOpenedEventArgs(this));

                    this.OnEvtReconnectInstrumentsToExplorer();

                    settingsResult = this.HandleSelectedArrayChanged(fromOpenFile, this.RawDataExplorerSettings.SelectedArrayIndex);
                    return settingsResult;
                }

                string dataFilePath = this.RawDataExplorerSettings.PathToDataFiles;
                // For a plain recording the data file name is derived from the base name with no
                // array name.
                string dataFileName = streamSettingsPersistent.GetDataFileName(this.currentDataFileWithoutExtension, null, null);

                string dataFileNameWithPath = System.IO.Path.Combine(dataFilePath, dataFileName);
                settingsResult = this.OpenReader(dataFileNameWithPath);
                if (settingsResult.IsOK())
                {
                    // Only after a successful open are listeners notified and instruments
                    // reconnected; otherwise they stay disconnected from the removed ports.
                    this.OnEvtExplorerFileOpened(new ExplorerPlugins.Common.ExplorerEvents.ExplorerFileOpenedEventArgs(this));
                    this.OnEvtReconnectInstrumentsToExplorer();
                }
            }
            else
            {
                // A failed settings load is shown to the user and returned, with ports and view
                // left as they were before.
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage("Could not load settings file " + this.currentDataFileWithoutExtension + ": " + settingsResult.Message);
            }
            
            return settingsResult;
        }

        /// <summary>
        /// Builds the re-recording history: copies of the entries stored in the file followed by
        /// one new entry for this explorer session. StartRequestingRawData later fills the explorer
        /// start and stop times of that last entry.
        /// </summary>
        private void AccumulateReRecordingInfos()
        {
            var recInfo = new ReRecordingInfo();
            recInfo.ExplorerName = this.ID.UniqueName;
            recInfo.OriginalFileName = Path.GetFileName(this.currentDataFileWithoutExtension);
            recInfo.DateTimeRecorderStart = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStart;
            recInfo.DateTimeRecorderStop = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStop;
            recInfo.TimeOffsetFirstRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetFirstRecordedData;
            recInfo.TimeOffsetLastRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetLastRecordedData;
            recInfo.SoftwareVersion = this.GlobalEnvironment.ProgramVersion.ToString();

            this.ReRecordingInfos = new List<ReRecordingInfo>();
            if (streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos != null)
            {
                foreach (var info in streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos)
                {
                    this.ReRecordingInfos.Add(info.Copy());
                }
            }
            if (this.ReRecordingInfos == null)
            {
                this.ReRecordingInfos = new List<ReRecordingInfo>();
            }
            this.ReRecordingInfos.Add(recInfo);
        }

        /// <summary>
        /// Connects to the file, loads data and events
        /// </summary>
        private ResultTuple OpenReader(string filePath)
        {
            // Starts from success, so the early return below counts as a successful open even
            // though no reader is created.
            ResultTuple result = ResultTuple.CreateOkTuple();

            var channels = this.UpdateChannelsForArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);

            // With no selected channel in the current array nothing is opened; reader, dispatcher
            // and caches keep whatever values they had.
            if (channels.Count <= 0)
            {
                return result;
            }

            this.reader = new Reader();

            // Cancels any preview still running for the previous file before replacing the token
            // source.
            this.previewRenderTaskCancellationTokenSource?.Cancel();
            this.previewRenderTaskCancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Any exception from here on is caught at the end of the method, shown in a
                // message box, and clears reader and dispatcher.
                this.reader.FileOpen(filePath);

                this.rawDataExplorationCache = new ConcurrentRawDataExplorationCache<int>(this.reader, filePath, this.GetSelectedSettings().StreamID.Guid, 0);

                // A new dispatcher is created and subscribed for every opened file; it is what
                // StartRequestingRawData uses to replay data to the ports.
                this.dispatcher = new Dispatcher();

                this.dispatcher.FileMagic = "SOLNENOR_SUITE";
                this.dispatcher.EvtRawDataInt32 += this.HandleDispatcherEvtRawDataInt32;
                this.dispatcher.EvtStreamFinished += this.HandleDispatcherEvtStreamFinished;
                this.dispatcher.EvtState += this.HandleDispatcherState;

                this.dispatcher.FileOpen(filePath);
                long timeOffsetInMicroSec;
                // A negative recording timestamp is clamped to zero: -500 gives an offset of 0 µs,
                // while 2000000 gives 2000000 µs.
                if (this.reader.RecordingHdr.First().Value.TimeStamp < 0)
                {
                    timeOffsetInMicroSec = 0;
                }
                else
                {
                    timeOffsetInMicroSec = this.reader.RecordingHdr.First().Value.TimeStamp;
                }

                this.ViewModel.SetDuration(timeOffsetInMicroSec, this.reader.RecordingHdr.First().Value.Duration);
                Dictionary<int, Tuple<bool,string>> availableAuxiliaryChannels = new Dictionary<int, Tuple<bool, string>>();
                // Only auxiliary channels marked Enabled are offered; the indexer throws if an
                // electrode's hardware ID has no entry in the auxiliary channel state map.
                if (selectedAuxiliarySettings?.MeaLayout != null)
                {
                    // we have a valid auxiliary data stream
                    foreach (var auxCh in selectedAuxiliarySettings?.MeaLayout.electrodes)
                    {
                        if (selectedAuxiliarySettings.ChannelStateMap.ChannelIDs[auxCh.HardwareID] == ChannelStateMap.EnChannelState.Enabled)
                        {
                            availableAuxiliaryChannels.Add(auxCh.HardwareID, Tuple.Create(true, auxCh.Name));
                        }
                    }
                    auxiliaryDataExplorationCache = new ConcurrentRawDataExplorationCache<int>(this.reader, filePath, this.selectedAuxiliarySettings.StreamID.Guid, 0);
                    this.ViewModel.ExplorerDataDisplayVm.ShowAuxiliaryData = true;
                    this.ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxSampleRate = selectedAuxiliarySettings.PhysicalUnitInfoHandler.SampleRate;
                    // The conversion factor is divided by 1,000,000, the same scaling used for the
                    // electrode stream in UpdateElSampleRateAndAdcStepFactor.
                    this.ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                }
                else
                {
                    auxiliaryDataExplorationCache = null;
                    this.ViewModel.ExplorerDataDisplayVm.ShowAuxiliaryData = false;
                }

                // The auxiliary layout is set even when no auxiliary channel exists, so the view
                // drops channels left from the previous file.
                var auxiliaryElLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(availableAuxiliaryChannels);
                this.ViewModel.SetAuxiliaryLayout(auxiliaryElLayout);
                this.ViewModel.ExplorerDataDisplayVm.ClearAuxiliaryData();

                this.ViewModel.SetLayout(this.selectedSettings.MeaLayout, this.RawDataExplorerSettings.SelectedArrayIndex);
                this.ViewModel.ExplorerDataDisplayVm.ClearElectrodeData();
                this.ViewModel.ExplorerDataDisplayVm.ResetFocusedChannel();

                // Starts the range preview for the first selected channel; the call is async void,
                // so it runs on without being awaited.
                this.DisplayRangeData(channels.First(), true);
                this.UpdateElSampleRateAndAdcStepFactor();

                // A channel missing from the file fails the open without a message box, while any
                // other exception shows one; both paths clear reader and dispatcher so
                // ReaderIsNull and DispatcherIsNull report no open file.
                try
                {
                    this.ViewModel.ExplorerDataDisplayVm.SetXRange();
                    this.InitializeEventDisplayForSelectedChannels(channels);
                }
                catch (ChannelNotFoundException ex)
                {
                    this.reader = null;
                    this.dispatcher = null;
                    result = ResultTuple.CreateFailTuple(ex.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.reader = null;
                this.dispatcher = null;
                result = ResultTuple.CreateFailTuple(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Fills the range (overview) display for one channel. It needs an open reader and must run
        /// on the UI thread, because TaskScheduler.FromCurrentSynchronizationContext throws when
        /// the calling thread has no synchronization context.
        /// </summary>
        public async void DisplayRangeData(int channel, bool clearRangeDisplay)
        {
            if (clearRangeDisplay)
            {
                this.ViewModel.ExplorerDataDisplayVm.ExplorerRangeDisplayViewModel.ClearData();
            }

            long offsetInMics;
            // The same clamp as in OpenReader: a negative first timestamp is treated as zero.
            if (this.reader.RecordingHdr.First().Value.TimeStamp < 0)
            {
                offsetInMics = 0;
            }
            else
            {
                offsetInMics = this.reader.RecordingHdr.First().Value.TimeStamp;
            }

            // Converts to seconds: an offset of 2000000 µs and a duration of 60000000 µs give a
            // total range starting at 2.0 s with a length of 60.0 s.
            this.ViewModel.ExplorerDataDisplayVm.SetXAxisTotalRangeInSec(offsetInMics / 1000000.0, this.reader.RecordingHdr[0].Duration / 1000000.0);
            this.ViewModel.ExplorerDataDisplayVm.ExplorerRangeDisplayViewModel.LeftAnnotationPos = offsetInMics / 1000000.0;

            if (this.previewRenderTaskCancellationTokenSource == null)
            {
                this.previewRenderTaskCancellationTokenSource = new CancellationTokenSource();
            }

            try
            {
                // Requests 3000 subsampled points for the channel; the private DisplayRangeData
                // overload is passed as a callback and runs on the captured UI scheduler.
                var subsampledDataForChannel = await this.rawDataExplorationCache.GetSubsampledChannelDataAsync(
                                                    channel,
                                                    3000,
                                                    this.previewRenderTaskCancellationTokenSource.Token,
                                                    this.DisplayRangeData,
                                                    TaskScheduler.FromCurrentSynchronizationContext());
                if (subsampledDataForChannel != null)
                {
                    this.ViewModel.ExplorerDataDisplayVm.AddRangeDisplayData(subsampledDataForChannel);
                }
            }
            catch (OperationCanceledException)
            {
                //nothing
            }
        }

        /// <summary>
        /// Converts the display window from milliseconds to microseconds: an offset of 1500 ms and
        /// an interval of 1000 ms give 1500000 to 2500000 µs. Without scrolling, the data only goes
        /// to the display, not to the ports.
        /// </summary>
        private void InitializeEventDisplayForSelectedChannels(IEnumerable<int> channels)
        {
            var startTime = this.ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec * 1000L;
            var endTime = startTime + this.ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec * 1000L;
            this.UpdateEventDataForChannels(channels, startTime, endTime, true, false);
        }
        #endregion

        #region Data

        protected internal override StreamSettings GetSelectedSettings()
        {
            return this.selectedSettings;
        }

        /// <summary>
        /// Starts requesting and displaying the current channel data.
        /// </summary>
        private ResultTuple StartRequestingRawData()
        {
            // Replays the current region through the dispatcher. Without a dispatcher (no file, or
            // a failed open) it fails before the view model flag is touched.
            if (this.dispatcher == null)
            {
                return ResultTuple.CreateFailTuple("Dispatcher is null");
            }

            // The flag marks analysis as running; each failure path below sets it back, and
            // HandleDispatcherFinished restores it on success.
            this.ViewModel.IsAnalysisNotRunning = false;

            var recordings = new List<RecordingHeader>(this.dispatcher.RecordingHeader.Values);

            bool hasRecordings2 = recordings.Any();

            if (hasRecordings2)
            {
                if (this.selectedSettings != null)
                {
                    // File events are sent before the replay starts so receivers have them before
                    // the first data packet.
                    this.SendEventData();

                    var eventPort = this.Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Hardware); 

                    // Both values are in microseconds; an interval setting of 0.5 s gives 500000
                    // µs, computed in decimal before truncation to long.
                    long startTs_us = (this.ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec * 1000);
                    long interval_us = (long)((decimal)1000000 * this.RawDataExplorerSettings.ExplorerDataDisplaySettings.ExplorerTimeRangeInterval.ActualValueInSeconds);

                    long recordingStart = recordings.First().TimeStamp;
                    long recordingDuration = recordings.First().Duration;

                    ExplorerXAxisPositionEventArgs args = new ExplorerXAxisPositionEventArgs(
                      startTs_us,
                      interval_us,
                      recordingStart,
                      recordingDuration);

                    eventPort.SendEvtExplorerXAxisPosition(args);

                    // An all-in-one file replays every electrode in the layout; otherwise only the
                    // selected array's hardware IDs are used.
                    List<int> selectedChannels =
                         this.currentAllInOneFile ? this.selectedSettings.MeaLayout.GetAvailableElectrodeHardwareIDs()
                                                  : this.selectedSettings.MeaLayout.GetHardwareIDsForArray(this.RawDataExplorerSettings.SelectedArrayIndex);

                    List<int> selectedElectrodes = new List<int>();

                    // Hardware IDs missing from the channel state map, or not Enabled, are left
                    // out of the replay.
                    foreach (var hwid in selectedChannels)
                    {
                        ChannelStateMap.EnChannelState selectionState;
                        if (this.selectedSettings.ChannelStateMap.ChannelIDs.TryGetValue(hwid, out selectionState))
                        {
                            if (selectionState == ChannelStateMap.EnChannelState.Enabled)
                            {
                                selectedElectrodes.Add(hwid);
                            }
                        }
                    }

                    long from;
                    long to;
                    // The time window is cut to whole milliseconds before scaling: 1234.7 ms
                    // becomes 1234 and then 1234000 µs. Without a window the whole first recording
                    // is replayed, with its duration taken from the reader.
                    if (this.ViewModel.UseTimeWindow)
                    {
                        from = (long)this.ViewModel.AnalysisStartTime.TotalMilliseconds * 1000; // ms to us
                        to = (long)this.ViewModel.AnalysisStopTime.TotalMilliseconds * 1000;
                    }
                    else
                    {
                        from = 0;
                        to = this.reader.RecordingHdr.First().Value.Duration;
                    }

                    var roi = new DispatcherBase.RegionOfInterest() { From = from, To = to, Channels = selectedElectrodes };
                    // The replayed region is recorded on the newest re-recording entry, the one
                    // this session appended in AccumulateReRecordingInfos.
                    if((this.ReRecordingInfos != null) && (this.ReRecordingInfos.Count > 0))
                    {
                        this.ReRecordingInfos.Last().ExplorerStartTime = from;
                        this.ReRecordingInfos.Last().ExplorerStopTime = to;
                    }

                    // Subscribers learn the region before the dispatcher starts, so they are ready
                    // before the first packet.
                    this.EvtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(from, to, true));
                    // Only the first recording and only the selected electrode stream are
                    // replayed.
                    this.dispatcher.Start(recordings.First().RecordingID, this.GetSelectedSettings().StreamID.Guid, new List<DispatcherBase.RegionOfInterest>() { roi });

                    return ResultTuple.CreateOkTuple();
                }
                else
                {
                    this.ViewModel.IsAnalysisNotRunning = true;
                    return ResultTuple.CreateFailTuple("No stream selected");
                }
            }
            else
            {
                this.ViewModel.IsAnalysisNotRunning = true;
                return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
            }
        }

        /// <summary>
        /// The new port becomes both the stream's own port and its origin port; the lookup is by
        /// stream type, which is why DisplaySelectedStreamData removes existing ports of a type
        /// before adding new ones.
        /// </summary>
        private void InitDataOutPort(StreamSettings settings)
        {
            this.Ports.AddDataOutPort(this, EnPortMultiplicity.Multiple, settings);
            settings.SetOwnPort(this.Ports.GetDataOutPort(settings.StreamID.StreamType));
            settings.SetOriginPort(this.Ports.GetDataOutPort(settings.StreamID.StreamType));
        }

        /// <summary>
        /// Callers check that a port of this type exists before removing it.
        /// </summary>
        private void RemoveOutPort(NorneMex.Core.Streams.EnStreamType streamType)
        {
            var port = this.Ports.GetDataOutPort(streamType);
            this.Ports.RemoveDataOutPort(port);
        }

        private void InitSyncOutPort(SyncChannelSettings syncChannelSettings)
        {
            // The sync out port is registered as a standard slave channel and stored in its own
            // settings.
            this.SyncPorts.AddSyncOutPort(this, syncChannelSettings, SyncPort.EnSyncChannelType.Standard, SyncPort.EnSyncPortType.Slave);
            syncChannelSettings.SetOwnPort(this.SyncPorts.GetSyncOutPort(syncChannelSettings));
        }

        private void HandleDispatcherState(object obj, DispatcherBase.StateEventArgs eventArgs)
        {
            var state = eventArgs.State;

            // Finished is forwarded only when someone subscribes to EvtDispatcherFinished; the UI
            // flag is then reset on the UI thread, because dispatcher events may arrive on another
            // thread.
            if (state == DispatcherBase.enState.Finished)
            {
                if (this.EvtDispatcherFinished != null)
                {
                    this.EvtDispatcherFinished();
                    this.UI.Dispatcher.BeginInvoke(new Action(this.HandleDispatcherFinished));
                }
            }
        }

        private void HandleDispatcherEvtStreamFinished(Guid guid)
        {
            // Only the end of the selected stream produces a stop packet on that stream's port;
            // ends of other streams are ignored.
            if (this.selectedSettings.StreamID.Guid == guid)
            {
                this.Ports.GetDataOutPort(this.selectedSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(this.selectedSettings.StreamID));    
            }
        }

        private void HandleDispatcherEvtRawDataInt32(Guid guid, RawDataPacket<int> packet)
        {
            // Packets of other streams, such as the auxiliary stream, are not forwarded.
            if (this.selectedSettings != null && guid == this.selectedSettings.StreamID.Guid)
            {
                DataPacketEventArgs args = new DataPacketEventArgs(this.selectedSettings.StreamID, packet);

                this.SendRawDataInt32(args);

                var range = new DispatcherRawDataEventArgs(packet.From, packet.To, packet.Data.Count);
                this.EvtDispatcherRawDataInt32?.Invoke(range);
            }
        }

        private void SendRawDataInt32(DataPacketEventArgs args)
        {
            // For each packet the port gets first-data, new-data and progress events, all marked
            // with the packet's end time.
            this.Ports.GetDataOutPort(args.StreamID.StreamType).SendEvtFirstData(new ProgressEventArgs(args.DataPacket.To, args.StreamID));

            this.Ports.GetDataOutPort(args.StreamID.StreamType).SendEvtNewData(args);

            ProgressEventArgs progress = new ProgressEventArgs(args.DataPacket.To, args.StreamID);
            this.Ports.GetDataOutPort(args.StreamID.StreamType).SendEvtProgress(progress);
        }

        private void UpdateElSampleRateAndAdcStepFactor()
        {
            // Both stream factors are divided by 1,000,000 before they go to the display, and each
            // stream is updated only if its unit handler exists.
            PhysicalUnitInfoHandler physicalUnitInfoHandler = this.selectedSettings?.PhysicalUnitInfoHandler;
            if (physicalUnitInfoHandler != null)
            {
                this.ViewModel.ExplorerDataDisplayVm.ElectrodeSampleRate = this.selectedSettings.PhysicalUnitInfoHandler.GetSampleRate();
                this.ViewModel.ExplorerDataDisplayVm.ElectrodeAdcStepFactor = this.selectedSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            }

            if (this.selectedAuxiliarySettings != null && this.selectedAuxiliarySettings.PhysicalUnitInfoHandler != null)
            {
                this.ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxSampleRate = this.selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetSampleRate();
                this.ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            }
        }

        /// <summary>
        /// Returns the selected channel IDs that belong to the given array, in selection order, and
        /// refills the view model's list with the same IDs; selected {1, 2, 40} with array IDs
        /// 1..32 gives {1, 2}. Returns null when no stream is selected.
        /// </summary>
        private List<int> UpdateChannelsForArrayIndex(int arrayIndex)
        {
            if (this.selectedSettings != null)
            {
                var selectedIDs = this.selectedSettings.ChannelStateMap.GetSelectedChannelIDs();

                List<int> channels = new List<int>();
                this.ViewModel.AvailableChannels.Clear();

                // add all channels of selectedSettings which are contained in the selected array 
                var hardwareIdsForArray = this.selectedSettings.MeaLayout.GetHardwareIDsForArray(arrayIndex);
                foreach (var selectedId in selectedIDs)
                {
                    if (hardwareIdsForArray.Contains(selectedId))
                    {
                        this.ViewModel.AvailableChannels.Add(selectedId);
                        channels.Add(selectedId);
                    }
                }

                return channels;
            }

            return null;
        }

        /// <summary>
        /// With scroll set, cached data for the window is packed into a packet and sent to the
        /// ports, and shown only if requested. Without scroll it is only shown, and only when a
        /// cache exists and the window starts before the recording ends.
        /// </summary>
        private void UpdateEventDataForChannels(IEnumerable<int> channels, long startTimeInMicroSec, long endTimeInMicroSec, bool updateElectrodeDisplay, bool scroll)
        {
            if (scroll)
            {
                var packets = new Dictionary<int, DataChunk<int>>();
                foreach (var electrode in this.rawDataExplorationCache.GetData(channels, startTimeInMicroSec, endTimeInMicroSec))
                {
                    // Electrodes with no samples in the window are left out of the packet rather
                    // than sent empty.
                    if (electrode.Value.Count == 0)
                    {
                        continue;
                    }
                    // DataChunk needs only the first available timestamp
                    var data = new DataChunk<int>(electrode.Key, startTimeInMicroSec, false, electrode.Value.First().Value);
                    packets[electrode.Key] = data;
                    if (updateElectrodeDisplay)
                    {
                        this.ViewModel.ExplorerDataDisplayVm.AddElectrodeRawData(electrode.Key, electrode.Value);
                    }
                }
                var dataPacket = new RawDataPacket<int>(startTimeInMicroSec, endTimeInMicroSec, packets);

                this.SendElectrodeData(dataPacket, startTimeInMicroSec, endTimeInMicroSec);
            }
            else
            {
                if ((this.rawDataExplorationCache != null) && (startTimeInMicroSec < this.reader.RecordingHdr[0].Duration))
                {
                    foreach (var electrode in this.rawDataExplorationCache.GetData(channels, startTimeInMicroSec, endTimeInMicroSec))
                    {
                        if (updateElectrodeDisplay)
                        {
                            this.ViewModel.ExplorerDataDisplayVm.AddElectrodeRawData(electrode.Key, electrode.Value);
                        }
                    }
                }
            }

            // Auxiliary data is handled the same way for both paths; the auxiliary display is
            // cleared first, so it only ever shows the current window.
            if (this.auxiliaryDataExplorationCache != null)
            {
                var auxChannels = this.selectedAuxiliarySettings.ChannelStateMap.GetSelectedChannelIDs();
                if (startTimeInMicroSec < this.reader.RecordingHdr[0].Duration)
                {
                    var analogValues = this.auxiliaryDataExplorationCache.GetData(auxChannels, startTimeInMicroSec, endTimeInMicroSec);
                    var packets = new Dictionary<int, DataChunk<int>>();
                    foreach (var auxChannel in analogValues)
                    {
                        foreach (var auxData in auxChannel.Value)
                        {
                            var data = new DataChunk<int>(auxChannel.Key, auxData.Key, false, auxData.Value);
                            packets.Add(auxChannel.Key, data);
                        }
                    }
                    if (updateElectrodeDisplay)
                    {
                        this.ViewModel.ExplorerDataDisplayVm.ClearAuxiliaryData();
                        this.ViewModel.ExplorerDataDisplayVm.AddAuxiliaryRawData(packets);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored until a file is open; both begin and interval are in microseconds.
        /// </summary>
        protected override void ExploreInMuSec(long begin, long interval)
        {
            if (this.reader == null)
            {
                return;
            }
            this.UpdateAndSendData(begin, interval);
        }

        /// <summary>
        /// Converts axis seconds to microseconds: 1.5 to 2.5 gives a start of 1500000 and an
        /// interval of 1000000; ignored while no file is open.
        /// </summary>
        public override void Explore(double xAxisMin, double xAxisMax)
        {
            if (this.reader == null)
            {
                return;
            }
            long startTimeInMicroSecs = (long)(xAxisMin * 1e6);
            long interval = (long)((xAxisMax - xAxisMin) * 1e6);
            this.UpdateAndSendData(startTimeInMicroSecs, interval);
        }

        /// <summary>
        /// Load and update data from file
        /// </summary>
        private void UpdateAndSendData(long startTimeInMicroSec, long interval)
        {
            this.SendEventData();
            var selectedChannels = this.UpdateChannelsForArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
            this.UpdateEventDataForChannels(selectedChannels, startTimeInMicroSec, startTimeInMicroSec + interval, false, true);
        }

        /// <summary>
        /// Sends one window to the hardware port in a fixed order: x-axis position, started, data
        /// packet, finished. Nothing is sent while no stream is selected.
        /// </summary>
        private void SendElectrodeData(RawDataPacket<int> data, long startNewData, long endNewData)
        {
            var selectedSettings = this.GetSelectedSettings();
            if (selectedSettings != null)
            {
                var type = this.GetSelectedSettings().StreamID.StreamType;

                // send explorer series
                {
                    ExplorerXAxisPositionEventArgs args = new ExplorerXAxisPositionEventArgs(startNewData, endNewData - startNewData);
                    this.Ports.GetDataOutPort(type).SendEvtExplorerXAxisPosition(args);
                    this.Ports.GetDataOutPort(type).SendEvtExplorerStarted(startNewData);
                }

                DataPacketEventArgs explorerDataPacketArgs = new DataPacketEventArgs(this.GetSelectedSettings().StreamID, data);
                this.Ports.GetDataOutPort(type).SendEvtExplorerDatapacket(explorerDataPacketArgs);
                this.Ports.GetDataOutPort(type).SendEvtExplorerFinished();
            }
        }

        /// <summary>
        /// The tags port is looked up by type and event-channel subtype; if it does not exist,
        /// nothing is sent.
        /// </summary>
        private void SendEventData()
        {
            if ((this.eventsFromFile.Item1 != null) && (this.eventsFromFile.Item2 != Guid.Empty))
            {
                var port = this.Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Tags, NorneMex.Core.Streams.EnStreamSpecificType.EventChannel);
                var args = new EventBundlesFromFileEventArgs(this.eventsFromFile.Item1, this.eventsFromFile.Item2, this.eventsFromFile.Item3);

                port?.SendEvtExplorerEventDataFromFile(args);
            }
        }

        #endregion

        #region Time

        /// <summary>
        /// Positions are in milliseconds: 2000 and 3000 load 2000000 to 3000000 µs, set the explore
        /// interval to 2.0 s with a length of 1.0 s, and pass 2000 unchanged to
        /// SendVideoSynchronization.
        /// </summary>
        public void SetNewXAxisPosition(long leftPos, long rightPos)
        {
            var channels = this.UpdateChannelsForArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);

            this.UpdateEventDataForChannels(channels, leftPos * 1000, rightPos * 1000, true, false);
            this.SetExploreInterval(leftPos / 1000.0, (rightPos - leftPos) / 1000.0);

            this.SendVideoSynchronization(leftPos);
        }


        #endregion

        /// <summary>
        /// Handles the Selected Array changed from UI
        /// </summary>
        public override ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
        {
            var selectedStreamID = this.selectedSettings.StreamID;
            var explorerId = this.ID;

            // Marks this explorer as the source instrument of the stream before its settings are
            // announced to connected instruments.
            selectedStreamID.SetSourceInstrument(explorerId);

            this.RawDataExplorerSettings.SelectedArrayIndex = arrayIndex;
            this.selectedSettings.SelectedArrayIndex = arrayIndex;

            string electrodeArrayName = this.selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);

            string dataFilePath = this.RawDataExplorerSettings.PathToDataFiles;
            string dataFileName = streamSettingsPersistent.GetDataFileName(this.currentDataFileWithoutExtension, electrodeArrayName, null);

            string dataFileNameWithPath = System.IO.Path.Combine(dataFilePath, dataFileName);
            ResultTuple result = this.OpenReader(dataFileNameWithPath);

            if (result.IsOK())
            {
                DataOutPort dataOutPort = Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Hardware);
                // On success the array index is written into the hardware port's settings and a
                // Changed notification is sent, so connected instruments switch arrays too.
                StreamSettingsChangedEventArgs settingsArgs = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.Changed);
                settingsArgs.StreamSettings.SelectedArrayIndex = arrayIndex;
                settingsArgs.SourcePort.SendEvtStreamSettingsChanged(settingsArgs);

                // The button panel is rebuilt for the chosen array alone, so its electrodes are
                // addressed as array 0 within that cut-out layout.
                MeaLayout layout = MeaLayout.GetMeaLayoutForArray(arrayIndex, selectedSettings.MeaLayout);
                var mwSetting = new MultiwellLayoutSettings();
                mwSetting.SelecteArrayColumn = 0;
                mwSetting.SelecteArrayRow = 0;
                mwSetting.SelectedArrayIndex = 0;
                mwSetting.InitButtonStates(layout, ButtonPanelItem.EnMeaButtonState.Selected);

                this.ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(layout, true);

                List<int> ids = layout.GetHardwareIDsForArray(0);
                // all arrays are treated as separate arrays, so channel state map has to be copied with new entry of current 
                var channelStateMap = this.selectedSettings.ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(this.selectedSettings.ChannelStateMap);

                foreach (var id in ids)
                {
                    var electrode = layout.GetElectrodeFromHardwareID(id);
                    this.ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateMap.ChannelIDs[id]);
                }
                this.ViewModel.ExplorerEventsViewModel.DeselectEventsPanel();

                // When called from OpenFile, event data is loaded by OpenFile itself; only a
                // switch made by the user reloads it here.
                if (fromOpenFile == false)
                {
                    this.DisplayEventData(this.currentAbetFile, this.CurrentSmartEventFiles);
                }
            }

            return result;
        }

        /// <summary>
        /// Selecting a button loads that electrode's current window into the display; deselecting
        /// clears it. In both cases the channel state is updated and connected instruments are told
        /// the hardware IDs changed.
        /// </summary>
        public override void HandlePanelButtonClicked(int hwid, bool selected)
        {
            if (selected)
            {
                List<int> channelId = new List<int>();
                channelId.Add(hwid);
                this.InitializeEventDisplayForSelectedChannels(channelId);
            }
            else
            {
                this.ViewModel.ExplorerDataDisplayVm.ClearElectrodeData(hwid);
            }
            // Writes straight into the selected stream's channel state map, so the next replay and
            // window request include or exclude this electrode.
            this.selectedSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Enabled : NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Disabled;
            DataOutPort dataOutPort = Ports.GetDataOutPort(NorneMex.Core.Streams.EnStreamType.Hardware);
            var settingsArgs = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.HardwareIDsChanged);
            settingsArgs.SourcePort.SendEvtStreamSettingsChanged(settingsArgs);
        }

        public ResultTuple StartDataAcquisition()
        {
            // Acquisition here means replaying the opened file through the dispatcher.
            return this.StartRequestingRawData();
        }

        public void StopDataAcquisition()
        {
        }

        public void HandleShutdown()
        {
        }

        public override bool DispatcherIsNull()
        {
            return this.dispatcher == null;
        }

        public override bool ReaderIsNull()
        {
            return this.reader == null;
        }

        /// <summary>
        /// Valid session identifier of the current file, or null; it decides how video files are
        /// found and whether time codes are sent.
        /// </summary>
        private CampdenSessionIdentifier currentSid = null;
        private bool currentFileIsFromCampdenDevice = false;
        /// <summary>
        /// Set from OpenFile; when true the replay takes every electrode in the layout instead of
        /// only the selected array.
        /// </summary>
        private bool currentAllInOneFile = false;

        /// <summary>
        /// Copies all data folders into the settings; the view model is only updated once it
        /// exists, so the call from Initialize updates the settings alone.
        /// </summary>
        public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
        {
            this.RawDataExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;
            this.RawDataExplorerSettings.PathToCampdenAbetFiles = dataPaths.CampdenAbetDataPath;
            this.RawDataExplorerSettings.PathToCampdenVideoFiles = dataPaths.CampdenVideoDataPath;
            this.RawDataExplorerSettings.PathToPanlabSmartEventFiles = dataPaths.PanlabSmartEventsPath;
            this.RawDataExplorerSettings.PathToPanlabVideoFiles = dataPaths.PanlabVideoPath;
            if (this.ViewModel != null)
            {
                this.ViewModel.HandleOptionsChanged(options);
                this.ViewModel.SetDataPath(dataPaths);
            }
        }

        public override string GetOriginalFileName()
        {
            return this.originalFileName;
        }

        /// <summary>
        /// Throws if no dispatcher exists, that is before a file opens or after a failed open.
        /// </summary>
        public void StopDispatcher()
        {
            this.dispatcher.Stop();
        }

        /// <summary>
        /// Announces the video files, then sends an open message on the sync port. With a session
        /// identifier the video path is the session's video folder plus the file name part of its
        /// video filename; without one, the first file of the video list is used.
        /// </summary>
        public override void SendSyncVideoFilename()
        {
            OnEvtSendVideoFilenames(new ExplorerPlugins.Common.ExplorerEvents.ExplorerVideoFilenamesEventArgs(this, this.currentVideoFiles));
            try
            {
                var syncPort = this.SyncPorts.GetSyncOutPort();

                var eventArgs = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.OpenFile);
                var sid = this.currentSid;

                if (null != sid)
                {
                    if (!string.IsNullOrEmpty(this.currentSid.VideoFilename))
                    {
                        // The message is skipped unless the session has both a video filename and
                        // a video folder.
                        if (!string.IsNullOrEmpty(this.currentSid.PathToVideoFiles))
                        {
                            eventArgs.Filename = Path.Combine(this.currentSid.PathToVideoFiles, Path.GetFileName(this.currentSid.VideoFilename));
                            eventArgs.TimeRelative = this.videoSyncNavigator.ExperimentDuration;
                            eventArgs.MessageName = "Sync Video";
                            syncPort.OnEvtOutPortMessage(eventArgs);
                        }
                    }
                }
                else
                {
                    if (null != this.currentVideoFiles && this.currentVideoFiles.Count > 0)
                    {
                        Trace.TraceInformation("Synchronizing to video without ABET file");
                        eventArgs.Filename = this.currentVideoFiles[0];
                        eventArgs.TimeRelative = this.videoSyncNavigator.ExperimentDuration;
                        eventArgs.MessageName = "Sync Video";
                        syncPort.OnEvtOutPortMessage(eventArgs);
                    }
                }
            }
            catch (FileLoadException ex)
            {
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(ex.Message);
            }
        }

        private void SendVideoSynchronization(long timestampInMicroSec)
        {
            var syncPort = this.SyncPorts.GetSyncOutPort();
            // The message carries the time in TimeRelative and no file name; receivers use it to
            // seek the open video.
            var eventArgs = new SyncMessageEventArgs(this.SyncPorts.GetSyncOutPort(), EnSyncMessageAction.SkipToTimestamp);

            eventArgs.Filename = null;
            eventArgs.TimeRelative = timestampInMicroSec;
            // A time code is sent only when the vendor check passes, the file comes from that
            // vendor's device, and the session has an event filename; otherwise -1 is sent. The
            // time-code lookup receives the timestamp scaled by 1000.
            eventArgs.TimeCode = (this.GlobalEnvironment.ThirdPartyVendor.IsCampden() && this.currentFileIsFromCampdenDevice && this.currentSid != null && !string.IsNullOrEmpty(this.currentSid.AbetFilename)) ?
                                 this.videoSyncNavigator.GetNearestTCForTimeStampInMicroSec(timestampInMicroSec * 1000) : -1;
            eventArgs.MessageName = "Sync Video";

            syncPort.OnEvtOutPortMessage(eventArgs);
        }

        /// <summary>
        /// Reacts to sync messages from other plugins: a non-zero time code is converted through
        /// the video time mapper, otherwise TimeRelative is scaled by 1000. SkipToTrigger adds a
        /// video annotation; any other action moves the view to that time.
        /// </summary>
        public override void HandleSyncInportMessage(SyncMessageEventArgs args)
        {
            var timecode = args.TimeCode;
            long timestampRel;
            if (timecode != 0)
            {
                timestampRel = this.videoSyncNavigator.GetTimeStampForTCinMicroSecs(args.TimeCode);
            }
            else
            {
                timestampRel = args.TimeRelative * 1000;
            }

            if (args.SyncMessageAction == EnSyncMessageAction.SkipToTrigger)
            {
                // With no event plot yet, the borders are set to the whole first recording so the
                // new annotation track has a valid range.
                if (this.ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    this.ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    this.ViewModel.ExplorerEventsViewModel.RightBorderTime = this.reader.RecordingHdr[0].Duration;
                }
                AddOrUpdateVideoAnnotation(timestampRel, args.MessageName);
                this.ViewModel.HasTriggerEvents = true;
            }
            else
            {
                int interval = this.ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec;
                    
                // Example: TimeRelative 5000 becomes 5000000 µs here, then 5000 ms as the window
                // start; a negative time is moved to 0.
                timestampRel = timestampRel / 1000; //micro to ms.
                long start = (timestampRel);
                if (start < 0)
                {
                    start = 0;//For skipping to a negative timestamp,but post time zero.
                }
                long endTimeInMilliSec = start + interval;
                this.ViewModel.ExplorerDataDisplayVm.SetXRange(start * 1000,true);
                this.ViewModel.ExplorerDataDisplayVm.ExplorerRangeDisplayViewModel.LeftAnnotationPos = start / 1000.0;
                var channels = this.UpdateChannelsForArrayIndex(this.RawDataExplorerSettings.SelectedArrayIndex);
                // The channel list is null while no stream is selected, in which case only the
                // axis is moved.
                if (channels != null)
                {
                    UpdateEventDataForChannels(channels, start * 1000, endTimeInMilliSec * 1000, true, false);
                }
            }
        }

        /// <summary>
        /// Inserts an annotation after all existing ones with the same or an earlier time and saves
        /// all annotations. Inserting at 3 into 1, 3, 3, 5 places it at index 3, after both 3s.
        /// </summary>
        private async void AddOrUpdateVideoAnnotation(long timeRelative, string annotation)
        {
            var eventPlotData = this.GetVideoAnnotationEventPlotData();

            // insert new annotation at correct time
            var newCoordinate = new EventCoordinateAnnotation(timeRelative, timeRelative, annotation);
            int i = 0;
            for (; i < eventPlotData.EventCoordinatesList.Count; i++)
            {
                if (eventPlotData.EventCoordinatesList[i].X1 > timeRelative)
                {
                    break;
                }
            }
            eventPlotData.EventCoordinatesList.Insert(i, newCoordinate);
            UpdateVideoAnnotationTimestamps(eventPlotData);

            bool success = false;
            string filename = this.RawDataExplorerSettings.PathToAnnotationFile;

            // On a write error the user is asked for a new location and the write is retried; an
            // empty answer stops the loop, leaving the annotation only in memory and the
            // annotation path empty.
            while (!success)
            {
                var exportList = ConvertEventCoordinatesToVideoAnnotations(eventPlotData);
                // The file is tagged with the GUID from the dispatcher's file header, so a
                // dispatcher must exist when an annotation arrives.
                var msraResult = await AnnotationFileHandling.WriteAsync(filename, this.dispatcher.FileHeader.Guid, exportList);
                success = msraResult.IsOK();

                if (!success)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("An error occurred while writing the video annotation file.\r\n\r\nPlease select new location for annotation file.");
                    filename = this.ViewModel.SaveAnnotationFile(this.RawDataExplorerSettings.PathToAnnotationFile);
                    this.RawDataExplorerSettings.PathToAnnotationFile = filename;
                    if (string.IsNullOrEmpty(filename))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates are truncated to whole numbers of time units when written; every item in the
        /// list must be an annotation coordinate, or the cast in the foreach throws.
        /// </summary>
        private static List<VideoAnnotation> ConvertEventCoordinatesToVideoAnnotations(EventPlotData eventPlotData)
        {
            var videoAnnotations = new List<VideoAnnotation>();
            foreach (EventCoordinateAnnotation coordinate in eventPlotData.EventCoordinatesList)
            {
                videoAnnotations.Add(new VideoAnnotation((long)coordinate.X1, (long)coordinate.X2, coordinate.Annotation));
            }
            return videoAnnotations;
        }

        /// <summary>
        /// Clears the track in place rather than removing it, then triggers a display refresh.
        /// </summary>
        private void ClearVideoAnnotations()
        {
            var annotationPlotData = this.ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(b => b.EventName.Equals("Video Annotations"));
            if (annotationPlotData != null)
            {
                annotationPlotData.EventCoordinatesList.Clear();
                UpdateVideoAnnotationTimestamps(annotationPlotData);
            }
        }

        /// <summary>
        /// Returns the annotation track, creating it at the end of the event plot list with the
        /// list's current borders if there is none yet.
        /// </summary>
        private EventPlotData GetVideoAnnotationEventPlotData()
        {
            var annotationPlotData = this.ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(b => b.EventName.Equals("Video Annotations"));
            if (annotationPlotData == null)
            {
                annotationPlotData = new EventPlotData(this.ViewModel.ExplorerEventsViewModel.EventPlotItems.Count, "Video Annotations",
                    new List<EventCoordinate>(), System.Guid.Empty)
                {
                    LeftBorderTime = this.ViewModel.ExplorerEventsViewModel.LeftBorderTime,
                    RightBorderTime = this.ViewModel.ExplorerEventsViewModel.RightBorderTime
                };
                this.ViewModel.ExplorerEventsViewModel.EventPlotItems.Add(annotationPlotData);
            }
            return annotationPlotData;
        }

        /// <summary>
        /// Loads annotations asynchronously; when reading fails, the track is left as it was. A
        /// successful read replaces the track's contents and enables the trigger-event view.
        /// </summary>
        private async void ReadAnnotationsFromFile(string fileName)
        {
            var msraResult = await AnnotationFileHandling.ReadAsync(fileName);
            if (msraResult.Item1.IsOK())
            {
                List<EventCoordinate> newList = CreateEventCoordinatesFromVideoAnnotation(msraResult.Item2);
                // make sure annotations are sorted (hopefully they are anyway)
                newList.Sort(new EventCoordinateComparer());
                // With no event plot yet, the borders span the whole first recording; this uses
                // the reader, so a data file must be open.
                if (this.ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    this.ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    this.ViewModel.ExplorerEventsViewModel.RightBorderTime = this.reader.RecordingHdr[0].Duration;
                }
                var plotData = GetVideoAnnotationEventPlotData();
                plotData.EventCoordinatesList = newList;
                UpdateVideoAnnotationTimestamps(plotData);

                this.ViewModel.HasTriggerEvents = true;
            }
        }

        /// <summary>
        /// Converts each annotation into an event coordinate that keeps its start, end and text.
        /// </summary>
        private static List<EventCoordinate> CreateEventCoordinatesFromVideoAnnotation(List<VideoAnnotation> checkPointList)
        {
            List<EventCoordinate> eventCoordinateList = new List<EventCoordinate>();
            foreach (VideoAnnotation checkpoint in checkPointList)
            {
                eventCoordinateList.Add(new EventCoordinateAnnotation(checkpoint.From, checkpoint.To, checkpoint.Annotation));
            }
            return (eventCoordinateList);
        }

        private static void UpdateVideoAnnotationTimestamps(EventPlotData plotData)
        {
            // HINT: this triggers the notification for the event display - not nice, please find better solution
            plotData.LeftBorderTime += 1;
            plotData.LeftBorderTime -= 1;
        }

        /// <summary>
        /// Plain, triggered and raster exports read from the reader with the selected settings;
        /// event-timestamp export writes the current event plot items. Nothing is exported while no
        /// stream is selected, and only IOException is reported to the user.
        /// </summary>
        public void Export(ExplorerExportEventArgs explorerExportEventArgs)
        {
            if (this.selectedSettings != null)
            {
                try
                {
                    switch (explorerExportEventArgs.ExportMethod)
                    {
                        case EnExportMethod.Plain:
                        case EnExportMethod.Triggered:
                        case EnExportMethod.Raster:
                            EventRelatedExport.Export(this.reader, explorerExportEventArgs, this.selectedSettings);
                            break;

                        case EnExportMethod.EventTimestamps:
                            EventRelatedExport.ExportEvents(explorerExportEventArgs.FileName, this.ViewModel.ExplorerEventsViewModel.EventPlotItems.ToList());
                            break;
                    }
                }
                catch (IOException ex)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("Export failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Selecting a panel adds that event's data to the data display; deselecting clears all
        /// event data, not only the deselected event.
        /// </summary>
        public override void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems)
        {
            if (args.Selected)
            {
                this.ViewModel.ExplorerDataDisplayVm.AddEventData(args.EventName, eventPlotItems);
            }
            else
            {
                this.ViewModel.ExplorerDataDisplayVm.ClearEventData();
            }
        }

        /// <summary>
        /// Callback from the exploration cache, used to push further resampled points into the
        /// range display.
        /// </summary>
        private void DisplayRangeData(int channel, List<ResampleMinMaxPoint<int>[]> resampledData)
        {
            this.ViewModel.ExplorerDataDisplayVm.AddRangeDisplayData(resampledData);
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke from HandleDispatcherState.
        /// </summary>
        void HandleDispatcherFinished()
        {
            this.ViewModel.IsAnalysisNotRunning = true;
        }
    }
}
