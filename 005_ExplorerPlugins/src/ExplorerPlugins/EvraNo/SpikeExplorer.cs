/*
 * Plays back recorded spike timestamps and spike cutouts from a raw data file. It serves both as
 * an interactive explorer view and as a data source that streams the recording to connected
 * instruments. OpenFile loads the persisted stream settings, picks the cutout and timestamp
 * streams, rebuilds the data out ports and opens a Reader plus exploration caches for the selected
 * array. Navigation methods query those caches for a time window and either draw the result or
 * send it through the ports, while StartDataAcquisition runs a Dispatcher over the whole recording
 * whose callbacks forward blocks to the ports. When a file holds cutouts but no timestamp stream,
 * a virtual timestamp stream is derived from the cutouts. Video sync messages, annotation files
 * and export share the same settings and reader state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using CampdenDataHandling;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.Common.VideoSyncToTimeMapper;
using ExplorerPlugins.EvraNo.Export;
using BranelorDisplayControls.EventExplorerDisplay;
using BranelorDisplayControls.SpikeDisplay;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using CyriVan;
using TorlaNia;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using CaldaNor;
using WpfTools;

namespace ExplorerPlugins.EvraNo
{
	[BranelorExtensionMetadata(UniqueName = "SpikeExplorer", Description = "Spike timestamp and cutout Explorer",
												DisplayName = "Spike Explorer", DeviceCategory = "DataSource", PaletteCategory = "Data Sources",
												Guid = "18FD89A3-1316-49A7-ABDC-F226CE643F5D", OperationMode = "Analyzer", VersionMajor = 1,
												VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public",
												StatusTag = "Standard", Cardinality = "Single", BundleName = "NorroRo",
												Author = "Sample Devices Ltd", Copyright = "(c) 2014-2016 Sample Devices Ltd. All rights reserved.",
												Url = "http://www.sampledevices.example", IconImagePath = "Resources/Images/EvraNoIcon.png")]
	public class SpikeExplorer : ExplorerWithEvents, IDataAcquisition
	{
		#region Events

		#region ISolnenorSuiteInstrument events
		/// called by the plugin to announce the StartDataProcessing and the dispatcher parameter
		public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;
		#endregion

		#region dispatcher events
		/// <summary>
		/// Raised after each dispatcher timestamp block has been sent to the ports, with the
		/// block's start and stop time and its channel count; also raised for timestamps derived
		/// from cutout blocks.
		/// </summary>
		public event Action<DispatcherSpikeDataEventArgs> EvtDispatcherTimeStamp;
		/// <summary>
		/// Raised after each dispatcher cutout block has been sent to the ports, with the block's
		/// time span and channel count.
		/// </summary>
		public event Action<DispatcherSpikeDataEventArgs> EvtDispatcherCutout;
		/// <summary>
		/// Raised when the dispatcher reports the Finished state; the view model's analysis flag is
		/// reset only when at least one handler is attached.
		/// </summary>
		public event Action EvtDispatcherFinished;
		#endregion

		#endregion

		#region Fields

		/// <summary>
		/// Number of samples requested for the whole-recording histogram that LoadPreview draws.
		/// </summary>
		private const int PreviewSampleNumber = 1000;
		/// <summary>
		/// Timestamp query source for the open file; for files with cutouts but no timestamp stream
		/// it refers to the same object as the cutout cache, so timestamps are then read from the
		/// cutouts.
		/// </summary>
		private ITimestampExplorationCache spikeTimestampExplorationCache;
		/// <summary>
		/// Cutout query source, recreated by OpenReaderFile whenever cutout settings exist.
		/// </summary>
		private ISegmentExplorationCache<int> spikeCutoutExplorationCache;
		/// <summary>
		/// Lets OpenReaderFile cancel a preview query still running for the previously opened file
		/// or array.
		/// </summary>
		private CancellationTokenSource previewRenderTaskCancellationTokenSource;
		private string originalFileName;
		private StreamSettings selectedTimestampSettings = null;
		private SampledDataStreamSettings selectedCutoutSettings = null;
		/// <summary>
		/// Timestamp stream built from the cutout stream when the file has no real timestamp
		/// stream; it is non-null only while selectedTimestampSettings is null, so the two never
		/// compete for the single timestamp port.
		/// </summary>
		private StreamSettings virtualSelectedTimestampSettings = null;
		private string currentDataFileWithoutExtension;
		private CampdenSessionIdentifier currentSid = null;
		private bool currentFileIsFromCampdenDevice = false;
		/// <summary>
		/// When set, StartDispatcher takes every available electrode of the layout instead of only
		/// the electrodes of the current array.
		/// </summary>
		private bool currentAllInOneFile = false;

		#endregion

		#region Properties

		private SpikeExplorerViewModel ViewModel
		{
			get { return (SpikeExplorerViewModel)explorerWithEventsViewModel; }
		}

		public SpikeExplorerSettings SpikeExplorerSettings
		{
			get { return (SpikeExplorerSettings)Settings; }
			private set { Settings = value; }
		}
		/// <summary>
		/// True also when only cutouts exist, because timestamps can then be taken from the
		/// cutouts.
		/// </summary>
		public bool HasTimestampData
		{
			get { return selectedTimestampSettings != null || selectedCutoutSettings != null; }
		}

		public bool HasCutoutData
		{
			get { return selectedCutoutSettings != null; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Creates placeholder cutout and timestamp ports and a sync port so the instrument can be
		/// wired before any file is opened; DisplaySelectedStreamData later replaces the data ports
		/// with ports built from the file's settings.
		/// </summary>
		public SpikeExplorer()
		{
			Settings = new SpikeExplorerSettings();

			selectedCutoutSettings = new SampledDataStreamSettings(EnStreamType.Sampled16BitData, EnStreamSpecificType.CutoutStream,
					"Spike Cutouts", false)
			{
				InfoStream = new InfoStreamSegment()
			};
			AddDataOutPort(selectedCutoutSettings);

			selectedTimestampSettings = new StreamSettings(EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestampStream,
					"Spike Timestamps", false)
			{
				InfoStream = new InfoStreamTimeStamp()
			};
			AddDataOutPort(selectedTimestampSettings);

			var syncChannelSettings = new SyncChannelSettings();
			AddSyncOutPort(syncChannelSettings);

			videoSyncNavigator = new VideoSyncToTimeMapper();
		}

		/// <summary>
		/// SetDataPath runs before the view model is assigned here, so its view model branch only
		/// takes effect if a view model already exists; the paths themselves are stored in the
		/// settings either way.
		/// </summary>
		public void Initialize(string pathToConfigFiles, OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options, string dataFileToOpen,
			string userCfgPath, bool applicationSettingsEventDisplayShowEmptyEventChannels, string recorderDataFilePath)
		{
			SetDataPath(dataPaths, options);
			SpikeExplorerSettings.PathToConfigFiles = pathToConfigFiles;
			SpikeExplorerSettings.PathToUserConfig = userCfgPath;

			explorerWithEventsViewModel = new SpikeExplorerViewModel(this, options, recorderDataFilePath);

			explorerWithEventsViewModel = new SpikeExplorerViewModel(this, options, recorderDataFilePath);
			eventDisplayShowEmptyEventChannels = applicationSettingsEventDisplayShowEmptyEventChannels;

		}

		protected override void HandleUserDefinedInstrumentNameChanged()
		{
			ViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
		}

		/// <summary>
		/// Ports are looked up by stream type, so only one data out port per type can be addressed;
		/// callers remove the old port of a type before adding a new one.
		/// </summary>
		private void AddDataOutPort(StreamSettings settings)
		{
			Ports.AddDataOutPort(this, EnPortMultiplicity.m_n, settings);
			settings.SetOwnPort(Ports.GetDataOutPort(settings.StreamID.StreamType));
			settings.SetOriginPort(Ports.GetDataOutPort(settings.StreamID.StreamType));
		}

		private void AddSyncOutPort(SyncChannelSettings syncChannelSettings)
		{
			SyncPorts.AddSyncOutPort(this, syncChannelSettings, SyncPort.EnSyncChannelType.Transmitter, SyncPort.EnSyncPortType.General);
			syncChannelSettings.SetOwnPort(SyncPorts.GetSyncOutPort(syncChannelSettings));
		}

		private void RemoveDataOutPort(EnStreamType type)
		{
			DataOutPort dataOutPort = Ports.GetDataOutPort(type);
			Ports.RemoveDataOutPort(dataOutPort);
		}
		#endregion

		/// <summary>
		/// Stores the file context, closes any synced video and loads the selected streams; event
		/// data, video sync and annotations are only loaded when that succeeds. Returns the stream
		/// result and the event result, the latter null when stream loading failed. An invalid
		/// session identifier is discarded, so video sync then uses the plain video file list.
		/// </summary>
		public Tuple<ResultTuple, ResultTuple> OpenFile(string dataFileWithoutExtension, CampdenSessionIdentifier sid, string abetFile, string annotationFile, List<string> videoFiles,
			StreamID selectedStreamIDCutouts, StreamID selectedStreamIDTimestamps, int selectedArrayIndex, bool fileIsFromCampdenDevice, PanlabSmartEventFiles smartEventFiles, bool allInOneFile)
		{
			currentDataFileWithoutExtension = dataFileWithoutExtension;
			if (sid != null && sid.IsValid)
			{
				currentSid = sid;
			}
			else
			{
				currentSid = null;
			}
			currentVideoFiles = videoFiles;
			SpikeExplorerSettings.SelectedArrayIndex = selectedArrayIndex;
			currentFileIsFromCampdenDevice = fileIsFromCampdenDevice;
			currentAllInOneFile = allInOneFile;
			SendSyncVideoClose();

			ResultTuple ret = DisplaySelectedStreamData(true, selectedStreamIDCutouts, selectedStreamIDTimestamps);
			ResultTuple eventsRet = null;
			if (ret.IsOK())
			{
				ViewModel?.HandleFileOpened(GetOriginalDeviceID().IsW2100Device() || GetOriginalDeviceID().IsMe2100Device());
				currentAbetFile = abetFile;
				eventsRet = DisplayEventData(abetFile, smartEventFiles);
				if ( GetSelectedSettings() != null )
				{
					// Because && binds tighter than ||, a valid session alone is enough to send
					// the video file name, as is at least one video file.
					if (currentSid != null || currentVideoFiles != null && currentVideoFiles.Count >= 1)
					{
						SendSyncVideoFilename();
					}
					ClearVideoAnnotationPanel();
					// A valid annotation file is read in the background; otherwise the data file
					// name plus ".msra" becomes the target for annotations written later.
					if (AnnotationFileHandling.IsValidAnnotationFile(annotationFile))
					{
						SpikeExplorerSettings.PathToAnnotationFile = annotationFile;
						ReadAnnotationFileAsync(SpikeExplorerSettings.PathToAnnotationFile);
					}
					else
					{
						SpikeExplorerSettings.PathToAnnotationFile = currentDataFileWithoutExtension + ".msra";
					}
				}
			}
			return Tuple.Create(ret, eventsRet);
		}

		/// <summary>
		/// Reads the persisted stream settings, picks the cutout and timestamp streams by ID,
		/// rebuilds the ports and the electrode button panel, then opens the data. Multiwell and
		/// multi-linear recordings go through HandleSelectedArrayChanged, which opens the selected
		/// array's file; other recordings open a single data file. Instruments are disconnected
		/// before the ports change and reconnected once the file is open. A settings file that
		/// cannot be loaded shows an error and returns the failing result.
		/// </summary>
		public ResultTuple DisplaySelectedStreamData( bool fromOpenFile, StreamID selectedStreamIDCutouts, StreamID selectedStreamIDTimestamps )
		{
			var settingsFileHandler = new SettingsFileHandler(SpikeExplorerSettings.PathToDataFiles, SpikeExplorerSettings.PathToConfigFiles);
			settingsFileHandler.GetOriginalFileName(currentDataFileWithoutExtension, out originalFileName);

			var ret = settingsFileHandler.OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent);
			if (ret.IsOK())
			{
				ViewModel.HasTriggerEvents = streamSettingsPersistent.HasTriggerEvents();
				selectedCutoutSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedStreamIDCutouts);
				selectedTimestampSettings = streamSettingsPersistent.GetTimestampSettings(selectedStreamIDTimestamps);
				// With cutouts but no timestamp stream a virtual timestamp stream is created; in
				// every other case an earlier virtual stream is dropped.
				if (selectedCutoutSettings != null && selectedTimestampSettings == null)
				{
					CreateVirtualTimestampSettings();
				}
				else
				{
					virtualSelectedTimestampSettings = null;
				}
				// For multi-linear recordings each present stream gets a multi-linear layout,
				// unless its layout is a W2100 multiwell layout.
				if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && selectedTimestampSettings != null
					&& !selectedTimestampSettings.MeaLayout.IsW2100Multiwell)
				{
					selectedTimestampSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true,
						selectedTimestampSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless",
						"Timestamps", "Linear", 8, true);
				}
				if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && selectedCutoutSettings != null
					&& !selectedCutoutSettings.MeaLayout.IsW2100Multiwell)
				{
					selectedCutoutSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true,
						selectedCutoutSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless",
						"Cutouts", "Linear", 8, true);
				}
				if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && virtualSelectedTimestampSettings != null
					&& !virtualSelectedTimestampSettings.MeaLayout.IsW2100Multiwell)
				{
					virtualSelectedTimestampSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true,
						virtualSelectedTimestampSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless",
						"VirtualTimestamps", "Linear", 8, true);
				}

				// Ports are swapped while instruments are disconnected; old ports are removed by
				// type so that AddDataOutPort can find the new ones.
				OnEvtDisconnectInstrumentsFromExplorer();
				if (Ports.GetDataOutPort(EnStreamType.Sampled16BitData) != null)
				{
					RemoveDataOutPort(EnStreamType.Sampled16BitData);
				}
				if (Ports.GetDataOutPort(EnStreamType.Timestamps) != null)
				{
					RemoveDataOutPort(EnStreamType.Timestamps);
				}
				if (selectedCutoutSettings != null)
				{
					AddDataOutPort(selectedCutoutSettings);
				}
				if (selectedTimestampSettings != null)
				{
					AddDataOutPort(selectedTimestampSettings);
				}
				if (virtualSelectedTimestampSettings != null)
				{
					AddDataOutPort(virtualSelectedTimestampSettings);
				}

				ViewModel.AvailableTriggerEventStreams.Clear();

				ViewModel.AllowHeadstageSelection = streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() || streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell;
				// For W2100 multiwell files each array is offered by name and index; on SCU
				// devices only arrays whose name passes the Me2100HeadstageSetting serial number
				// check are listed. The current array index is preselected.
				if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell)
				{
					var serialNumbers = new List<Tuple<string, int>>();
					for (var i = 0; i < GetSelectedSettings().MeaLayout.MultiWellInfo.NumberOfArrays; i++)
					{
						if (GetOriginalDeviceID().IsScuDevice())
						{
							if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(GetSelectedSettings().MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[i].ArrayName))
							{
								serialNumbers.Add(Tuple.Create(GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(i), i));
							}
						}
						else
						{
							serialNumbers.Add(Tuple.Create(GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(i), i));
						}
					}
					var firstItem = Tuple.Create(GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex);
					ViewModel.InitMultiLinearSerialNumbers(serialNumbers, firstItem);
				}
				else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
				{
					// Multi-linear files list their serial numbers with indices counting up from
					// 0, and the first one is preselected.
					var serialNumbers = new List<Tuple<string, int>>();
					var values = GetSelectedSettings().MeaLayout.GetSerialNumbers();
					var count = 0;
					foreach (var value in values)
					{
						serialNumbers.Add(Tuple.Create(value, count));
						count++;
					}
					var firstItem = serialNumbers.First();
					ViewModel.InitMultiLinearSerialNumbers(serialNumbers, firstItem);
				}

				// Button states are taken from a copy of the selected stream's channel map.
				ChannelStateMap totalSelection = GetSelectedSettings().ChannelStateMap.Copy();
				totalSelection.GenerateMapWithSelection(GetSelectedSettings().ChannelStateMap);

				// A single-array layout shows all its electrodes, except for multi-linear files,
				// which leave the panel unchanged here. A layout with several arrays shows only
				// the selected array, remapped to array 0 of its own layout, with the 6-well or
				// 9-well selector matching MultiwellType.
				if (GetSelectedSettings().MeaLayout.GetNumberOfArrays() == 1)
				{
					if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
					{
						ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
						ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
						ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
						ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(GetSelectedSettings().MeaLayout, true);
						foreach (var channelStateMapping in totalSelection.ChannelIDs)
						{
							var meaElectrode = GetSelectedSettings().MeaLayout.GetElectrodeFromHardwareID(channelStateMapping.Key);
							ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(meaElectrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)channelStateMapping.Value);
						}
					}
				}
				else
				{
					ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
					ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6;
					ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9;
					var meaLayout = MeaLayout.GetMeaLayoutForArray(SpikeExplorerSettings.SelectedArrayIndex, GetSelectedSettings().MeaLayout);
					var settings = new MultiwellLayoutSettings
					{
						SelecteArrayColumn = 0,
						SelecteArrayRow = 0,
						SelectedArrayIndex = 0
					};
					settings.InitButtonStates(meaLayout, ButtonPanelItem.EnMeaButtonState.Disabled);
					ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(meaLayout, true);
					ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(SpikeExplorerSettings.SelectedArrayIndex);
					ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(SpikeExplorerSettings.SelectedArrayIndex);
					var hwIDs = meaLayout.GetHardwareIDsForArray(0).ToList();
					foreach (var hwID in hwIDs)
					{
						var electrode = meaLayout.GetElectrodeFromHardwareID(hwID);
						ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)totalSelection.ChannelIDs[hwID]);
					}
				}
				ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;

				// Refreshes AvailableChannels for the selected array before any data is read.
				HandleArrayChanged(SpikeExplorerSettings.SelectedArrayIndex);

				// A fresh open starts the view at time 0; the zoom range is given in seconds, so a
				// 1000 ms interval becomes 0 to 1.0.
				if (fromOpenFile)
				{
					ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec = 0;
					ViewModel.SpikeExplorerDisplayVm.SpikeTsZoomDisplayViewModel.SetXAxisRange(ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec / 1000d, (ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec + ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec) / 1000d);
				}
				if (selectedTimestampSettings != null)
				{
					selectedTimestampSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
				}
				if (selectedCutoutSettings != null)
				{
					selectedCutoutSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
				}
				if (virtualSelectedTimestampSettings != null)
				{
					virtualSelectedTimestampSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
				}

				// For multiwell and multi-linear files the opened and reconnect events fire before
				// the array file is opened; for single files they fire only after the reader
				// opened successfully.
				if (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 || streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
				{
					OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
					OnEvtReconnectInstrumentsToExplorer();

					ret = HandleSelectedArrayChanged(fromOpenFile, SpikeExplorerSettings.SelectedArrayIndex);
				}
				else
				{
					string dataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, null, null);
					string fileToOpen = Path.Combine(SpikeExplorerSettings.PathToDataFiles, dataFileName);
					ret = OpenReaderFile(fileToOpen);
					if (ret.IsOK())
					{
						OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
						OnEvtReconnectInstrumentsToExplorer();
					}
				}
			}
			else
			{
				StandardMessageBoxes.DisplayStandardErrorMessage("Could not load settings file " + currentDataFileWithoutExtension + ": " + ret.Message);
			}
			return ret;
		}

		/// <summary>
		/// Builds timestamp stream settings that mirror the cutout stream's device, layouts, array
		/// index and channel map and take its source instrument, so consumers get a timestamp
		/// stream from a file that only holds cutouts. Each cutout entity becomes a timestamp
		/// entity with the same group ID, ID and source channels, labelled after its first source
		/// channel, with a unit of seconds scaled by 10^-6, that is microseconds.
		/// </summary>
		private void CreateVirtualTimestampSettings()
		{
			virtualSelectedTimestampSettings = new StreamSettings(EnStreamType.Timestamps,
				EnStreamSpecificType.SpikeTimestampStream, 
				"Spike Timestamps", selectedCutoutSettings.OriginPortID)
			{
				DeviceID = selectedCutoutSettings.DeviceID,
				DisplayMeaLayout = selectedCutoutSettings.DisplayMeaLayout,
				DoesNotSendProgress = selectedCutoutSettings.DoesNotSendProgress,
				MeaLayout = selectedCutoutSettings.MeaLayout,
				SelectedArrayIndex = selectedCutoutSettings.SelectedArrayIndex,
				ChannelStateMap = selectedCutoutSettings.ChannelStateMap,
				CascadedMeaLayout = selectedCutoutSettings.CascadedMeaLayout
			};
			StreamID streamID = virtualSelectedTimestampSettings.StreamID;
			InstrumentIdentifier instrumentIdentifier = selectedCutoutSettings.StreamID.SourceInstrumentID;
			streamID.SetSourceInstrument(instrumentIdentifier);
			var infoStreamSegment = (InfoStreamSegment)selectedCutoutSettings.InfoStream;
			virtualSelectedTimestampSettings.InfoStream = new InfoStreamTimeStamp()
			{
				DataSubType = enTimeStampSubType.Spike,
				SourceStream = infoStreamSegment.SourceStream,
				Stream = virtualSelectedTimestampSettings.StreamID.Guid,
				StreamType = enStreamType.TimeStamp
			};
			SetInfoStreamLabel(virtualSelectedTimestampSettings);
			foreach (InfoSegment infoSegment in infoStreamSegment.Entities)
			{
				InfoTimeStamp item = new InfoTimeStamp
				{
					GroupID = infoSegment.GroupID,
					ID = infoSegment.ID,
					SourceChannels = infoSegment.SourceChannels,
					Label = infoSegment.SourceChannels.Values.First().Label, 
					Unit = new Unit(enUnit.s, -6)
				};
				((InfoStreamTimeStamp)virtualSelectedTimestampSettings.InfoStream).Entities.Add(item);
			}
		}

		/// <summary>
		/// Opens the reader, the exploration caches and the dispatcher for one data file, then
		/// resets the display, starts the preview and draws the current window. Nothing is opened
		/// when the selected array has no selected channels, and the result is still OK in that
		/// case. An exception or a missing channel clears reader and dispatcher, so ReaderIsNull
		/// and DispatcherIsNull report it, and the fail result carries the message.
		/// </summary>
		private ResultTuple OpenReaderFile(string fileToOpen)
		{
			ResultTuple ret = ResultTuple.CreateOkTuple();
			var ids = HandleArrayChanged(SpikeExplorerSettings.SelectedArrayIndex);
			if (ids.Count > 0)
			{
				reader = new Reader();
				// Stops a preview still running for the previous file before LoadPreview creates a
				// new token source.
				previewRenderTaskCancellationTokenSource?.Cancel();
				try
				{
					reader.FileOpen(fileToOpen);
					if (selectedCutoutSettings != null)
					{
						spikeCutoutExplorationCache = new SegmentExplorationCache<int>(reader, fileToOpen, selectedCutoutSettings.StreamID.Guid);
					}
					if (selectedTimestampSettings != null)
					{
						spikeTimestampExplorationCache = new TimestampExplorationCache(reader, fileToOpen, selectedTimestampSettings.StreamID.Guid);
					}
					else if (spikeCutoutExplorationCache != null)
					{
						spikeTimestampExplorationCache = spikeCutoutExplorationCache;
					}
					dispatcher = new Dispatcher { FileMagic = "SOLNENOR_SUITE" };
					dispatcher.EvtTimestamp += DispatcherOnEvtTimestamp;
					dispatcher.EvtSegments += DispatcherOnEvtSegments;
					dispatcher.EvtStreamFinished += DispatcherOnEvtStreamFinished;
					dispatcher.EvtState += DispatcherOnEvtState;
					dispatcher.FileOpen(fileToOpen);
					if (selectedCutoutSettings != null)
					{
						// The display layout comes from the cutout settings when present, else
						// from the timestamp settings.
						ViewModel.SetLayout(selectedCutoutSettings.MeaLayout.GetDisplayElectrodeArrayLayout(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex);
					}
					else if (selectedTimestampSettings != null)
					{
						ViewModel.SetLayout(selectedTimestampSettings.MeaLayout.GetDisplayElectrodeArrayLayout(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex);
					}
					ViewModel.SpikeExplorerDisplayVm.ClearAllData();
					ViewModel.SpikeExplorerDisplayVm.ResetFocusedChannel();
					LoadPreview();
					SetElectrodeSettings();
					try
					{
						ExploreSelectedChannelIds(ids, false);
					}
					catch (ChannelNotFoundException e)
					{
						reader = null;
						dispatcher = null;
						ret = ResultTuple.CreateFailTuple(e.Message);
					}
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message);
					reader = null;
					dispatcher = null;
					ret = ResultTuple.CreateFailTuple(e.Message);
				}
			}
			return ret;
		}

		/// <summary>
		/// Sends a stop packet on the port of the stream that finished. When cutouts finish and
		/// there is no real timestamp stream, the virtual timestamp stream is stopped too, since it
		/// only receives data derived from cutout blocks.
		/// </summary>
		private void DispatcherOnEvtStreamFinished(Guid guid)
		{
			if (selectedTimestampSettings?.StreamID.Guid == guid)
			{
				Ports.GetDataOutPort(selectedTimestampSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(selectedTimestampSettings.StreamID));
			}
			if (selectedCutoutSettings?.StreamID.Guid == guid)
			{
				Ports.GetDataOutPort(selectedCutoutSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(selectedCutoutSettings.StreamID));
				if (selectedTimestampSettings == null)
				{
					Ports.GetDataOutPort(virtualSelectedTimestampSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(virtualSelectedTimestampSettings.StreamID));
				}
			}
		}

		/// <summary>
		/// Forwards a dispatcher timestamp block to the timestamp port, reporting progress at the
		/// block's stop time.
		/// </summary>
		private void DispatcherOnEvtTimestamp(Guid guid, long recFileStartTime, long recFileStopTime, Dictionary<int, DataTimeStamp> data)
		{
			if (selectedTimestampSettings.StreamID != null)
			{
				DispatchEvent(selectedTimestampSettings.StreamID, recFileStopTime, data);
				var args = new DispatcherSpikeDataEventArgs(recFileStartTime, recFileStopTime, data.Count);
				EvtDispatcherTimeStamp?.Invoke(args);
			}
		}

		/// <summary>
		/// Forwards a cutout block to the cutout port and, when the file has no timestamp stream,
		/// also turns it into timestamps for the virtual stream.
		/// </summary>
		private void DispatcherOnEvtSegments(Guid guid, long recFileStartTime, long recFileStopTime, Dictionary<int, List<DataSegment<int>>> data)
		{
			if (selectedCutoutSettings.StreamID != null)
			{
				DispatchEvent(selectedCutoutSettings.StreamID, recFileStartTime, recFileStopTime, data);
				var args = new DispatcherSpikeDataEventArgs(recFileStartTime, recFileStopTime, data.Count);
				EvtDispatcherCutout?.Invoke(args);
			}
			if (selectedTimestampSettings == null)
			{
				// Create timestamp event for visualization.
				var timestampData = new Dictionary<int, DataTimeStamp>();
				// Each channel's segments become one DataTimeStamp: its ID is the first segment's
				// SegmentID, each timestamp keeps its segment's time and tag, and the last
				// segment's Last value is passed along. Example: segments at 100 and 250 with tags
				// 1 and 2 give timestamps (100, 1) and (250, 2).
				foreach (KeyValuePair<int, List<DataSegment<int>>> kv in data)
				{
					var segments = kv.Value;
					var tsList = segments.Select(segment => new TimeStamp(segment.TimeStamp, segment.Tag)).ToArray();
					var timestamps = new DataTimeStamp(segments.First().SegmentID, recFileStartTime, recFileStopTime, segments.Last().Last, tsList);
					timestampData.Add(kv.Key, timestamps);
				}
				DispatchEvent(virtualSelectedTimestampSettings.StreamID, recFileStopTime, timestampData);
				var args = new DispatcherSpikeDataEventArgs(recFileStartTime, recFileStopTime, timestampData.Count);
				EvtDispatcherTimeStamp?.Invoke(args);
			}
		}

		/// <summary>
		/// The view model flag is set through UI.Dispatcher.BeginInvoke, so the change happens on
		/// the UI thread.
		/// </summary>
		private void DispatcherOnEvtState(object sender, DispatcherBase.StateEventArgs stateEventArgs)
		{
			if (stateEventArgs.State == DispatcherBase.enState.Finished)
			{
				if (EvtDispatcherFinished != null)
				{
					EvtDispatcherFinished();
					UI.Dispatcher.BeginInvoke(new Action(HandleAnalysisFinished));
				}
			}
		}

		private void HandleAnalysisFinished()
		{
			ViewModel.IsAnalysisNotRunning = true;
		}

		/// <summary>
		/// Sends a first-data event, then each channel's timestamps, then a progress event for the
		/// block. The first-data time starts at long.MaxValue and is replaced by a channel's first
		/// timestamp whenever that channel holds any timestamp below the current value. With all
		/// channels empty no first-data event is sent. Example: channels [500, 600] and [300] give
		/// 500 after the first channel and 300 after the second.
		/// </summary>
		private void DispatchEvent(StreamID streamId, long eventTimestamp, Dictionary<int, DataTimeStamp> data)
		{
			long minTimeStamp = long.MaxValue;
			foreach (DataTimeStamp dataTimeStamp in data.Values)
			{
				if (dataTimeStamp.TimeStamps.Any(t => t.Timestamp < minTimeStamp))
				{
					minTimeStamp = dataTimeStamp.TimeStamps.First().Timestamp;
				}
			}
			if (minTimeStamp < long.MaxValue)
			{
				Ports.GetDataOutPort(streamId.StreamType).SendEvtFirstData(new ProgressEventArgs(minTimeStamp, streamId));
			}
			foreach (DataTimeStamp dataTimeStamp in data.Values)
			{
				var args = new SpikeTimestampsEventArgs(streamId, dataTimeStamp);
				Ports.GetDataOutPort(streamId.StreamType).SendEvtNewSpikeTimestamps(args);
			}
			var progress = new ProgressEventArgs(eventTimestamp, streamId);
			Ports.GetDataOutPort(streamId.StreamType).SendEvtProgress(progress);
		}

		/// <summary>
		/// Cutout counterpart: the first-data time is the smallest segment timestamp over all
		/// channels. All segments go out in one sweep event, and progress is reported at the
		/// block's stop time; without segments no first-data event is sent.
		/// </summary>
		private void DispatchEvent(StreamID streamId, long recFileStartTime, long recFileStopTime, Dictionary<int, List<DataSegment<int>>> data)
		{
			long minTimeStamp = long.MaxValue;
			foreach (List<DataSegment<int>> segments in data.Values)
			{
				foreach (DataSegment<int> segment in segments)
				{
					if (segment.TimeStamp < minTimeStamp)
					{
						minTimeStamp = segment.TimeStamp;
					}
				}
			}
			if (minTimeStamp < long.MaxValue)
			{
				Ports.GetDataOutPort(streamId.StreamType).SendEvtFirstData(new ProgressEventArgs(minTimeStamp, streamId));
			}
			var args = new DataSweepsEventArgs(streamId, recFileStartTime, recFileStopTime, data);
			Ports.GetDataOutPort(streamId.StreamType).SendEvtNewDataSweeps(args);
			var progress = new ProgressEventArgs(recFileStopTime, streamId);
			Ports.GetDataOutPort(streamId.StreamType).SendEvtProgress(progress);
		}

		/// <summary>
		/// Draws a whole-recording overview. The total x range is the first recording header's
		/// Duration converted from microseconds to seconds, and a histogram of PreviewSampleNumber
		/// samples is fetched from the timestamp cache. As an async void method it swallows any
		/// exception, including cancellation by the next OpenReaderFile, and the preview then stays
		/// empty.
		/// </summary>
		private async void LoadPreview()
		{
			if (reader.RecordingHdr.Count > 0)
			{
				ViewModel.SpikeExplorerDisplayVm.ClearPreviewData();
				ViewModel.SpikeExplorerDisplayVm.SetXAxisTotalRangeInSec(0, reader.RecordingHdr[0].Duration / 1000000d);
				previewRenderTaskCancellationTokenSource = new CancellationTokenSource();
				if (HasTimestampData || HasCutoutData)
				{
					try
					{
						IReadOnlyDictionary<int, TimeStamp[]> result = await spikeTimestampExplorationCache.GetTsHistogramsAsync(PreviewSampleNumber, previewRenderTaskCancellationTokenSource.Token);
						if (result != null)
						{
							double xValMax = reader.RecordingHdr[0].Duration / 1e6 / 1000d;
							ViewModel.SpikeExplorerDisplayVm.AddSpikeTimestampPreview(result, xValMax);
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// The window is already in microseconds; nothing happens while no file is open.
		/// </summary>
		protected override void ExploreInMuSec(long begin, long interval)
		{
			if (reader == null)
			{
				return;
			}
			ExploreSelectedChannelIds(begin, interval);
		}

		/// <summary>
		/// Converts the axis range from seconds to microseconds: 1.5 to 2.0 s gives begin 1,500,000
		/// and interval 500,000.
		/// </summary>
		public override void Explore(double xAxisMin, double xAxisMax)
		{
			if (reader == null)
			{
				return;
			}
			long begin = (long)(xAxisMin * 1e6);
			long interval = (long)((xAxisMax - xAxisMin) * 1e6);
			ExploreSelectedChannelIds(begin, interval);
		}

		/// <summary>
		/// Sends the window to the ports only, without drawing it.
		/// </summary>
		private void ExploreSelectedChannelIds(long begin, long interval)
		{
			List<int> ids = HandleArrayChanged(SpikeExplorerSettings.SelectedArrayIndex);
			ExploreSelectedChannelIds(ids, begin, begin + interval, false, true);
		}

		/// <summary>
		/// Redraws the display's current window: offset and interval are in milliseconds and become
		/// microseconds, so offset 2000 and interval 500 give 2,000,000 to 2,500,000. Nothing is
		/// sent to the ports.
		/// </summary>
		private void ExploreSelectedChannelIds(IEnumerable<int> ids, bool keepCachedData)
		{
			long from = ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec * 1000L;
			long to = from + ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec * 1000L;
			ExploreSelectedChannelIds(ids, from, to, true, false, keepCachedData);
		}

		/// <param name="ids">Enumeration of hardware ids from which the cutouts should be delivered</param>
		/// <param name="from">timestamp in microseconds</param>
		/// <param name="to">timestamp in microseconds</param>
		/// <param name="streamStart"></param>
		/// <param name="sendProgress"></param>
		private void ExploreSelectedChannelIds(IEnumerable<int> ids, long from, long to, bool streamStart, bool sendProgress, bool keepCachedData = false)
		{
			IList<int> hwIDs = ids as IList<int> ?? ids.ToList(); // cast as IList to avoid multiple enumeration when doing linq expressions
			// Both caches are queried for the same channels and microsecond range, each only when
			// its stream exists; HasTimestampData lets the timestamp cache answer for cutout-only
			// files. sendProgress pushes the result through the ports, streamStart adds it to the
			// display, and keepCachedData is passed on to AddCutoutData.
			Dictionary<int, List<DataSegment<int>>> cutoutData = HasCutoutData ? spikeCutoutExplorationCache.GetSegments(hwIDs, from, to) : null;
			Dictionary<int, TimeStamp[]> timestampData = HasTimestampData ? spikeTimestampExplorationCache.GetTimestamps(hwIDs, from, to) : null;

			if (sendProgress)
			{
				if (HasCutoutData)
				{
					SendCutoutProgress(from, to, cutoutData);
				}
				if (HasTimestampData)
				{
					SendTimestampProgress(from, to, timestampData);
				}
			}
			if (streamStart)
			{
				if (HasCutoutData)
				{
					ViewModel.SpikeExplorerDisplayVm.AddCutoutData(cutoutData, keepCachedData);
				}
				if (HasTimestampData)
				{
					ViewModel.SpikeExplorerDisplayVm.AddTimestampData(timestampData);
				}
			}
		}

		/// <summary>
		/// Announces the window on the timestamp port, sends one packet per channel and then a
		/// finished event. The real timestamp stream is used when present, else the virtual one,
		/// and channels without an entity ID in the cache are skipped. Packet ranges are clipped to
		/// the recording: with a duration of 10,000,000 µs, a window from 9,000,000 to 11,000,000
		/// becomes 9,000,000 to 10,000,000 with the flag set, and a window starting after the end
		/// gets long.MinValue for both times.
		/// </summary>
		private void SendTimestampProgress(long from, long to, Dictionary<int, TimeStamp[]> data)
		{
			StreamSettings activeStreamSettings = selectedTimestampSettings ?? virtualSelectedTimestampSettings;
			StreamID streamID = activeStreamSettings.StreamID;
			Ports.GetDataOutPort(activeStreamSettings.StreamID.StreamType).SendEvtExplorerXAxisPosition(new ExplorerXAxisPositionEventArgs(from, to - from));
			Ports.GetDataOutPort(streamID.StreamType).SendEvtExplorerStarted(from);
			long recordingDuration = reader.RecordingHdr[0].Duration;
			foreach (KeyValuePair<int, TimeStamp[]> kv in data)
			{
				int? channelId = spikeTimestampExplorationCache.MapChannelIdToEntityId(kv.Key);
				if (!channelId.HasValue)
				{
					continue;
				}
				DataTimeStamp dataTimeStamp;
				if (from <= recordingDuration)
				{
					dataTimeStamp = to <= recordingDuration
						? new DataTimeStamp(channelId.Value, from, to, false, kv.Value)
						: new DataTimeStamp(channelId.Value, from, recordingDuration, true, kv.Value);
				}
				else
				{
					dataTimeStamp = new DataTimeStamp(channelId.Value, long.MinValue, long.MinValue, true, kv.Value);
				}
				var args = new SpikeTimestampsEventArgs(activeStreamSettings.StreamID, dataTimeStamp);
				Ports.GetDataOutPort(streamID.StreamType).SendEvtExplorerDatapacket(args);
			}
			Ports.GetDataOutPort(streamID.StreamType).SendEvtExplorerFinished();
		}

		/// <summary>
		/// Cutouts for the window go out in one packet on the 16-bit sampled data port; nothing is
		/// sent without a cutout stream.
		/// </summary>
		private void SendCutoutProgress(long from, long to, Dictionary<int, List<DataSegment<int>>> data)
		{
			if (selectedCutoutSettings != null)
			{
				var args = new DataSweepsEventArgs(selectedCutoutSettings.StreamID, from, to, data);
				Ports.GetDataOutPort(EnStreamType.Sampled16BitData).SendEvtExplorerDatapacket(args);
			}
		}

		/// <summary>
		/// Positions are in milliseconds: leftPos 2000 and rightPos 3000 draw 2,000,000 to
		/// 3,000,000 µs, set the explore interval to start 2.0 s with length 1.0 s, and send 2000
		/// as the video sync time.
		/// </summary>
		public void SetNewXAxisPosition( long leftPos, long rightPos )
		{
			List<int> ids = HandleArrayChanged(SpikeExplorerSettings.SelectedArrayIndex);
			ExploreSelectedChannelIds(ids, leftPos * 1000, rightPos * 1000, true, false);
			SetExploreInterval(leftPos / 1000d, (rightPos - leftPos) / 1000d);
			SendCurrentTimestampVideoSyncMessage(leftPos);
		}

		/// <summary>
		/// Passes the cutout stream's sample rate and its conversion factor divided by 1,000,000 to
		/// the display; without a physical unit handler the display values stay as they were.
		/// </summary>
		private void SetElectrodeSettings()
		{
			if (selectedCutoutSettings?.PhysicalUnitInfoHandler != null)
			{
				ViewModel.SpikeExplorerDisplayVm.ElectrodeSampleRate = selectedCutoutSettings.PhysicalUnitInfoHandler.GetSampleRate();
				ViewModel.SpikeExplorerDisplayVm.ElectrodeAdcStepFactor =
					selectedCutoutSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
			}
		}

		/// <summary>
		/// Collects the selected channels of the current settings that belong to the given array and publishes them as available channels.
		/// </summary>
		private List<int> HandleArrayChanged(int arrayIndex)
		{
			// Channels keep the order of the selected channel list; when no stream settings are
			// selected the method returns null and leaves AvailableChannels untouched.
			if (GetSelectedSettings() != null)
			{
				List<int> selectedChannels = GetSelectedSettings().ChannelStateMap.GetSelectedChannelIDs();
				List<int> ids = new List<int>();
				ViewModel.AvailableChannels.Clear();
				List<int> displayedChannels = GetSelectedSettings().MeaLayout.GetHardwareIDsForArray(arrayIndex);
				foreach (int m in selectedChannels)
				{
					if ( displayedChannels.Contains(m))
					{
						ViewModel.AvailableChannels.Add(m);
						ids.Add(m);
					}
				}
				return ids;
			}
			else
			{
				return null;
			}
		}

		public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
		{
			// Takes the first child node of the parsed element as the settings XML and adopts the
			// user-defined name from the resulting settings.
			var ret = SpikeExplorerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out var settings);
			SpikeExplorerSettings = settings;
			UserDefinedInstrumentName = SpikeExplorerSettings.UserDefinedName;
			return ret;
		}

		/// <summary>
		/// The whole view binds to the explorer view model, while the display and the MEA layout
		/// control get their own child view models.
		/// </summary>
		protected override FrameworkElement LoadUI()
		{
			SpikeExplorerUI view = new SpikeExplorerUI
			{
				DataContext = ViewModel
			};
			view.Display.DataContext = ViewModel.SpikeExplorerDisplayVm;
			view.MeaLayoutDisplayCtrl.SetDataContext(ViewModel.MeaLayoutDisplayCtrlViewModel, view.MeaLayoutDisplayCtrl.Mea6WellArraySelector, view.MeaLayoutDisplayCtrl.Mea9WellArraySelector);
			ViewModel.SetView(view);
			return view;
		}

		public ResultTuple StartDataAcquisition()
		{
			return StartDispatcher();
		}

		public void StopDataAcquisition()
		{ }

		public void HandleShutdown()
		{ }

		public override bool DispatcherIsNull()
		{
			return dispatcher == null;
		}
		public override bool ReaderIsNull()
		{
			return reader == null;
		}
		/// <summary>
		/// The view model is only updated once it exists, because Initialize calls this before
		/// creating it.
		/// </summary>
		public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
		{
			SpikeExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;
			SpikeExplorerSettings.PathToCampdenAbetFiles = dataPaths.CampdenAbetDataPath;
			SpikeExplorerSettings.PathToCampdenVideoFiles = dataPaths.CampdenVideoDataPath;
			SpikeExplorerSettings.PathToPanlabSmartEventFiles = dataPaths.PanlabSmartEventsPath;
			SpikeExplorerSettings.PathToPanlabVideoFiles = dataPaths.PanlabVideoPath;
			if (ViewModel != null)
			{
				ViewModel.HandleOptionsChanged(options);
				ViewModel.SetDataPath(dataPaths);
			}
		}

		public override string GetOriginalFileName()
		{
			return originalFileName;
		}

		/// <summary>
		/// Streams the entire open recording through the dispatcher. The region of interest runs
		/// from 0 to the first recording header's Duration and holds the selected channels of the
		/// current array, or of the whole layout for all-in-one files, mapped to entity IDs;
		/// channels without a mapping are dropped. The analysis flag is cleared before starting and
		/// restored on each early return. Fails when no dispatcher exists, the header has no
		/// channels or no stream is selected.
		/// </summary>
		private ResultTuple StartDispatcher()
		{
			if  (dispatcher == null) {
				return ResultTuple.CreateFailTuple("Dispatcher is null"); 
			}

			ViewModel.IsAnalysisNotRunning = false;
			// The dispatcher is started with the first of these header keys.
			List<int> hwIDs = new List<int>(dispatcher.RecordingHeader.Keys);
			if (hwIDs.Any())
			{
				List<Guid> guids = new List<Guid>();
				if (selectedCutoutSettings != null)
				{
					guids.Add(selectedCutoutSettings.StreamID.Guid);
				}
				if (selectedTimestampSettings != null)
				{
					guids.Add(selectedTimestampSettings.StreamID.Guid);
				}
				if (guids.Any())
				{
					// Get selected, displayed layout because data is always loaded with it
					List<int> availableHardwareIDs = currentAllInOneFile ? GetSelectedSettings().MeaLayout.GetAvailableElectrodeHardwareIDs() : GetSelectedSettings().MeaLayout.GetHardwareIDsForArray(SpikeExplorerSettings.SelectedArrayIndex);

					List<int> selectedHardwareIDs = new List<int>();
					foreach (var hwID in availableHardwareIDs)
					{
						if (GetSelectedSettings().ChannelStateMap.ChannelIDs.TryGetValue(hwID, out var state))
						{
							if (state == ChannelStateMap.EnChannelState.Selected)
							{
								selectedHardwareIDs.Add(hwID);
							}
						}
					}
					// Get selected offline IDs
					List<int> offlineIDs = new List<int>();
					foreach (var hwID in selectedHardwareIDs)
					{
						int? offlineID = spikeTimestampExplorationCache.MapChannelIdToEntityId(hwID);
						if (offlineID.HasValue)
						{
							offlineIDs.Add(offlineID.Value);
						}
					}

					var roi = new DispatcherBase.RegionOfInterest
					{
						From = 0,
						To = reader.RecordingHdr.First().Value.Duration,
						Channels = offlineIDs
					};
					// Listeners learn the processed range before the dispatcher starts.
					EvtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(roi.From, roi.To, true));
					dispatcher.Start(hwIDs.First(), guids, new List<DispatcherBase.RegionOfInterest> { roi });
					return ResultTuple.CreateOkTuple();
				}
				ViewModel.IsAnalysisNotRunning = true;
				return ResultTuple.CreateFailTuple("No stream selected");
			}
			ViewModel.IsAnalysisNotRunning = true;
			return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
		}

		/// <summary>
		/// Points the streams at this instrument, stores the array index in the settings and in
		/// each stream, and opens the data file named after that array. On success every data out
		/// port announces the array change, the button panel is rebuilt for that array, and event
		/// data is reloaded, except during a file open, where OpenFile loads the events itself.
		/// </summary>
		public override ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
		{
			selectedTimestampSettings?.StreamID.SetSourceInstrument(ID);
			selectedCutoutSettings?.StreamID.SetSourceInstrument(ID);
			virtualSelectedTimestampSettings?.StreamID.SetSourceInstrument(ID);
			SpikeExplorerSettings.SelectedArrayIndex = arrayIndex;
			if (selectedCutoutSettings != null)
			{
				selectedCutoutSettings.SelectedArrayIndex = arrayIndex;
			}

			if (selectedTimestampSettings != null)
			{
				selectedTimestampSettings.SelectedArrayIndex = arrayIndex;
			}
			if (virtualSelectedTimestampSettings != null)
			{
				virtualSelectedTimestampSettings.SelectedArrayIndex = arrayIndex;
			}

			var arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);

			string dataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, arrayName, null);
			string fileToOpen = Path.Combine(SpikeExplorerSettings.PathToDataFiles, dataFileName);
			ResultTuple ret = OpenReaderFile(fileToOpen);
			if (ret.IsOK())
			{
				// Update the array index if the initial state of the instrument copy is updated across the app. This way it is
				// ensured the instrument 'sees' its stream port update.
				foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
				{
					var args = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, 
						EnStreamSettingsChangedAction.SelectedArrayChanged)
					{
						StreamSettings =
						{
							SelectedArrayIndex = arrayIndex
						}
					};
					args.SourcePort.SendEvtStreamSettingsChanged(args);
				}
				// The array is remapped to a single-array layout, so its hardware IDs are read
				// from array index 0.
				var meaLayout = MeaLayout.GetMeaLayoutForArray(arrayIndex, GetSelectedSettings().MeaLayout);
				var settings = new MultiwellLayoutSettings
				{
					SelecteArrayColumn = 0,
					SelecteArrayRow = 0,
					SelectedArrayIndex = 0
				};
				settings.InitButtonStates(meaLayout, ButtonPanelItem.EnMeaButtonState.Disabled);
				ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(meaLayout, true);
				var hwIDs = meaLayout.GetHardwareIDsForArray(0).ToList();
				var totalSelection = GetSelectedSettings().ChannelStateMap.Copy();
				totalSelection.GenerateMapWithSelection(GetSelectedSettings().ChannelStateMap);
				foreach (var hwID in hwIDs)
				{
					var electrode = meaLayout.GetElectrodeFromHardwareID(hwID);
					ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, (CyriVan.ButtonPanelItem.EnMeaButtonState)totalSelection.ChannelIDs[hwID]);
				}
				ViewModel.ExplorerEventsViewModel.DeselectEventsPanel();
				if (!fromOpenFile)
				{
					DisplayEventData(currentAbetFile, CurrentSmartEventFiles);
				}
			}
			return ret;
		}

		/// <summary>
		/// Selecting a channel draws only that channel for the current window while keeping other
		/// data; deselecting removes it from the display. The new state is written into the real
		/// stream settings, and every data out port is told that the channel state changed.
		/// </summary>
		public override void HandlePanelButtonClicked(int hwid, bool selected)
		{
			if (selected)
			{
				var list = new List<int> {hwid};
				ExploreSelectedChannelIds(list, true);
			}
			else
			{
				ViewModel.SpikeExplorerDisplayVm.ClearAllData(hwid);
			}
			if (selectedCutoutSettings != null)
			{
				selectedCutoutSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.NotSelected;
			}
			if (selectedTimestampSettings != null)
			{
				selectedTimestampSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.NotSelected;
			}
			foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
			{
				StreamSettingsChangedEventArgs args = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.ChannelStateChanged);
				args.SourcePort.SendEvtStreamSettingsChanged(args);
			}
		}

		public void StopDispatcher()
		{
			dispatcher.Stop();
		}

		/// <summary>
		/// Announces the video files to listeners, then asks the sync server to open a video. With
		/// a session the file is the session's video name under its video path, and nothing is sent
		/// if either is empty; without a session the first entry of the video list is used. The
		/// video sync mapper's experiment duration goes along as relative time.
		/// </summary>
		public override void SendSyncVideoFilename()
		{
			OnEvtSendVideoFilenames(new ExplorerVideoFilenamesEventArgs(this, currentVideoFiles));

			try
			{
				SyncPort syncServer = SyncPorts.GetSyncOutPort();
				SyncMessageEventArgs args = new SyncMessageEventArgs(syncServer, EnSyncMessageAction.OpenVideoFilename);
				if (currentSid != null)
				{
					if (!String.IsNullOrEmpty(currentSid.VideoFilename))
					{
						if (!String.IsNullOrEmpty(currentSid.PathToVideoFiles))
						{
							args.Filename = Path.Combine(currentSid.PathToVideoFiles, Path.GetFileName(currentSid.VideoFilename));
							args.TimeRelative = videoSyncNavigator.ExperimentDuration;
							args.MessageName = "Sync Video";
							syncServer.OnEvtOutPortMessage(args);
						}
					}
				}
				else if (currentVideoFiles != null && currentVideoFiles.Count > 0)
				{
					Trace.TraceInformation("Synchronizing to video without ABET file");
					args.Filename = currentVideoFiles[0];
					args.TimeRelative = videoSyncNavigator.ExperimentDuration;
					args.MessageName = "Sync Video";
					syncServer.OnEvtOutPortMessage(args);
				}
			}
			catch (FileLoadException ex)
			{
				StandardMessageBoxes.DisplayStandardErrorMessage(ex.Message);
			}
		}

		/// <summary>
		/// time is in milliseconds; when IsCampden(), currentFileIsFromCampdenDevice and a
		/// non-empty AbetFilename all hold, it is converted to microseconds and mapped to the
		/// nearest time code, otherwise the time code is -1.
		/// </summary>
		private void SendCurrentTimestampVideoSyncMessage(long time)
		{
			SyncPort syncServer = SyncPorts.GetSyncOutPort();

			SyncMessageEventArgs args = new SyncMessageEventArgs(SyncPorts.GetSyncOutPort(),
				EnSyncMessageAction.SetSyncTime)
			{
				Filename = null,
				TimeRelative = time,
				TimeCode = GlobalEnvironment.ThirdPartyVendor.IsCampden() && currentFileIsFromCampdenDevice && currentSid != null && !String.IsNullOrEmpty(currentSid.AbetFilename)
					? videoSyncNavigator.GetNearestTCForTimeStampInMicroSec(time*1000) : -1,
				MessageName = "Sync Video"
			};
			syncServer.OnEvtOutPortMessage(args);
		}

		/// <summary>
		/// Resolves the message time in microseconds: a non-zero time code is mapped through the
		/// video sync mapper, else a non-zero relative time is read as milliseconds and multiplied
		/// by 1000. Annotation messages add an entry to the video annotation row; any other message
		/// moves the view.
		/// </summary>
		public override void HandleSyncInportMessage(SyncMessageEventArgs args)
		{
			long time = args.TimeRelative;
			if (args.TimeCode != 0)
			{
				time = videoSyncNavigator.GetTimeStampForTCinMicroSecs(args.TimeCode);
			}
			else if (args.TimeRelative != 0)
			{
				time = args.TimeRelative * 1000;
			}
			if (args.SyncMessageAction == EnSyncMessageAction.Annotation)
			{
				// Without other event rows the event panel gets the recording's full range, so the
				// annotation row has valid borders.
				if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
				{
					ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
					ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
				}
				HandleExplorerEventsSelectionChanged(time, args.MessageName);
				ViewModel.HasTriggerEvents = true;

			}
			else
			{
				// The view jumps to the message time in milliseconds, clamped at 0, and reloads
				// that window: 2,500,000 µs gives 2500 ms, so channels are drawn from 2,500,000 µs
				// to (2500 + interval) × 1000 µs.
				int interval = ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec;
				time /= 1000;
				long center = time;
				if (center < 0)
				{
					center = 0;
				}
				long right = center + interval;
				ViewModel.SpikeExplorerDisplayVm.SetXRange(center * 1000, true);
				ViewModel.SpikeExplorerDisplayVm.SpikeRangeDisplayViewModel.LeftAnnotationPos = center / 1000d;
				List<int> ids = HandleArrayChanged(SpikeExplorerSettings.SelectedArrayIndex);
				if (ids != null)
				{
					ExploreSelectedChannelIds(ids, center * 1000, right * 1000, true, false);
				}
			}
		}

		/// <summary>
		/// Inserts the annotation before the first entry that starts later, keeping the list sorted
		/// and placing equal times after existing ones: with starts 10, 20 and 30 a new entry at 20
		/// goes to position 2. The whole list is then written with the file header's GUID; on
		/// failure the user picks another file, and the loop ends once writing succeeds or the
		/// chosen name is empty.
		/// </summary>
		private async void HandleExplorerEventsSelectionChanged(long timeRelative, string annotation)
		{
			var eventItem = GetVideoAnnotationPanel();
			var currentEventCoord = new EventCoordinateAnnotation(
				timeRelative, timeRelative, annotation);
			int i;
			for (i = 0; i < eventItem.EventCoordinatesList.Count; i++)
			{
				if (eventItem.EventCoordinatesList[i].X1 > timeRelative)
				{
					break;
				}
			}
			eventItem.EventCoordinatesList.Insert(i, currentEventCoord);
			RefreshEventsPanel(eventItem);

			bool success = false;
			string fileName = SpikeExplorerSettings.PathToAnnotationFile;
			do
			{
				List<VideoAnnotation> translated = TranslateEvenCoordinatesListToVideoAnnotations(eventItem);
				ResultTuple ret = await AnnotationFileHandling.WriteAsync(fileName, dispatcher.FileHeader.Guid, translated);
				success = ret.IsOK();
				if (!success)
				{
					StandardMessageBoxes.DisplayStandardErrorMessage("An error occurred while writing the video annotation file.\r\n\r\nPlease select new location for annotation file.");
					fileName = ViewModel.SaveAnnotationFile(SpikeExplorerSettings.PathToAnnotationFile);
					SpikeExplorerSettings.PathToAnnotationFile = fileName;
				}
			} while (!success && !String.IsNullOrEmpty(fileName));
		}

		/// <summary>
		/// Loads the annotations, sorted by EventCoordinateComparer, into the video annotation row,
		/// replacing its entries; a failed read leaves the panel unchanged.
		/// </summary>
		private async void ReadAnnotationFileAsync(string fileName)
		{
			var res = await AnnotationFileHandling.ReadAsync(fileName);
			if (res.Item1.IsOK())
			{
				List<EventCoordinate> annotations = TranslateVideoAnnotationsToEventCoordinates(res.Item2);
				annotations.Sort(new EventCoordinateComparer());
				if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
				{
					ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
					ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
				}
				var eventItem = GetVideoAnnotationPanel();
				eventItem.EventCoordinatesList = annotations;
				RefreshEventsPanel(eventItem);
				ViewModel.HasTriggerEvents = true;
			}
		}

		/// <summary>
		/// Only empties an existing row; no row is created here.
		/// </summary>
		private void ClearVideoAnnotationPanel()
		{
			var eventItem = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(k => k.EventName.Equals("Video Annotations"));
			if (eventItem != null)
			{
				eventItem.EventCoordinatesList.Clear();
				RefreshEventsPanel(eventItem);
			}
		}

		/// <summary>
		/// searches the EventPlotData instance with the name "Video Anntations".
		/// </summary>
		/// <returns>An EventPlotItem with the name "Video Annotations". 
		/// If none exists, an new instance is created and added to the event plot list. The returned instance might not be initialised</returns>
		private EventPlotData GetVideoAnnotationPanel()
		{
			var eventItem = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(k => k.EventName.Equals("Video Annotations"));
			if (eventItem == null) //lazy creation of eventItem
			{
				eventItem = new EventPlotData(ViewModel.ExplorerEventsViewModel.EventPlotItems.Count, "Video Annotations",
					new List<EventCoordinate>(), Guid.Empty)
				{
					LeftBorderTime = ViewModel.ExplorerEventsViewModel.LeftBorderTime,
					RightBorderTime = ViewModel.ExplorerEventsViewModel.RightBorderTime
				};
				ViewModel.ExplorerEventsViewModel.EventPlotItems.Add(eventItem);
			}
			return eventItem;
		}

		private static List<EventCoordinate> TranslateVideoAnnotationsToEventCoordinates(List<VideoAnnotation> annotations)
		{
			var ret = new List<EventCoordinate>();
			foreach(var annotation in annotations)			
			{
				// Each annotation's From, To and text become one coordinate.
				ret.Add(new EventCoordinateAnnotation(annotation.From, annotation.To, annotation.Annotation));
			}
			return ret;
		}

		private static List<VideoAnnotation> TranslateEvenCoordinatesListToVideoAnnotations(EventPlotData eventData)
		{
			var ret = new List<VideoAnnotation>();
			// Every entry is cast to EventCoordinateAnnotation by the foreach, and the coordinates
			// are cast to long.
			foreach (EventCoordinateAnnotation annotation in eventData.EventCoordinatesList)
			{
				ret.Add(new VideoAnnotation((long)annotation.X1, (long)annotation.X2, annotation.Annotation));
			}
			return ret;
		}

		private static void RefreshEventsPanel(EventPlotData eventData)
		{
			// Let the refresh routing of the library re-draw the event plots
			eventData.LeftBorderTime += 1;
			eventData.LeftBorderTime -= 1;
		}

		public override void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems)
		{
		}

		protected internal override StreamSettings GetSelectedSettings()
		{
			// Because the timestamp stream wins, layout and channel-state decisions follow it when
			// a file has both streams.
			return selectedTimestampSettings ?? selectedCutoutSettings; // returns 'selectedTimestampSettings' if its not null, else returns 'selectedCutoutSettings'
		}

		#region export

		/// <summary>
		/// Exports the event rows and spike timestamps of the open file to a text file; nothing
		/// happens without an open reader. An export failure is shown as an error message, and the
		/// job queue is disposed after the writer is closed.
		/// </summary>
		public async Task ExportAsync(string fileName, ExportSettings exportSettings)
		{
			if (reader == null)
			{
				return;
			}
			var fileReader = new TimestampFileReader(reader);
			var jobQueue = new FileReaderJobQueue(fileReader);
			List<ITimestampProvider> providers = GetExportData(exportSettings, jobQueue);
			using (var writer = new StreamWriter(fileName))
			{
				ResultTuple ret = await ExportHandler.ExportAsync(writer, exportSettings, providers);
				if (!ret.IsOK())
				{
					StandardMessageBoxes.DisplayStandardErrorMessage(ret.Message);
				}
			}
			jobQueue.Dispose();
		}

		private List<ITimestampProvider> GetExportData(ExportSettings exportSettings, IJobQueue jobQueue)
		{
			// Event providers always come first; timestamps come from the timestamp stream when
			// present, else from the cutout stream, and with neither only events are exported.
			var eventProviders = ExportHandler.CreateEventData(ViewModel.ExplorerEventsViewModel.EventPlotItems.Select(x => new EventDataWrapper(x)), exportSettings);
			List<ITimestampProvider> tsProviders = selectedTimestampSettings != null
				? ExportHandler.CreateTimestampData(jobQueue, new StreamSettingsWrapper(selectedTimestampSettings))
				: selectedCutoutSettings != null
					? ExportHandler.CreateCutoutTimestampData(jobQueue, new StreamSettingsWrapper(selectedCutoutSettings))
					: null;

			var providersList = new List<ITimestampProvider>();
			providersList.AddRange(eventProviders);
			if (tsProviders != null)
			{
				providersList.AddRange(tsProviders);
			}
			return providersList;
		}
		#endregion
	}
}
