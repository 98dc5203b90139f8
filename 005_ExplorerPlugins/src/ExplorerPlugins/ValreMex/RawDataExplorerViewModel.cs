/*
 * A WPF view model that lets the user pick a recorded data file and then passes the chosen file,
 * stream and side files to the RawDataExplorer. Opening a file goes through OpenFile, then
 * HandleAcceptedData, then ReadAndDisplayRawData. On the way it gathers the file's matching event,
 * annotation and video files and any array index before it calls RawDataExplorer.OpenFile. Results
 * come back through public methods such as SetDuration, SetLayout and
 * InitMultiLinearSerialNumbers, which fill the bindable properties. Display events (axis moves and
 * zoom changes) are forwarded back to the explorer, so the view model and explorer call each other
 * in both directions. The constructor that takes a RawDataExplorer must run first, because it
 * creates the commands, collections and ini-file object that the other members use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CampdenDataHandling;
using AldaDex;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.FileInfoDialog;
using ExplorerPlugins.ValreMex.ExportDialog;
using LiEvent;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.EventExplorerDisplay;
using BranelorDisplayControls.ExplorerDisplay;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using CyriVan.MeaLayoutDisplay;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using static CaldaNor.ForeachHelper;
using Branelor.VideoControl.Sync;
using NorneMex.Core.Streams;
using Microsoft.Win32;
using WpfTools.MVVM;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;

namespace ExplorerPlugins.ValreMex
{
	public class RawDataExplorerViewModel : ExplorerWithEventsViewModel
	{
		/// <summary>
		/// Backing value for UserDefinedInstrumentName; while null, the getter returns the default
		/// title.
		/// </summary>
		private string userDefinedInstrumentName;

		/// <summary>
		/// One export settings object, created once per view model and passed to every export
		/// dialog this view model opens.
		/// </summary>
		private readonly DlgExportSettings dlgExportSettings;

		private ObservableCollection<FileStreamInfo> selectedFileStreamIDs;

		/// <summary>
		/// Created in SetExplorerDataDisplayViewModel; CreateAndLoadDlgOpenFile and
		/// SaveDlgWindowSizeToIniFile read and write the file-open dialog size through it.
		/// </summary>
		private ExplorerIniFile explorerIniFile;

		private string baseFileName;

		private string abetBaseFileName;

		private string videoBaseFileName;

		private SerialNumberInfo selectedMultiLinearSerialNumber;

		private bool allowHeadstageSelection;

		private FileStreamInfo selectedFileStreamInfo;

		/// <summary>
		/// The current analysis window and its bounds, in TimeSpan ticks; SetDuration fills all six
		/// from the recording's start time and duration.
		/// </summary>
		private TimeSpan analysisStartTime;

		private TimeSpan analysisStopTime;

		private TimeSpan minimalAnalysisStartTime;

		private TimeSpan minimalAnalysisStopTime;

		private TimeSpan maximalAnalysisStartTime;

		private TimeSpan maximalAnalysisStopTime;

		private DateTimePart currentDateTimePartStart;

		private DateTimePart currentDateTimePartStop;

		public ICommand CmdFileOpen { get; private set; }

		public ICommand CmdExplore { get; set; }

		public ICommand CmdSyncVideoFilename { get; set; }

		public ICommand CmdShowFileInfo { get; set; }

		public ICommand CmdEventBasedExport { get; set; }

		/// <summary>
		/// Typed view of the base-class display view model; it is null if explorerDisplayVm holds
		/// another type.
		/// </summary>
		public ExplorerDataDisplayViewModel ExplorerDataDisplayVm => explorerDisplayVm as ExplorerDataDisplayViewModel;

		public ObservableCollection<int> AvailableChannels { get; }

		public ObservableCollection<DataStreamInfo> AvailableTriggerEventStreams { get; }

		public ObservableCollection<SerialNumberInfo> AvailableMultiLinearSerialNumbers { get; set; }

		/// <summary>
		/// Choosing a serial number sends its array index to the explorer and stores it in the
		/// settings info of the open file.
		/// </summary>
		public SerialNumberInfo SelectedMultiLinearSerialNumber
		{
			get
			{
				return selectedMultiLinearSerialNumber;
			}
			set
			{
				// A null value only raises the change notification and leaves the selection and
				// array index as they were.
				if (value != null)
				{
					selectedMultiLinearSerialNumber = value;
					// The value -1 stays when no list entry matches, and is then passed on as the
					// array index.
					int num = -1;
					// Entries are matched on SerialOrLayout only, and the loop does not break, so
					// the last matching entry supplies the ArrayIndex.
					foreach (Item<SerialNumberInfo> item in AvailableMultiLinearSerialNumbers.WithIndex())
					{
						if (item.Value.SerialOrLayout == selectedMultiLinearSerialNumber.SerialOrLayout)
						{
							num = item.Value.ArrayIndex;
						}
					}
					// Because fromOpenFile is false, the explorer handles this as a user choice
					// and not as part of opening a file.
					dataExplorer.HandleSelectedArrayChanged(fromOpenFile: false, num);
					settingsFileInfoOfSelectedFile.SelectedArrayIndex = num;
				}
				OnChanged("SelectedMultiLinearSerialNumber");
			}
		}

		public bool AllowHeadstageSelection
		{
			get
			{
				return allowHeadstageSelection;
			}
			set
			{
				allowHeadstageSelection = value;
				OnChanged("AllowHeadstageSelection");
			}
		}

		/// <summary>
		/// Setting a non-null stream makes the explorer show that stream's data at once.
		/// HandleAcceptedData writes the field directly, so this call does not happen there.
		/// </summary>
		public FileStreamInfo SelectedFileStreamInfo
		{
			get
			{
				return selectedFileStreamInfo;
			}
			set
			{
				selectedFileStreamInfo = value;
				OnChanged("SelectedFileStreamInfo");
				if (selectedFileStreamInfo != null)
				{
					((RawDataExplorer)dataExplorer).DisplaySelectedStreamData(fromOpenFile: false, SelectedFileStreamInfo.StreamID);
				}
			}
		}

		public ObservableCollection<FileStreamInfo> SelectedFileStreamIDs
		{
			get
			{
				return selectedFileStreamIDs;
			}
			set
			{
				selectedFileStreamIDs = value;
				OnChanged("SelectedFileStreamIDs");
			}
		}

		public Visibility FileStreamInfoVisibility { get; set; }

		/// <summary>
		/// Rebuilds the bound stream list from the streams the user accepted, keeping only data
		/// streams that carry analog data, digital events or digital TTL levels.
		/// </summary>
		private void SelectedChannelsChanged(IList<FileStreamInfo> data)
		{
			selectedFileStreamIDs.Clear();
			foreach (FileStreamInfo item in data)
			{
				StreamID streamID = item.StreamID;
				// Skips anything that is not a data stream, or a data stream of any other specific
				// type.
				if (streamID.StreamType != EnStreamType.Data || (streamID.SpecificType != EnStreamSpecificType.AnalogData && streamID.SpecificType != EnStreamSpecificType.DigitalEvents && streamID.SpecificType != EnStreamSpecificType.DigitalTtlLevel))
				{
					continue;
				}
				// Builds the label from the instrument display name and its instance number; for
				// example, name "X" and instance 2 give "X 2".
				string displayName = string.Format("{0} {1}", streamID.SourceInstrumentID.DisplayName, streamID.SourceInstrumentID.Instance);
				FileStreamInfo item2 = new FileStreamInfo
				{
					SourceInstrumentGuid = streamID.SourceInstrumentID.Guid,
					SourceInstrumentInstance = streamID.SourceInstrumentID.Instance,
					Description = displayName,
					StreamID = streamID
				};
				selectedFileStreamIDs.Add(item2);
			}
		}

		public int SelectedTriggerEventStreamIndex { get; set; }

		/// <summary>
		/// The setter also notifies ShortenedUserDefinedInstrumentName, since that value is derived
		/// from this one.
		/// </summary>
		public string UserDefinedInstrumentName
		{
			get
			{
				return userDefinedInstrumentName ?? "Raw Data Explorer";
			}
			set
			{
				userDefinedInstrumentName = value;
				OnChanged("UserDefinedInstrumentName");
				OnChanged("ShortenedUserDefinedInstrumentName");
			}
		}

		/// <summary>
		/// The same name cut to 16 characters by Truncate, for places where space is short.
		/// </summary>
		public string ShortenedUserDefinedInstrumentName => UserDefinedInstrumentName.Truncate(16);

		public string PathToDataFiles
		{
			get
			{
				return dataExplorerSettings.PathToDataFiles;
			}
			set
			{
				dataExplorerSettings.PathToDataFiles = value;
				OnChanged("PathToDataFiles");
			}
		}

		/// <summary>
		/// The data path shortened to 60 characters for display; it is not refreshed on its own
		/// when PathToDataFiles changes.
		/// </summary>
		public string ShortenedPathToDataFiles => StringTools.ShortenPathname(dataExplorerSettings.PathToDataFiles, 60);

		public string BaseFileName
		{
			get
			{
				return baseFileName;
			}
			set
			{
				baseFileName = value;
				OnChanged("BaseFileName");
			}
		}

		public string AbetBaseFileName
		{
			get
			{
				return abetBaseFileName;
			}
			set
			{
				abetBaseFileName = value;
				OnChanged("AbetBaseFileName");
				OnChanged("AbetBaseFileNameVisibility");
			}
		}

		public string VideoBaseFileName
		{
			get
			{
				return videoBaseFileName;
			}
			set
			{
				videoBaseFileName = value;
				OnChanged("VideoBaseFileName");
				OnChanged("VideoBaseFileNameVisibility");
			}
		}

		/// <summary>
		/// Hides the label while no file name is set; the AbetBaseFileName setter raises this
		/// notification.
		/// </summary>
		public Visibility AbetBaseFileNameVisibility => string.IsNullOrEmpty(AbetBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

		public Visibility VideoBaseFileNameVisibility => string.IsNullOrEmpty(VideoBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

		public bool AutoExploreOn { get; set; }

		public bool UseTimeWindow { get; set; }

		public TimeSpan AnalysisStartTime
		{
			get
			{
				return analysisStartTime;
			}
			set
			{
				// The earliest allowed stop time follows the start time, so the stop picker cannot
				// go below the start.
				analysisStartTime = value;
				MinimalAnalysisStopTime = value;
				OnChanged("AnalysisStartTime");
			}
		}

		public TimeSpan MinimalAnalysisStartTime
		{
			get
			{
				return minimalAnalysisStartTime;
			}
			set
			{
				minimalAnalysisStartTime = value;
				OnChanged("MinimalAnalysisStartTime");
			}
		}

		public TimeSpan MaximalAnalysisStartTime
		{
			get
			{
				return maximalAnalysisStartTime;
			}
			set
			{
				maximalAnalysisStartTime = value;
				OnChanged("MaximalAnalysisStartTime");
			}
		}

		public TimeSpan AnalysisStopTime
		{
			get
			{
				return analysisStopTime;
			}
			set
			{
				analysisStopTime = value;
				// The latest allowed start time follows the stop time, so the two pickers keep
				// start no later than stop.
				MaximalAnalysisStartTime = value;
				OnChanged("AnalysisStopTime");
			}
		}

		public TimeSpan MinimalAnalysisStopTime
		{
			get
			{
				return minimalAnalysisStopTime;
			}
			set
			{
				minimalAnalysisStopTime = value;
				OnChanged("MinimalAnalysisStopTime");
			}
		}

		public TimeSpan MaximalAnalysisStopTime
		{
			get
			{
				return maximalAnalysisStopTime;
			}
			set
			{
				maximalAnalysisStopTime = value;
				OnChanged("MaximalAnalysisStopTime");
			}
		}

		public DateTimePart CurrentDateTimePartStart
		{
			get
			{
				return currentDateTimePartStart;
			}
			set
			{
				currentDateTimePartStart = value;
				OnChanged("CurrentDateTimePartStart");
			}
		}

		public DateTimePart CurrentDateTimePartStop
		{
			get
			{
				return currentDateTimePartStop;
			}
			set
			{
				currentDateTimePartStop = value;
				OnChanged("CurrentDateTimePartStop");
			}
		}

		/// <summary>
		/// True only while no analysis runs and the explorer has a reader; SetDuration raises its
		/// notification after a file's time range is known.
		/// </summary>
		public bool AllowAnalysisStartStopTimeChanges => IsAnalysisNotRunning && !dataExplorer.ReaderIsNull();

		public bool IsTestMode => dataExplorer.GlobalEnvironment.TestMode;

		/// <summary>
		/// Builds the display, layout, events and export view models only; this constructor creates
		/// no commands or collections.
		/// </summary>
		public RawDataExplorerViewModel()
		{
			allowHeadstageSelection = true;
			explorerDisplayVm = new ExplorerDataDisplayViewModel(new ExplorerDataDisplaySettings(dataExplorer.GlobalEnvironment.TestMode));
			MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
			explorerEventsViewModel = new EventsExplorerCtrlViewModel();
			dlgExportSettings = new DlgExportSettings();
		}

		/// <summary>
		/// Field and call order matters here: dataExplorer and dataExplorerSettings must be set
		/// before the display view model and ini file are created from those settings.
		/// </summary>
		public RawDataExplorerViewModel(RawDataExplorer rawDataExplorer, OfflineExplorerOptions options, string recorderDataFilePath)
		{
			dataExplorer = rawDataExplorer;
			dataExplorerSettings = rawDataExplorer.RawDataExplorerSettings;
			CmdFileOpen = new ActionCommand(OpenFile, OpenFileCanExecute);
			CmdExplore = new ActionCommand(Explore, ExploreCanExecute);
			CmdSyncVideoFilename = new ActionCommand(CmdSyncVideoFilenameExecute, CmdSyncVideoFilenameCanExecute);
			CmdEventBasedExport = new ActionCommand(CmdEventBasedExportExecute, CmdEventBasedExportCanExecute);
			CmdShowFileInfo = new ActionCommand(ShowFileInfoDialog, ShowFileInfoCanExecute);
			AvailableChannels = new ObservableCollection<int>();
			AvailableTriggerEventStreams = new ObservableCollection<DataStreamInfo>();
			AvailableMultiLinearSerialNumbers = new ObservableCollection<SerialNumberInfo>();
			((RawDataExplorerSettings)dataExplorerSettings).ExplorerDataDisplaySettings.SetTestMode(rawDataExplorer.GlobalEnvironment.TestMode);
			// Also creates explorerIniFile, which the file-open dialog path needs later.
			SetExplorerDataDisplayViewModel(((RawDataExplorerSettings)dataExplorerSettings).ExplorerDataDisplaySettings);
			MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
			// Array changes and panel button clicks in the layout control are passed straight on
			// to the explorer.
			MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += MeaLayoutDisplayCtrlViewModelOnEvtSelectedArrayChanged;
			MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += MeaLayoutDisplayCtrlViewModelOnEvtPanelButtonClicked;
			dlgExportSettings = new DlgExportSettings();
			selectedFileStreamIDs = new ObservableCollection<FileStreamInfo>();
			selectedFileStreamInfo = new FileStreamInfo();
			isPanlabEnabled = options.IsPanlabEnabled;
			// The recorder data path becomes the default folder for exports from the display;
			// SetDataPath can change it later.
			explorerDisplayVm.DefaultExportDataDirectory = recorderDataFilePath;
			// Chooses which file-open path OpenFile takes: the standard file dialog or the
			// stream-selection dialog.
			OpenWithFileDialog = dataExplorerSettings.OpenFileWithFileDialog;
		}

		public void SetDataPath(OfflineEplorerDataPaths dataPaths)
		{
			explorerDisplayVm.DefaultExportDataDirectory = dataPaths.RecorderDataPath;
		}

		private void CmdSyncVideoFilenameExecute(object pararmeter)
		{
			dataExplorer.SendSyncVideoFilename();
		}

		private bool CmdSyncVideoFilenameCanExecute(object pararmeter)
		{
			return true;
		}

		private void CmdEventBasedExportExecute(object pararmeter)
		{
			// The export dialog gets the shared export settings and the event plot items that are
			// shown now.
			DlgExportViewModel dlgExportViewModel = new DlgExportViewModel(dlgExportSettings, (RawDataExplorer)dataExplorer)
			{
				EventPlotItems = ExplorerEventsViewModel.EventPlotItems
			};
			DlgExport dlgExport = new DlgExport
			{
				DataContext = dlgExportViewModel
			};
			// The progress spinner is bound to the same view model separately, so it can show the
			// state of the export.
			dlgExport.ProgressSpinnerCtrl.DataContext = dlgExportViewModel;
			dlgExport.ShowDialog();
		}

		private bool CmdEventBasedExportCanExecute(object pararmeter)
		{
			return true;
		}

		private void MeaLayoutDisplayCtrlViewModelOnEvtPanelButtonClicked(int button, bool state)
		{
			dataExplorer.HandlePanelButtonClicked(button, state);
		}

		private void MeaLayoutDisplayCtrlViewModelOnEvtSelectedArrayChanged(int selectedArrayIdx)
		{
			dataExplorer.HandleSelectedArrayChanged(fromOpenFile: false, selectedArrayIdx);
		}

		private void SetExplorerDataDisplayViewModel(ExplorerDataDisplaySettings explorerDataDisplaySettings)
		{
			explorerDisplayVm = new ExplorerDataDisplayViewModel(explorerDataDisplaySettings);
			// The explore interval runs from the display offset to offset plus interval; for
			// example, offset 10 s and interval 2 s give the range 10 to 12 s.
			dataExplorer.SetExploreInterval(ExplorerDataDisplayVm.TimeOffsetInSec, ExplorerDataDisplayVm.TimeIntervalInSec + ExplorerDataDisplayVm.TimeOffsetInSec);
			ExplorerDataDisplayVm.EvtNewXAxisPosition += ExplorerDataDisplayVm_EvtNewXAxisPosition;
			ExplorerDataDisplayVm.EvtZoomChannelChanged += ExplorerDataDisplayVm_EvtZoomChannelChanged;
			explorerIniFile = new ExplorerIniFile(dataExplorerSettings.PathToUserConfig);
		}

		private void ExplorerDataDisplayVm_EvtZoomChannelChanged(DisplayIdent displayIdent)
		{
			((RawDataExplorer)dataExplorer).DisplayRangeData(displayIdent.HardwareID, clearRangeDisplay: false);
		}

		private void ExplorerDataDisplayVm_EvtNewXAxisPosition(AxisPositionEventArgs axisPositionEventArgs)
		{
			RawDataExplorer rawDataExplorer = (RawDataExplorer)dataExplorer;
			rawDataExplorer.SetNewXAxisPosition(axisPositionEventArgs.LeftPos, axisPositionEventArgs.RightPos);
			if (explorerEventsViewModel != null)
			{
				// The cursor position is the left axis position times 1000; for example, 3.5 gives
				// 3500.
				explorerEventsViewModel.TotalEventCursorPosition = axisPositionEventArgs.LeftPos * 1000;
			}
			// With auto-explore on, each axis move starts a new explore over the current window.
			if (AutoExploreOn)
			{
				Explore(null);
			}
		}

		private void Explore(object parameter)
		{
			// Explores the window shown now, from the offset to offset plus interval, the same
			// range that SetExplorerDataDisplayViewModel sets.
			dataExplorer.Explore(ExplorerDataDisplayVm.TimeOffsetInSec, ExplorerDataDisplayVm.TimeIntervalInSec + ExplorerDataDisplayVm.TimeOffsetInSec);
		}

		private bool ExploreCanExecute(object parameter)
		{
			return IsAnalysisNotRunning && !dataExplorer.ReaderIsNull();
		}

		private bool OpenFileCanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Shows the standard open dialog, starting in the data folder, and reports whether a
		/// non-empty file name was chosen.
		/// </summary>
		private (bool openFileDlgResult, string filename) GetFileNameFromFileDlg()
		{
			string fileName = string.Empty;
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				DefaultExt = ".msrs",
				Filter = "Solnenor Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*",
				InitialDirectory = dataExplorerSettings.PathToDataFiles,
				CheckFileExists = true
			};
			bool? flag = openFileDialog.ShowDialog();
			if (flag == true)
			{
				fileName = openFileDialog.FileName;
			}
			// A cancelled dialog leaves the name empty, so the result flag is false.
			if (!(fileName == string.Empty))
			{
				return (openFileDlgResult: true, filename: fileName);
			}
			return (openFileDlgResult: false, filename: fileName);
		}

		private void OpenFile(object parameter)
		{
			// Two paths: the standard file dialog with automatic stream selection, or the custom
			// dialog where the user picks the streams.
			if (OpenWithFileDialog)
			{
				(bool openFileDlgResult, string filename) fileNameFromFileDlg = GetFileNameFromFileDlg();
				var (item, path) = fileNameFromFileDlg;
				if (item)
				{
					string dataFileToOpen = Path.GetDirectoryName(path);
					// The chosen folder is saved as the data path, so later dialogs open there.
					dataExplorerSettings.PathToDataFiles = dataFileToOpen;
					// If the settings info cannot be read for the chosen file, the method returns
					// without showing a message.
					if (SettingsFileInfo.GetSettingsFileInfoForFileList(path, dataExplorerSettings.PathToConfigFiles, out var settingFileInfosForDataFile).IsOK())
					{
						List<FileStreamInfo> selectedChannels = new List<FileStreamInfo>();
						DlgOpenFileViewModel.CreateStreamList(selectedChannels, settingFileInfosForDataFile.StreamIDs, EnExplorerType.RawDataExplorer);
						// CreateStreamList keeps only streams the raw data explorer can show; a
						// file with none of them is rejected with a message.
						if (selectedChannels.Count == 0)
						{
							MessageBox.Show("Could not open file " + path + ". No compatible stream found");
						}
						else
						{
							HandleAcceptedData(settingFileInfosForDataFile, selectedChannels, forceOpenAbetFileDialog: false, forceOpenAnnotationFileDialog: false, forceOpenPanlabSmartEventsFileDialog: false);
						}
					}
				}
			}
			else
			{
				// The custom dialog is built and its file list loaded before it is shown; its view
				// model holds the user's choices.
				DlgOpenFile dlgOpenFile = CreateAndLoadDlgOpenFile();
				RawDataDlgOpenFileViewModel rawDataDlgOpenFileViewModel = (RawDataDlgOpenFileViewModel)dlgOpenFile.DataContext;
				if (dlgOpenFile.ShowDialog() == true && rawDataDlgOpenFileViewModel.SelectedFileInfo != null)
				{
					HandleAcceptedData(rawDataDlgOpenFileViewModel.SelectedFileInfo.SettingsFileInfo, rawDataDlgOpenFileViewModel.SelectedFileStreamIDs, rawDataDlgOpenFileViewModel.ForceOpenAbetFileDialog, rawDataDlgOpenFileViewModel.ForceOpenAnnotationFileDialog, rawDataDlgOpenFileViewModel.ForceOpenPanlabSmartEventsFileDialog);
					// The window size is stored only when the dialog is accepted with a file
					// selected.
					SaveDlgWindowSizeToIniFile(dlgOpenFile);
				}
			}
		}

		/// <summary>
		/// Stores the dialog size, cut to whole pixels, in the ini file; a write error is shown to
		/// the user and not thrown on.
		/// </summary>
		private void SaveDlgWindowSizeToIniFile(DlgOpenFile dlgOpenFile)
		{
			explorerIniFile.FileOpenWindowWidth = (int)dlgOpenFile.Width;
			explorerIniFile.FileOpenWindowHeight = (int)dlgOpenFile.Height;
			try
			{
				explorerIniFile.SaveGuiToIni();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not write ini file:" + ex.Message);
			}
		}

		/// <summary>
		/// Makes the first accepted stream the selected one, opens the file with it, and then
		/// rebuilds the bound stream list.
		/// </summary>
		private void HandleAcceptedData(SettingsFileInfo settingsFileInfo, IList<FileStreamInfo> fileStreamInfoList, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
		{
			// With an empty list, the earlier selected stream and settings info stay and are used
			// again for the read below.
			if (fileStreamInfoList.Count > 0)
			{
				selectedFileStreamInfo = fileStreamInfoList[0];
				settingsFileInfoOfSelectedFile = settingsFileInfo;
				OnChanged("SelectedFileStreamIDs");
			}
			// Reads the file before the stream list is rebuilt, using the first stream as the one
			// to display.
			ReadAndDisplayRawData(settingsFileInfoOfSelectedFile, selectedFileStreamInfo.StreamID, forceOpenAbetFileDialog, forceOpenAnnotationFileDialog, forceOpenPanlabSmartEventsFileDialog);
			// Fills selectedFileStreamIDs from the accepted list; the list is cleared first, so
			// repeated opens do not add up.
			SelectedChannelsChanged(fileStreamInfoList);
			OnChanged("SelectedFileStreamInfo");
		}

		/// <summary>
		/// Builds the custom open dialog and its view model, loads the list of data files behind a
		/// wait cursor, and applies the stored window size.
		/// </summary>
		private DlgOpenFile CreateAndLoadDlgOpenFile()
		{
			DlgOpenFile dlgOpenFile = new DlgOpenFile();
			RawDataDlgOpenFileViewModel dataContext = new RawDataDlgOpenFileViewModel(dataExplorerSettings.PathToDataFiles, dataExplorerSettings.PathToConfigFiles, dlgOpenFile, dataExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(), isPanlabEnabled)
			{
				ForceOpenPanlabSmartEventsFileDialog = IsPanlabEnabled
			};
			// The previous cursor is kept and put back in finally, even if loading throws.
			Cursor overrideCursor = Mouse.OverrideCursor;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				List<string> list = dataContext.LoadDataFiles();
				if (list.Count > 0)
				{
					// Lists each file that failed to load, one per line, in a single message.
					string text = "The following file(s) could not be loaded:\n";
					foreach (string item in list)
					{
						text += item;
						text += "\n";
					}
					MessageBox.Show(text);
				}
			}
			finally
			{
				Mouse.OverrideCursor = overrideCursor;
			}
			dlgOpenFile.DataContext = dataContext;
			// A stored size is used only above 400 by 200, so a missing or zero value from the ini
			// file keeps the dialog's own size.
			if (explorerIniFile.FileOpenWindowWidth > 400)
			{
				dlgOpenFile.Width = explorerIniFile.FileOpenWindowWidth;
			}
			if (explorerIniFile.FileOpenWindowHeight > 200)
			{
				dlgOpenFile.Height = explorerIniFile.FileOpenWindowHeight;
			}
			return dlgOpenFile;
		}

		/// <summary>
		/// Gathers the side files for the data file by device type, works out the array index, and
		/// opens everything in the explorer under a wait cursor.
		/// </summary>
		private void ReadAndDisplayRawData(SettingsFileInfo settingsFileInfo, StreamID streamIDsForFile, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
		{
			// The full data path; the side file names below are made by adding extensions to it.
			string text = Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);
			string text2 = GetSmartEventFilename(forceOpenAnnotationFileDialog, text);
			string abetFilename = string.Empty;
			List<string> list = new List<string>();
			CampdenSessionIdentifier campdenSessionIdentifier = null;
			PanlabSmartEventFiles panlabSmartEventFiles = new PanlabSmartEventFiles();
			// Devices where IsCampdenDevice is true take their event and video files from
			// SelectCampdenAbetFilesFromFilenameList; W2100 and ME2100 devices use the video sync
			// file and the SMART event file; other devices use no side files.
			bool isCampdenDevice = settingsFileInfo.DeviceID.IsCampdenDevice();
			if (isCampdenDevice)
			{
				string videoFile = string.Empty;
				SelectCampdenAbetFilesFromFilenameList(settingsFileInfo, forceOpenAbetFileDialog, ref campdenSessionIdentifier, text, ref abetFilename, ref videoFile);
				list.Add(videoFile);
			}
			else if (settingsFileInfo.DeviceID.IsW2100Device() || settingsFileInfo.DeviceID.IsMe2100Device())
			{
				// Starts from the videos in the .msrv sync file; a chosen SMART event file below
				// may replace this list.
				list = GetVideoSyncFilenameList(settingsFileInfo);
				// The SMART event file sits next to the data file with the extension .msrp added.
				currentSmartEventFileName = text + ".msrp";
				ResultTuple resultTuple;
				// The SMART event file is read only when the user asked for it; a read error is
				// shown but not thrown.
				if (forceOpenPanlabSmartEventsFileDialog)
				{
					if (File.Exists(currentSmartEventFileName))
					{
						resultTuple = PanlabSmartFileHandling.Read(currentSmartEventFileName, settingsFileInfo.FileGuid, panlabSmartEventFiles);
						if (!resultTuple.IsOK())
						{
							MessageBox.Show("Error reading Panlab SMART event file " + currentSmartEventFileName + ": " + resultTuple.Message);
						}
					}
					else
					{
						resultTuple = ResultTuple.CreateFailTuple("File " + currentSmartEventFileName + " does not exist");
					}
				}
				else
				{
					// When not asked for, the result is a failure only if the feature is enabled,
					// which leads to the empty default entries below.
					resultTuple = isPanlabEnabled ? ResultTuple.CreateFailTuple("Panlab file " + currentSmartEventFileName + " not opened") : ResultTuple.CreateOkTuple();
				}
				// After any failure, one empty event-file entry is made for each serial number:
				// the selected serial in SCU multi-instance mode, otherwise each distinct serial
				// in the layout.
				if (!resultTuple.IsOK())
				{
					panlabSmartEventFiles.SmartEventFiles = new Dictionary<string, PanlabSmartEventFile>();
					if (settingsFileInfo.DeviceID.IsScuMultiInstance())
					{
						panlabSmartEventFiles.SmartEventFiles.Add(settingsFileInfo.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber, new PanlabSmartEventFile());
					}
					else
					{
						// GetSerialNumbers may repeat a serial, so the ContainsKey check stops a
						// duplicate-key exception.
						foreach (string serialNumber in settingsFileInfo.MeaLayout.GetSerialNumbers())
						{
							if (!panlabSmartEventFiles.SmartEventFiles.ContainsKey(serialNumber))
							{
								panlabSmartEventFiles.SmartEventFiles.Add(serialNumber, new PanlabSmartEventFile());
							}
						}
					}
				}
				// When asked for, the user edits the event-file choices; on success the choices
				// are written to the .msrp file and their valid videos become the video list.
				if (forceOpenPanlabSmartEventsFileDialog)
				{
					panlabSmartEventFiles.VideoFilePath = dataExplorerSettings.PathToPanlabVideoFiles;
					panlabSmartEventFiles.EventDataFilePath = dataExplorerSettings.PathToPanlabSmartEventFiles;
					panlabSmartEventFiles.DataFileGuid = settingsFileInfo.FileGuid;
					if (ExplorerWithEventsViewModel.HandlePanlabSmartEventFileSelection(panlabSmartEventFiles).IsOK())
					{
						PanlabSmartFileHandling.Write(currentSmartEventFileName, panlabSmartEventFiles);
						list = panlabSmartEventFiles.GetValidVideoFilenames();
					}
				}
				// This device path shows no side-file names, so both labels are cleared.
				AbetBaseFileName = string.Empty;
				VideoBaseFileName = string.Empty;
			}
			else
			{
				AbetBaseFileName = string.Empty;
				VideoBaseFileName = string.Empty;
			}
			// Starts from the stored index; for SCU devices, an index found from the headstage
			// serial numbers replaces it.
			int selectedArrayIndex = settingsFileInfo.SelectedArrayIndex;
			if (settingsFileInfo.DeviceID.IsScuDevice())
			{
				var (flag, num) = FetchSelectedArrayIndex(settingsFileInfo);
				if (flag)
				{
					selectedArrayIndex = num;
				}
			}
			Cursor overrideCursor = Mouse.OverrideCursor;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				// The array index is passed only for multiwell files (MultiwellType above 0); all
				// others use index 0.
				Tuple<ResultTuple, ResultTuple> tuple = ((RawDataExplorer)dataExplorer).OpenFile(text, campdenSessionIdentifier, abetFilename, text2, list, streamIDsForFile, (settingsFileInfo.MultiwellType > 0) ? selectedArrayIndex : 0, settingsFileInfo.DeviceID.IsCampdenDevice(), panlabSmartEventFiles, settingsFileInfo.AllInOneFile);
				BaseFileName = settingsFileInfo.FileName;
				// Item1 is the result of loading the data; Item2, which may be null, is checked
				// only when the data loaded.
				if (!tuple.Item1.IsOK())
				{
					MessageBox.Show("Could not load data file: " + text + "\n" + tuple.Item1.Message);
				}
				else if (tuple.Item2 != null && !tuple.Item2.IsOK())
				{
					MessageBox.Show(tuple.Item2.Message);
				}
			}
			finally
			{
				Mouse.OverrideCursor = overrideCursor;
			}
		}

		/// <summary>
		/// Finds the array whose name is a valid ME2100 headstage serial number. It looks in the
		/// multi-linear layout first, otherwise in the multiwell array info, and returns -1 with
		/// the flag false when none is found.
		/// </summary>
		private static (bool flagIdxHasBeenSet, int selectedArrayIndex) FetchSelectedArrayIndex(SettingsFileInfo settingsFileInfo)
		{
			int item = -1;
			Me2100ScuSettings me2100Settings = settingsFileInfo.DeviceID.Me2100Settings;
			// In ME2100 multi-instance mode nothing is searched, so the flag is always false.
			if (me2100Settings == null || !me2100Settings.IsMe2100MultiInstanceMode)
			{
				MultiLinearLayoutInfo multiLinearLayoutInfo = settingsFileInfo.MultiLinearLayoutInfo;
				if (multiLinearLayoutInfo != null)
				{
					// The first valid serial wins, and here the index is its position in the
					// multi-linear map.
					foreach (Item<KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>> item2 in multiLinearLayoutInfo.MultiLinear.WithIndex())
					{
						if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item2.Value.Key))
						{
							item = item2.Index;
							break;
						}
					}
				}
				else if (settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
				{
					// Here the index is the array's own ArrayIndex and not its position in the
					// list.
					foreach (ElectrodeArrayInfo multiwellArrayInfo in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
					{
						if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(multiwellArrayInfo.ArrayName))
						{
							item = multiwellArrayInfo.ArrayIndex;
							break;
						}
					}
				}
			}
			return (flagIdxHasBeenSet: item != -1, selectedArrayIndex: item);
		}

		/// <summary>
		/// Returns the annotation file: one the user picks when asked for, otherwise the .msra file
		/// next to the data file if it exists, otherwise empty.
		/// </summary>
		private string GetSmartEventFilename(bool forceOpenAnnotationFileDialog, string pathWithoutExtension)
		{
			if (forceOpenAnnotationFileDialog)
			{
				return SaveFileHelper(new OpenFileDialog(), pathWithoutExtension);
			}
			// For example, data path P\F gives P\F.msra.
			string text = pathWithoutExtension + ".msra";
			return File.Exists(text) ? text : string.Empty;
		}

		public string SaveAnnotationFile(string filePathWithoutExtension)
		{
			return SaveFileHelper(new SaveFileDialog(), filePathWithoutExtension);
		}

		/// <summary>
		/// Works for both open and save dialogs through the common FileDialog base, with .msra as
		/// the default filter; it returns empty when cancelled.
		/// </summary>
		private string SaveFileHelper(FileDialog fileDialog, string filePathWithoutExtension)
		{
			string defaultExt = ".msra";
			fileDialog.DefaultExt = defaultExt;
			fileDialog.Filter = "Video Annotation Files (*" + defaultExt + ")|*" + defaultExt;
			fileDialog.Filter += "|All files (*.*)|*.*";
			// GetDirectoryName returns null for a root or null path, and then the dialog keeps its
			// own start folder.
			string directoryName = Path.GetDirectoryName(filePathWithoutExtension);
			if (directoryName != null)
			{
				fileDialog.InitialDirectory = directoryName;
			}
			if (fileDialog.ShowDialog() == true)
			{
				return fileDialog.FileName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Finds the event and video files that belong to the recording, asks the user for any that
		/// are missing, and then updates the session identifier stored in the event files.
		/// </summary>
		private void SelectCampdenAbetFilesFromFilenameList(SettingsFileInfo settingsFileInfo, bool forceOpenAbetFileDialog, ref CampdenSessionIdentifier campdenSessionIdentifier, string pathWithoutExtension, ref string abetFilename, ref string videoFilename)
		{
			Guid fileGuid = settingsFileInfo.FileGuid;
			string pathToDataFiles = settingsFileInfo.PathToDataFiles;
			string pathToCampdenAbetFiles = dataExplorerSettings.PathToCampdenAbetFiles;
			string pathToCampdenVideoFiles = dataExplorerSettings.PathToCampdenVideoFiles;
			// Looks up the files by the recording's Guid and says for each one whether it was not
			// found.
			AbetFileHandling.CheckIfAbetFileIsFound(fileGuid, pathToDataFiles, pathToCampdenAbetFiles, pathToCampdenVideoFiles, ref campdenSessionIdentifier, ref abetFilename, ref videoFilename, out bool abetFileIsMissing, out bool videoFileIsMissing);
			// The selector opens when a file is missing or the user asked for it; if the selector
			// fails, the names found so far are shown and the session identifier is left
			// unchanged.
			if (abetFileIsMissing || videoFileIsMissing || forceOpenAbetFileDialog)
			{
				bool flag = TormeraFileSelector.SelectTormeraFiles(pathWithoutExtension, settingsFileInfo.FileName, dataExplorerSettings.PathToCampdenAbetFiles, dataExplorerSettings.PathToCampdenVideoFiles, abetFileIsMissing, videoFileIsMissing, forceOpenAbetFileDialog, out Tuple<string, string> abetNameAndVideoFilename).IsOK();
				if (!flag)
				{
					AbetBaseFileName = ((abetFilename != string.Empty) ? Path.GetFileName(abetFilename) : string.Empty);
					VideoBaseFileName = ((videoFilename != string.Empty) ? Path.GetFileName(videoFilename) : string.Empty);
					return;
				}
				// Only the missing files are replaced by the user's choice, unless the user asked,
				// in which case both are.
				if (abetFileIsMissing || forceOpenAbetFileDialog)
				{
					abetFilename = abetNameAndVideoFilename.Item1;
				}
				if (videoFileIsMissing || forceOpenAbetFileDialog)
				{
					videoFilename = abetNameAndVideoFilename.Item2;
				}
			}
			AbetBaseFileName = ((abetFilename != string.Empty) ? Path.GetFileName(abetFilename) : string.Empty);
			VideoBaseFileName = ((videoFilename != string.Empty) ? Path.GetFileName(videoFilename) : string.Empty);
			// When there is a video but no event file, the video is renamed to the data file's
			// base name and keeps its own folder and extension; for example, C:\v\cam01.mp4 with
			// run7.msrs becomes C:\v\run7.mp4.
			if (string.IsNullOrEmpty(abetFilename) && !string.IsNullOrEmpty(videoFilename))
			{
				string directoryName = Path.GetDirectoryName(videoFilename);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(settingsFileInfo.FileName);
				if (fileNameWithoutExtension != null)
				{
					// Without a folder in the video path, the configured video folder is used.
					string newFileName = ((directoryName == null) ? Path.Combine(dataExplorerSettings.PathToCampdenVideoFiles, fileNameWithoutExtension) : Path.Combine(directoryName, fileNameWithoutExtension));
					string extension = Path.GetExtension(videoFilename);
					newFileName += extension;
					Trace.TraceInformation("renaming video file from {0} to {1}", videoFilename, newFileName);
					// If the rename fails, the error is only traced and videoFilename keeps the
					// old name.
					if (videoFilename != newFileName)
					{
						try
						{
							File.Move(videoFilename, newFileName);
							videoFilename = newFileName;
						}
						catch (Exception ex)
						{
							Trace.TraceInformation("Could not rename video file: " + ex.Message);
						}
					}
				}
			}
			// With no stored identifier, a new one is made only when an event file exists; it is
			// written into that file.
			if (campdenSessionIdentifier == null)
			{
				if (!string.IsNullOrEmpty(abetFilename))
				{
					campdenSessionIdentifier = new CampdenSessionIdentifier(settingsFileInfo.FileGuid, writeToFile: true, abetFilename, videoFilename);
					Events events = Events.FromFile(campdenSessionIdentifier.AbetFilename);
					events.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
					events.SaveFile(campdenSessionIdentifier.AbetFilename);
				}
				return;
			}
			// The old event file's identifier is cleared first, so that when the same file is
			// stamped again below, the new identifier is the last one written.
			if (!string.IsNullOrEmpty(campdenSessionIdentifier.AbetFilename))
			{
				Events events2 = Events.FromFile(campdenSessionIdentifier.AbetFilename);
				events2.SessionIdentifier = new CampdenSessionIdentifier(string.Empty).GetSessionIdentifierString();
				events2.SaveFile(campdenSessionIdentifier.AbetFilename);
			}
			// Without an event file the identifier is dropped, and the caller then gets null.
			if (string.IsNullOrEmpty(abetFilename))
			{
				campdenSessionIdentifier = null;
				return;
			}
			// The existing identifier is pointed at the current files, and its string is written
			// into the event file.
			campdenSessionIdentifier.AbetFilename = abetFilename;
			campdenSessionIdentifier.Guid = settingsFileInfo.FileGuid;
			campdenSessionIdentifier.PathToVideoFiles = (videoFilename.IsEmpty() ? string.Empty : Path.GetDirectoryName(videoFilename));
			campdenSessionIdentifier.VideoFilename = (videoFilename.IsEmpty() ? string.Empty : Path.GetFileName(videoFilename));
			Events events3 = Events.FromFile(campdenSessionIdentifier.AbetFilename);
			events3.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
			events3.SaveFile(campdenSessionIdentifier.AbetFilename);
		}

		/// <summary>
		/// Returns the videos listed in the recording's .msrv sync file that exist in the data
		/// folder; any read or Guid error gives an empty list.
		/// </summary>
		private List<string> GetVideoSyncFilenameList(SettingsFileInfo settingsFileInfo)
		{
			string pathToDataFiles = settingsFileInfo.PathToDataFiles;
			List<string> list = new List<string>();
			// The sync file name uses BaseFileName, while the other side files are built from
			// FileName.
			string pathToVideoSyncFile = Path.Combine(pathToDataFiles, settingsFileInfo.BaseFileName + ".msrv");
			if (ReadVideoSyncFile(pathToVideoSyncFile, settingsFileInfo.FileGuid, out var videosFilesList).IsOK() && videosFilesList != null && videosFilesList.Count > 0)
			{
				foreach (string item in videosFilesList)
				{
					// Names in the sync file are taken as relative to the data folder.
					string item2 = Path.Combine(pathToDataFiles, item);
					if (File.Exists(item2))
					{
						list.Add(item2);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Reads the sync file and returns its video names only if its header Guid equals the Guid
		/// passed as videoFilename; a missing file, a read error and a Guid mismatch each give a
		/// failure result with an empty list.
		/// </summary>
		private ResultTuple ReadVideoSyncFile(string pathToVideoSyncFile, Guid videoFilename, out List<string> videosFilesList)
		{
			videosFilesList = new List<string>();
			if (!File.Exists(pathToVideoSyncFile))
			{
				return ResultTuple.CreateFailTuple("File " + pathToVideoSyncFile + " not found!");
			}
			ResultTuple resultTuple = VideoSyncFileHandling.Read(pathToVideoSyncFile, out var videoSyncFile);
			if (!resultTuple.IsOK() || videoSyncFile == null || videoSyncFile.Header == null)
			{
				return ResultTuple.CreateFailTuple("Error reading file: " + resultTuple.Message);
			}
			if (!videoSyncFile.Header.FileGuid.Equals(videoFilename))
			{
				return ResultTuple.CreateFailTuple("Guid does not match expected recording Guid!");
			}
			videosFilesList = videoSyncFile.VideoFileNames;
			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Enabled once a file has been opened, because ReadAndDisplayRawData sets BaseFileName.
		/// </summary>
		private bool ShowFileInfoCanExecute(object arg)
		{
			return !string.IsNullOrEmpty(BaseFileName);
		}

		/// <summary>
		/// Shows the file info dialog with a newly made view model and no data from this view
		/// model.
		/// </summary>
		private void ShowFileInfoDialog(object obj)
		{
			DlgFileInfo dlgFileInfo = new DlgFileInfo();
			DlgFileInfoViewModel dataContext = new DlgFileInfoViewModel();
			dlgFileInfo.DataContext = dataContext;
			dlgFileInfo.ShowDialog();
		}

		/// <summary>
		/// Gives the analog display the auxiliary layout, with the current offset in milliseconds.
		/// </summary>
		public void SetAuxiliaryLayout(MeaLayout auxiliaryMeaLayout)
		{
			ExplorerDataDisplayVm.AnalogDisplayViewModel.SetLayout(auxiliaryMeaLayout, ExplorerDataDisplayVm.TimeOffsetInMilliSec);
		}

		/// <summary>
		/// The cast requires the display view model to also be an
		/// AnalyzerOverviewZoomDisplayViewModel, whose voltage range is passed on.
		/// </summary>
		public void SetLayout(MeaLayout meaLayout, int arrayIndex)
		{
			ExplorerDataDisplayVm.ExplorerOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, ExplorerDataDisplayVm.TimeOffsetInMilliSec, ExplorerDataDisplayVm.TimeIntervalInMilliSec, ((AnalyzerOverviewZoomDisplayViewModel)ExplorerDataDisplayVm).ActualVoltageResolutionInterval);
		}

		/// <summary>
		/// Replaces the events view model with one bound to the view's events control.
		/// </summary>
		public void SetView(RawDataExplorerUI view)
		{
			explorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
		}

		/// <summary>
		/// Refills the serial number list and sets the selection without going through the property
		/// setter.
		/// </summary>
		public void InitMultiLinearSerialNumbers(List<SerialNumberInfo> multiLinearSerialNumbers, SerialNumberInfo selectedSerialNumber)
		{
			AvailableMultiLinearSerialNumbers.Clear();
			foreach (SerialNumberInfo multiLinearSerialNumber in multiLinearSerialNumbers)
			{
				AvailableMultiLinearSerialNumbers.Add(multiLinearSerialNumber);
			}
			// Writing the field skips the setter, so no array change is sent back to the explorer
			// and the settings info is not changed.
			selectedMultiLinearSerialNumber = selectedSerialNumber;
			OnChanged("SelectedMultiLinearSerialNumber");
		}

		/// <summary>
		/// Opens a file given by path without any dialog, but only if it exists, its settings info
		/// can be read, and it has an analog data stream.
		/// </summary>
		public void SetDataFileToOpen(string dataFileToOpen)
		{
			if (!string.IsNullOrEmpty(dataFileToOpen) && File.Exists(dataFileToOpen) && SettingsFileInfo.GetSettingsFileInfoForFileList(dataFileToOpen, dataExplorerSettings.PathToConfigFiles, out var fileInfo).IsOK())
			{
				StreamID streamID = null;
				// The first analog data stream is used, and only when the file has electrode raw
				// data; otherwise nothing is opened.
				if (fileInfo.HasElectrodeRawData)
				{
					foreach (StreamID streamID2 in fileInfo.StreamIDs)
					{
						if (streamID2.SpecificType == EnStreamSpecificType.AnalogData)
						{
							streamID = streamID2;
							break;
						}
					}
				}
				if (streamID != null)
				{
					ReadAndDisplayRawData(fileInfo, streamID, forceOpenAbetFileDialog: false, forceOpenAnnotationFileDialog: false, forceOpenPanlabSmartEventsFileDialog: false);
				}
			}
		}

		/// <summary>
		/// Stores the active flag and raises a change notification.
		/// </summary>
		public void HandleFileOpened(bool panlabActive)
		{
			isPanlabActive = panlabActive;
			OnChanged("isPanlabEnabled");
		}

		/// <summary>
		/// Sets the analysis window to the whole recording. Microseconds times 1000 divided by 100
		/// gives TimeSpan ticks of 100 ns; for example, 2,500,000 µs gives 25,000,000 ticks, which
		/// is 2.5 s.
		/// </summary>
		public void SetDuration(long startTimeInMicroSeconds, long durationInMicroSeconds)
		{
			// Setting AnalysisStartTime after the bounds also moves MinimalAnalysisStopTime to the
			// start, through its setter.
			MinimalAnalysisStartTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
			MaximalAnalysisStartTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
			AnalysisStartTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
			MinimalAnalysisStopTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
			// Compares the current stop time in microseconds (milliseconds times 1000) with the
			// duration. The two branches set the stop time and its maximum in opposite order,
			// depending on whether the stop time goes down or up.
			if ((double)(analysisStopTime.TotalMilliseconds * 1000.0) > (double)durationInMicroSeconds)
			{
				AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
				MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
			}
			else
			{
				// Setting AnalysisStopTime also sets MaximalAnalysisStartTime to the duration,
				// through its setter.
				MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
				AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
			}
			CurrentDateTimePartStart = DateTimePart.Second;
			CurrentDateTimePartStop = DateTimePart.Second;
			OnChanged("AllowAnalysisStartStopTimeChanges");
		}

		/// <summary>
		/// A serial number or layout name with its array index, listed for the user to choose from;
		/// two entries are equal when both values match, and DisplayString is not compared.
		/// </summary>
		public class SerialNumberInfo : IEquatable<SerialNumberInfo>
		{
			private string serialOrLayout;

			private int arrayIndex;

			public string SerialOrLayout
			{
				get
				{
					return serialOrLayout;
				}
				set
				{
					serialOrLayout = value;
				}
			}

			public int ArrayIndex
			{
				get
				{
					return arrayIndex;
				}
				set
				{
					arrayIndex = value;
				}
			}

			public string DisplayString { get; set; }

			public SerialNumberInfo(string serialOrLayout, int arrayIndex, string displayString)
			{
				SerialOrLayout = serialOrLayout;
				ArrayIndex = arrayIndex;
				DisplayString = displayString;
			}

			public override bool Equals(object o)
			{
				return Equals(o as SerialNumberInfo);
			}

			/// <summary>
			/// Mixes the hash of the string with the index; for example, a null string with index 3
			/// gives 0 * 397 ^ 3 = 3.
			/// </summary>
			public override int GetHashCode()
			{
				return ((SerialOrLayout != null) ? SerialOrLayout.GetHashCode() : 0) * 397 ^ ArrayIndex;
			}

			/// <summary>
			/// Null is never equal, the same instance always is, and otherwise both fields must
			/// match.
			/// </summary>
			public bool Equals(SerialNumberInfo other)
			{
				if ((object)other == null)
				{
					return false;
				}
				if ((object)this == (object)other)
				{
					return true;
				}
				// string.Equals compares ordinally and treats two null strings as equal.
				return string.Equals(serialOrLayout, other.serialOrLayout) && arrayIndex == other.arrayIndex;
			}
		}
	}
}
