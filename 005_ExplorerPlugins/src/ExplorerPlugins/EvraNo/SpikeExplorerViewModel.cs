/*
 * Opens a recorded data file in a spike explorer window through one of two dialogs, works out
 * which companion files belong to it, and hands everything to the SpikeExplorer held in
 * dataExplorer, which loads, displays and exports the data. fileOpen_Executed picks the file and
 * its streams. InitializeFileOpening merges the streams per source instrument.
 * setSelectedFileStream then resolves the event, annotation, video and smart-event files and the
 * array index before calling OpenFile. Settings come from dataExplorerSettings, which the main
 * constructor takes from the explorer, and the ini file created in CreateNewSettingsInstances
 * stores the size of the open dialog. Bound views learn of changes through OnChanged, and user
 * actions arrive as ActionCommand objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using Branelor.VideoControl.Sync;
using BranelorDisplayControls.EventExplorerDisplay;
using BranelorDisplayControls.ExplorerDisplay;
using BranelorDisplayControls.SpikeDisplay;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using NorneMex.Core.Streams;
using CyriVan.MeaLayoutDisplay;
using Microsoft.Win32;
using CampdenDataHandling;
using AldaDex;
using LiEvent;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.ValreMex;
using ExplorerPlugins.EvraNo;
using ExplorerPlugins.EvraNo.Export;
using WpfTools.MVVM;

namespace ExplorerPlugins.EvraNo
{
    public class SpikeExplorerViewModel : ExplorerWithEventsViewModel
    {
        /// <summary>
        /// Created in CreateNewSettingsInstances from the user config path. CreateFileOpenDialog
        /// reads the stored dialog size from it and HandleClosingFileOpenDialog writes the size
        /// back, so both need the main constructor to have run.
        /// </summary>
        private ExplorerIniFile explorerIniFile;
        /// <summary>
        /// Each DlgExportViewModel opened by CmdEventExport_Executed receives this same instance.
        /// </summary>
        private ExportSettings dlgExportSettings;

        public ICommand CmdFileOpen { get; private set; }
        public ICommand CmdExplore { get; set; }
        public ICommand CmdSyncVideoFilename { get; set; }       
        public ICommand CmdShowFileInfo { get; set; }
        public ICommand CmdEventExport { get; set; }

        /// <summary>
        /// A typed view of the base-class explorerDisplayVm that yields null for any other type.
        /// Both constructors store a SpikeExplorerDisplayViewModel there, so the members here read
        /// it without null checks.
        /// </summary>
        public SpikeExplorerDisplayViewModel SpikeExplorerDisplayVm
        {
            get
            {               
                return explorerDisplayVm as SpikeExplorerDisplayViewModel;
            }
        }

        public ObservableCollection<int> AvailableChannels { get; private set; }

        public ObservableCollection<DataStreamInfo> AvailableTriggerEventStreams { get; set; }

        public ObservableCollection<Tuple<string, int>> AvailableMultiLinearSerialNumbers { get; set; }

        private Tuple<string, int> selectedMultiLinearSerialNumber;
        public Tuple<string, int> SelectedMultiLinearSerialNumber
        {
            get
            {
                return selectedMultiLinearSerialNumber;
            }
            set
            {
                // A null selection leaves the stored value and the array untouched, but the change
                // notification below is still raised.
                if (value != null)
                {
                    selectedMultiLinearSerialNumber = value;
                    // The array index is the Item2 of the last available entry whose serial string
                    // equals the selected one, or -1 if none matches. For example, with entries
                    // ("A", 0) and ("B", 2), selecting "B" gives 2.
                    int arrayIndex = -1;
                    foreach (var item in AvailableMultiLinearSerialNumbers.WithIndex())
                    {
                        if (item.Value.Item1 == selectedMultiLinearSerialNumber.Item1)
                        {
                            arrayIndex = item.Value.Item2;
                        }
                    }
                    
                     // Pushes the new array to the explorer and records it in the settings info of
                     // the open file, which InitializeFileOpening assigns.
                     dataExplorer.HandleSelectedArrayChanged(false, arrayIndex);
                     settingsFileInfoOfSelectedFile.SelectedArrayIndex = arrayIndex;
                }
                
                OnChanged("SelectedMultiLinearSerialNumber");
            }
        }

        private bool allowHeadstageSelection;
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

        public int SelectedTriggerEventStreamIndex { get; set; }

        private string userDefinedInstrumentName = null;
        public string UserDefinedInstrumentName
        {
            // An unset name falls back to the fixed title.
            get { return userDefinedInstrumentName == null ? "Spike Explorer" : userDefinedInstrumentName; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");

                // The shortened name is derived from this one, cut to 16 characters, so it is
                // notified as well.
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }

        public string ShortenedUserDefinedInstrumentName => CaldaNor.StringTools.Truncate(UserDefinedInstrumentName, 16);

        public string PathToDataFiles
        {
            get { return dataExplorerSettings.PathToDataFiles; }
            set
            {
                dataExplorerSettings.PathToDataFiles = value;
                OnChanged("PathToDataFiles");
            }
        }

        /// <summary>
        /// Display form of the data path, shortened to 60 characters.
        /// </summary>
        public string ShortenedPathToDataFiles => StringTools.ShortenPathname(dataExplorerSettings.PathToDataFiles, 60);

        private string baseFileName;
        public string BaseFileName
        {
            get { return baseFileName; }
            set
            {
                baseFileName = value;
                OnChanged("BaseFileName");
            }
        }

        private string abetBaseFileName;
        public string AbetBaseFileName
        {
            get { return abetBaseFileName; }
            set
            {
                abetBaseFileName = value;
                OnChanged("AbetBaseFileName");
                // The visibility is derived from this name, so its notification goes out with it.
                // An empty or null name collapses the label.
                OnChanged("AbetBaseFileNameVisibility");
            }
        }

        private string videoBaseFileName;
        public string VideoBaseFileName
        {
            get { return videoBaseFileName; }
            set
            {
                videoBaseFileName = value;
                OnChanged("VideoBaseFileName");
                // As with the event file name, the label visibility follows this value and is
                // collapsed when it is empty or null.
                OnChanged("VideoBaseFileNameVisibility");
            }
        }

        public Visibility AbetBaseFileNameVisibility => string.IsNullOrEmpty(AbetBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

        public Visibility VideoBaseFileNameVisibility => string.IsNullOrEmpty(VideoBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

        private FileStreamInfo selectedFileStreamInfo;
        public FileStreamInfo SelectedFileStreamInfo
        {
            get { return this.selectedFileStreamInfo; }
            set
            {
                this.selectedFileStreamInfo = value;
                OnChanged("SelectedFileStreamInfo");

                // Changing the selection makes the explorer display that entry's cutout and
                // timestamp streams, while a null selection only notifies. InitializeFileOpening
                // writes the backing field instead, so opening a file does not trigger this
                // display call.
                if (selectedFileStreamInfo != null)
                {
                    ((SpikeExplorer)dataExplorer).DisplaySelectedStreamData (false, selectedFileStreamInfo.StreamIDCutouts, selectedFileStreamInfo.StreamIDTimestamps);
                }
            }
        }

        private ObservableCollection<FileStreamInfo> selectedFileStreamIDs;
        public ObservableCollection<FileStreamInfo> SelectedFileStreamIDs
        {
            get { return selectedFileStreamIDs; }
            set
            {
                selectedFileStreamIDs = value;
                OnChanged("SelectedFileStreamIDs");               
            }
        }

        public Visibility FileStreamInfoVisibility { get; set; }

        /// <summary>
        /// Handling of the selected file streams, combining cutouts and timestamps per source instrument
        /// </summary>
        /// <param name="selectedFileStreams"></param>
        private void HandleFileStreamSelection(IList<FileStreamInfo> selectedFileStreams)
        {
            // Merges the chosen streams into one entry per source instrument, matched on
            // SourceInstrumentGuid and SourceInstrumentInstance against the stream's source
            // instrument ID. The collection is rebuilt from scratch on each call. When a later
            // FileStreamInfo matches an existing entry, its cutout or timestamp stream is copied
            // onto that entry, which is the caller's own object, instead of adding a second row.
            // Example: X with cutouts only and Y with timestamps only from the same instrument end
            // up as one row, X, holding both.
            selectedFileStreamIDs.Clear();
            foreach (FileStreamInfo f in selectedFileStreams)
            {
                var streamIDCutouts = f.StreamIDCutouts;
                if (streamIDCutouts != null)
                {
                    var previouslySelected = selectedFileStreamIDs.ToList().Find(b => b.SourceInstrumentGuid == streamIDCutouts.SourceInstrumentID.Guid && b.SourceInstrumentInstance == streamIDCutouts.SourceInstrumentID.Instance);
                    if (previouslySelected != null)
                    {
                        // Only a stream whose specific type is Cutouts replaces the entry's cutout
                        // stream; any other type leaves the existing entry unchanged.
                        if (streamIDCutouts.SpecificType == EnStreamSpecificType.Cutouts)
                        {
                            previouslySelected.StreamIDCutouts = streamIDCutouts;
                        }                        
                    }
                    else
                    {
                        if (streamIDCutouts.SpecificType == EnStreamSpecificType.Cutouts)
                        {
                            f.StreamIDCutouts = streamIDCutouts;
                        }
                        selectedFileStreamIDs.Add(f);
                    }
                }
                // Checked separately from the cutouts. An entry holding both is first added above
                // and can then be found again here as its own match.
                var streamIDTimestamps = f.StreamIDTimestamps;
                if (streamIDTimestamps != null)
                {
                    var previouslySelected = selectedFileStreamIDs.ToList().Find(b => b.SourceInstrumentGuid == streamIDTimestamps.SourceInstrumentID.Guid && b.SourceInstrumentInstance == streamIDTimestamps.SourceInstrumentID.Instance);
                    if (previouslySelected != null)
                    {
                        if (streamIDTimestamps.SpecificType == EnStreamSpecificType.Timestamps)
                        {
                            previouslySelected.StreamIDTimestamps = streamIDTimestamps;
                        }                        
                    }
                    else
                    {
                        if (streamIDTimestamps.SpecificType == EnStreamSpecificType.Timestamps)
                        {
                            f.StreamIDTimestamps = streamIDTimestamps;
                        }
                        selectedFileStreamIDs.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// SpikeExplorerViewModel
        /// Must have a default constructor in case loaded in the SCA process
        /// </summary>
        public SpikeExplorerViewModel()
        {
            // Assigns no dataExplorer, settings, commands or collections. The command properties
            // therefore stay null, and members that use dataExplorer, dataExplorerSettings or
            // explorerIniFile find them unset.
            allowHeadstageSelection = true;

            explorerDisplayVm = new SpikeExplorerDisplayViewModel(new SpikeExplorerDisplaySettings());

            this.MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();

            explorerEventsViewModel = new EventsExplorerCtrlViewModel();
            this.dlgExportSettings = new ExportSettings();
        }

        /// <summary>
        /// SpikeExplorerViewModel
        /// </summary>
        /// <param name="spikeExplorer"></param>
        /// <param name="options"></param>
        /// <param name="recorderDataFilePath"></param>
        public SpikeExplorerViewModel(SpikeExplorer spikeExplorer, OfflineExplorerOptions options, string recorderDataFilePath)
        {            
            // dataExplorer and dataExplorerSettings are set first because
            // CreateNewSettingsInstances below calls dataExplorer.SetExploreInterval and reads the
            // user config path from the settings.
            this.dataExplorer = spikeExplorer;
            dataExplorerSettings = spikeExplorer.SpikeExplorerSettings;

            this.CmdFileOpen = new ActionCommand(this.fileOpen_Executed, this.fileOpen_CanExecute);
            this.CmdExplore = new ActionCommand(this.explore_Executed, this.explore_CanExecute);
            this.CmdSyncVideoFilename = new ActionCommand(this.CmdSyncVideoFilename_Executed, this.CmdSyncVideoFilename_CanExecute);
            this.CmdEventExport = new ActionCommand(this.CmdEventExport_Executed, this.CmdEventExport_CanExecute);
            AvailableChannels = new ObservableCollection<int>();
            AvailableTriggerEventStreams = new ObservableCollection<DataStreamInfo>();
            AvailableMultiLinearSerialNumbers = new ObservableCollection<Tuple<string, int>>();

            // create new ViewModels
            this.CreateNewSettingsInstances(((SpikeExplorerSettings)this.dataExplorerSettings).SpikeExplorerDisplaySettings);
            // Array selection and panel button events from the layout control are forwarded to the
            // explorer by the handlers further down.
            this.MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
            MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += MeaLayoutDisplayCtrlViewModel_OnSelectedArrayChanged;
            MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += MeaLayoutDisplayCtrlViewModel_EvtPanelButtonClicked;
            

            this.dlgExportSettings = new ExportSettings();

            // Starts with an empty FileStreamInfo as the selection; writing the field directly
            // skips the setter's display call.
            selectedFileStreamIDs = new ObservableCollection<FileStreamInfo>();
            selectedFileStreamInfo = new FileStreamInfo();
            // The IsPanlabEnabled option is copied once here, and CreateFileOpenDialog passes it
            // on to the open dialog.
            isPanlabEnabled = options.IsPanlabEnabled;
            explorerDisplayVm.DefaultExportDataDirectory = recorderDataFilePath;
            // Decides which of the two open paths fileOpen_Executed takes.
            OpenWithFileDialog = dataExplorerSettings.OpenFileWithFileDialog;
        }

        public void SetDataPath(OfflineEplorerDataPaths dataPaths)
        {
            // Only the display's default export directory changes; the data path in the settings
            // stays as it is.
            explorerDisplayVm.DefaultExportDataDirectory = dataPaths.RecorderDataPath;
        }

        private void CmdSyncVideoFilename_Executed(object param)
        {
            this.dataExplorer.SendSyncVideoFilename();
        }

        private bool CmdSyncVideoFilename_CanExecute(object param)
        {
            return true;
        }

        private void CmdEventExport_Executed(object param)
        {
            // The dialog starts from the current data path, and ViewModel_EvtExport1 runs the
            // export when the dialog raises EvtExport. The handler is removed after the modal
            // ShowDialog returns, so each dialog instance has its own subscription.
            var viewModel = new DlgExportViewModel(dlgExportSettings, PathToDataFiles);
            viewModel.EvtExport += ViewModel_EvtExport1;

            var dlgExport = new DlgExport() { DataContext = viewModel };
            // The progress spinner is bound to the same view model as the dialog.
            dlgExport.ProgressSpinnerCtrl.DataContext = viewModel;

            dlgExport.ShowDialog();
            viewModel.EvtExport -= ViewModel_EvtExport1;
        }

        private async void ViewModel_EvtExport1(object sender, DlgExportViewModel.ExportEventArgs e)
        {

            var dlgExport = sender as DlgExportViewModel;

            // Marks the dialog busy, runs the explorer's ExportAsync on a thread-pool thread and
            // awaits it, then marks the dialog finished. A sender of another type skips both
            // dialog calls, but the export still runs.
            dlgExport?.StartExport();

            await Task.Run(() => ((SpikeExplorer)this.dataExplorer).ExportAsync(e.FileName, e.ExportSettings));
            dlgExport?.EndExport();
        }

        private bool CmdEventExport_CanExecute(object param)
        {
            return true;
        }

        private void explore_Executed(object param)
        {
            // The second argument is the end time, offset plus interval. For example, an offset of
            // 2 s and an interval of 5 s explores from 2 s to 7 s.
            dataExplorer.Explore(SpikeExplorerDisplayVm.TimeOffsetInSec, SpikeExplorerDisplayVm.TimeIntervalInSec + SpikeExplorerDisplayVm.TimeOffsetInSec);
        }

        private bool explore_CanExecute(object param)
        {
            return true;
        }

        private bool fileOpen_CanExecute(object param)
        {
            return true;
        }
        
        /// <summary>
        /// Returns (false, "") when the dialog is cancelled or gives no name, and otherwise (true,
        /// chosen path). CheckFileExists makes the dialog accept only existing files.
        /// </summary>
        private (bool, string) ChangePath()
        {
            var defaultFile = string.Empty;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".msrs"; // Default file extension
            dlg.Filter = "Solnenor Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*"; // Filter files by extension
            dlg.InitialDirectory = dataExplorerSettings.PathToDataFiles;
            dlg.CheckFileExists = true;
            if (dlg.ShowDialog() == true)
            {
                defaultFile = dlg.FileName;
            }
                
               
            if (defaultFile == string.Empty)
            {
                return (false, defaultFile);
            }

            return (true, defaultFile);
        }

        private void fileOpen_Executed(object param)
        {
            var filename = string.Empty;
            // There are two paths. One is the standard file dialog followed by the settings lookup
            // below. The other is the application's own DlgOpenFile, which opens the file itself
            // and returns early.
            if (OpenWithFileDialog)
            {
                (var changePath, var defaultFile) = ChangePath();
                filename = defaultFile;

                if (!changePath)
                {
                    return;
                }

            }
            else
            {
                var dlg = CreateFileOpenDialog();
                var viewModel = dlg.DataContext as SpikeExplorerDlgOpenFileViewModel;

                var result = dlg.ShowDialog();
                if (result == true)
                {
                    // Confirming the dialog without choosing a file does nothing, and the window
                    // size is then not saved either.
                    if (viewModel.SelectedFileInfo == null)
                    {
                        return;
                    }
                    InitializeFileOpening(viewModel.SelectedFileInfo.SettingsFileInfo, viewModel.SelectedFileStreamIDs, viewModel.ForceOpenAbetFileDialog, viewModel.ForceOpenAnnotationFileDialog, viewModel.ForceOpenPanlabSmartEventsFileDialog);
                    HandleClosingFileOpenDialog(dlg);  // do not write directly to ini-file because of threads
                }
                return;
            }
            // The chosen directory becomes the starting folder of the next dialog, even if the
            // settings lookup then fails.
            dataExplorerSettings.PathToDataFiles = Path.GetDirectoryName(filename);
            SettingsFileInfo settingsFileInfo;
            // If no settings info is found for the file, the method ends without any message.
            if (SettingsFileInfo.GetSettingsFileInfoForFileList(filename, dataExplorerSettings.PathToConfigFiles, out settingsFileInfo).IsOK())
            {
                List<FileStreamInfo> selectedFileStreams = new List<FileStreamInfo>();
                DlgOpenFileViewModel.CreateStreamList(selectedFileStreams, settingsFileInfo.StreamIDs, EnExplorerType.SpikeExplorer);
                // The stream list is built for this explorer type. An empty result aborts with a
                // message, so InitializeFileOpening always gets a non-empty list on this path.
                if (selectedFileStreams.Count == 0)
                {
                    MessageBox.Show("Could not open file " + filename + ". No compatible stream found");
                    return;
                }

                // No forced dialogs are requested on this path, so companion files are only found
                // automatically.
                InitializeFileOpening(settingsFileInfo, selectedFileStreams, false, false, false);
                return;
            }
        }

        private void HandleClosingFileOpenDialog (DlgOpenFile dlg)
        {
            // The cast truncates a fractional size, so 812.6 becomes 812. A failed ini write is
            // reported and stops nothing else.
            explorerIniFile.FileOpenWindowWidth = (int)dlg.Width;
            explorerIniFile.FileOpenWindowHeight = (int)dlg.Height;
            try
            {
                explorerIniFile.SaveGuiToIni();
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not write ini file:" + e.Message);
            }
       }
        private void InitializeFileOpening(SettingsFileInfo settingsFileInfo, IList<FileStreamInfo> selectedFileStreams, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
        {

            // Expects at least one stream, because the first entry of the given list, not of the
            // merged collection, becomes the selection. The settings info is stored before
            // setSelectedFileStream runs, because SelectedMultiLinearSerialNumber later writes the
            // array index into it. SelectedFileStreamInfo is notified only after the open attempt.
            HandleFileStreamSelection(selectedFileStreams);
            selectedFileStreamInfo = selectedFileStreams[0];
            this.settingsFileInfoOfSelectedFile = settingsFileInfo;
            OnChanged("SelectedFileStreamIDs");
           
            setSelectedFileStream(settingsFileInfoOfSelectedFile, selectedFileStreamInfo.StreamIDCutouts, selectedFileStreamInfo.StreamIDTimestamps, forceOpenAbetFileDialog, forceOpenAnnotationFileDialog, forceOpenPanlabSmartEventsFileDialog);
            OnChanged("SelectedFileStreamInfo");
        }

        private DlgOpenFile CreateFileOpenDialog()
        {

            var dlg = new DlgOpenFile();
            // The dialog view model receives the data and config paths, the dialog itself, the
            // vendor check and isPanlabEnabled. ForceOpenPanlabSmartEventsFileDialog starts equal
            // to IsPanlabEnabled, and fileOpen_Executed reads it back after the dialog closes.
            var viewModel = new SpikeExplorerDlgOpenFileViewModel(dataExplorerSettings.PathToDataFiles, dataExplorerSettings.PathToConfigFiles, dlg, dataExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(), isPanlabEnabled);
            var forceOpenPanlabIvisDialog = IsPanlabEnabled;
            viewModel.ForceOpenPanlabSmartEventsFileDialog = forceOpenPanlabIvisDialog;
            {
                var old = Mouse.OverrideCursor;
                try
                {
                    // The wait cursor shows while the file list loads, and finally restores the
                    // previous cursor even if loading throws. Each file that failed is listed on
                    // its own line in one message box.
                    Mouse.OverrideCursor = Cursors.Wait;
                    var failedFiles = viewModel.LoadDataFiles();
                    if (failedFiles.Count > 0)
                    {
                        string message = "The following file(s) could not be loaded:\n";
                        foreach (string s in failedFiles)
                        {
                            message += s;
                            message += "\n";
                        }
                        MessageBox.Show(message);
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = old;
                }
            }

            dlg.DataContext = viewModel;

            // Window size is securely within the main window, because main window is rather high(900 pixels) if not maximized
            if (explorerIniFile.FileOpenWindowWidth > 400)
            {
                dlg.Width = explorerIniFile.FileOpenWindowWidth;
            }

            if (explorerIniFile.FileOpenWindowHeight > 200)
            {
                dlg.Height = explorerIniFile.FileOpenWindowHeight;
            }
            return dlg;
        }

        private void setSelectedFileStream(SettingsFileInfo settingsFileInfo, StreamID sidCutouts, StreamID sidTimestamps, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
        {
            // Companion files are looked up relative to this full data file path, built from the
            // settings' directory and file name.
            var pathToDataFile = Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);

            // Computed for every device type. For a data path P it is the user's choice when
            // forced, otherwise P + ".msra" if that file exists, else empty.
            var annotationFileName = makeAbetFilename(forceOpenAnnotationFileDialog, pathToDataFile);

            var abetFileName = string.Empty;
            var videoFilenames = new List<string>();
            CampdenSessionIdentifier campdenSessionIdentifier = null;
            var panlabSmartEventFiles = new PanlabSmartEventFiles();

            var isCampden = settingsFileInfo.DeviceID.IsCampdenDevice();
            // In this device branch the event and video files are searched by the file's GUID and
            // may be picked by the user. Exactly one video name, possibly empty, goes to OpenFile.
            if (isCampden)
            {
                var videoFilename = string.Empty;
                CheckIfAbetFileAndVideoFileIsFound(settingsFileInfo, forceOpenAbetFileDialog, ref campdenSessionIdentifier, pathToDataFile, ref abetFileName, ref videoFilename);
                videoFilenames.Add(videoFilename);
            }            
            else if (settingsFileInfo.DeviceID.IsW2100Device() || settingsFileInfo.DeviceID.IsMe2100Device())
            {
                // Video files come from the .msrv sync file, and the smart-event list file is the
                // data path plus ".msrp".
                videoFilenames = getIvisVideoFilenamesFromIss(settingsFileInfo);
                currentSmartEventFileName = pathToDataFile + ".msrp";
                ResultTuple isPanlabFileRead;
                // The .msrp file is read only when the smart-event dialog was requested and the
                // file exists. Every other case counts as a failure and falls through to the
                // defaults below.
                if (forceOpenPanlabSmartEventsFileDialog)
                {
                    if (File.Exists(currentSmartEventFileName))
                    {
                        isPanlabFileRead = PanlabSmartFileHandling.Read(currentSmartEventFileName, settingsFileInfo.FileGuid, panlabSmartEventFiles);
                        if (!isPanlabFileRead.IsOK())
                        {
                            MessageBox.Show(@"Error reading Panlab SMART event file " + currentSmartEventFileName + ": " + isPanlabFileRead.Message);
                        }
                    }
                    else
                    {
                        isPanlabFileRead = ResultTuple.CreateFailTuple(@"File " + currentSmartEventFileName + " does not exist");
                    }
                }
                else
                {
                    isPanlabFileRead = ResultTuple.CreateFailTuple(@"Panlab file " + currentSmartEventFileName + " not opened");
                }

                if (!isPanlabFileRead.IsOK())
                {
                    // On failure the event list is reset to one empty entry per serial number.
                    // That is just the selected serial in multi-instance mode, otherwise each
                    // distinct serial of the MeaLayout, with duplicates skipped by ContainsKey.
                    panlabSmartEventFiles.SmartEventFiles = new Dictionary<string, PanlabSmartEventFile>();
                    if (settingsFileInfo.DeviceID.IsScuMultiInstance())
                    {
                        panlabSmartEventFiles.SmartEventFiles.Add(settingsFileInfo.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber, new PanlabSmartEventFile());
                    }
                    else
                    {
                        foreach (var serialNumber in settingsFileInfo.MeaLayout.GetSerialNumbers())
                        {
                            if (!panlabSmartEventFiles.SmartEventFiles.ContainsKey(serialNumber))
                            {
                                panlabSmartEventFiles.SmartEventFiles.Add(serialNumber, new PanlabSmartEventFile());

                            }
                        }
                    }
                }
                
                // Only on request does the user get to choose the files. A successful choice is
                // written back to the .msrp file, and its valid video names replace those from the
                // sync file.
                if (forceOpenPanlabSmartEventsFileDialog)
                {
                    panlabSmartEventFiles.VideoFilePath = dataExplorerSettings.PathToPanlabVideoFiles;
                    panlabSmartEventFiles.EventDataFilePath = dataExplorerSettings.PathToPanlabSmartEventFiles;
                    panlabSmartEventFiles.DataFileGuid = settingsFileInfo.FileGuid;

                    if (HandlePanlabSmartEventFileSelection(panlabSmartEventFiles).IsOK())
                    {
                        PanlabSmartFileHandling.Write(currentSmartEventFileName, panlabSmartEventFiles);
                        videoFilenames = panlabSmartEventFiles.GetValidVideoFilenames();
                    }
                }
                
            }
            else
            {
                // Other devices get no event or video files here, so both name labels are cleared;
                // the annotation file found above still applies.
                AbetBaseFileName = string.Empty;
                VideoBaseFileName = string.Empty;
            }
            
            //
            // Open file. If it is an internal Arrays file, find the selected index in the settings file
            //
            var selectedArrayIndex = settingsFileInfo.SelectedArrayIndex;
            // Applies to a device for which IsScuDevice holds and multi-instance mode is off. The
            // first layout entry whose name is a valid headstage serial number gives the array
            // index, taken from the multi-linear layout when present and otherwise from the
            // multiwell array list. Without a match the index stays the one saved in the settings.
            if (settingsFileInfo.DeviceID.IsScuDevice() && (settingsFileInfo.DeviceID.Me2100Settings == null || !settingsFileInfo.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode))
            {
                var multiLinearLayoutInfo = settingsFileInfo.MultiLinearLayoutInfo;
                if (multiLinearLayoutInfo != null)
                {
                    foreach (var item in multiLinearLayoutInfo.MultiLinear.WithIndex())
                    {
                        if (Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.Value.Key))
                        {
                            selectedArrayIndex = item.Index;
                            break;
                        }
                    }                    
                }
                else
                {
                    if (settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                    {
                        foreach (var item in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                        {
                            if (Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.ArrayName))
                            {
                                selectedArrayIndex = item.ArrayIndex;
                                break;
                            }
                        }
                    }
                }
                 
            }
             
            // The wait cursor is restored in finally, even on the early return or an exception.
            var oldCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The array index is passed only for files whose MultiwellType is above zero;
                // otherwise 0 is passed. Item1 of the result decides success, and a failed
                // non-null Item2 is shown as a separate message without returning. BaseFileName is
                // set before the check, so it shows even when loading failed.
                var res = ((SpikeExplorer)this.dataExplorer).OpenFile(pathToDataFile, campdenSessionIdentifier, abetFileName, annotationFileName, videoFilenames, sidCutouts, sidTimestamps, settingsFileInfo.MultiwellType > 0 ? selectedArrayIndex : 0, settingsFileInfo.DeviceID.IsCampdenDevice(), panlabSmartEventFiles, settingsFileInfo.AllInOneFile);
                BaseFileName = settingsFileInfo.FileName;
                if (!res.Item1.IsOK())
                {
                    MessageBox.Show("Could not load data file: " + pathToDataFile + "\n" + res.Item1.Message);
                    return;
                }

                if (res.Item2 != null && !res.Item2.IsOK())
                {                   
                    MessageBox.Show(res.Item2.Message);                    
                }

            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }          
        }

        private List<string> getIvisVideoFilenamesFromIss(SettingsFileInfo settingsFileInfo)
        {
            // The sync file is BaseFileName plus ".msrv" in the data directory. A read failure or
            // an empty list yields an empty result. Listed names are resolved against the data
            // directory and missing files are dropped: names a.mp4 and b.mp4 with only a.mp4
            // present give one full path.
            var dataFilePath = settingsFileInfo.PathToDataFiles;
            var videoFileNames = new List<string>();
            var issVideoFile = Path.Combine(dataFilePath, settingsFileInfo.BaseFileName + ".msrv");
            var isIssFileRead = ReadIvisVideoSyncFile(issVideoFile, settingsFileInfo.FileGuid, out var ivisVideoFileNames);
            if (!isIssFileRead.IsOK()) return videoFileNames;
            if (ivisVideoFileNames == null || ivisVideoFileNames.Count <= 0) return videoFileNames;
            foreach (var videoFile in ivisVideoFileNames)
            {
                var fullVideoFile = Path.Combine(dataFilePath, videoFile);
                if (!File.Exists(fullVideoFile)) continue;
                videoFileNames.Add(fullVideoFile);
            }

            return videoFileNames;
        }

        private ResultTuple ReadIvisVideoSyncFile(string issVideoFile, Guid fileGuid, out List<string> videoFileNames)
        {
            // The out list is set first, so each failure return still hands back an empty list.
            // The file is accepted only if it exists, reads without error, has a header GUID, and
            // that GUID equals the recording's.
            videoFileNames = new List<string>();

            if (!File.Exists(issVideoFile)) return ResultTuple.CreateFailTuple(@"File " + issVideoFile + @" not found!");
            var isVideoFileRead = VideoSyncFileHandling.Read(issVideoFile, out var videoInfo);
            if (!isVideoFileRead.IsOK() || videoInfo?.Header?.FileGuid == null) return ResultTuple.CreateFailTuple(@"Error reading file: " + isVideoFileRead.Message);
            if (!videoInfo.Header.FileGuid.Equals(fileGuid)) return ResultTuple.CreateFailTuple(@"Guid does not match expected recording Guid!");
            videoFileNames = videoInfo.VideoFileNames;
            return ResultTuple.CreateOkTuple();
        }
        private string makeAbetFilename(bool forceOpenFileDialog, string pathToDataFile)
        {
            // When forced, the user picks the annotation file and cancelling yields an empty
            // string.
            if (forceOpenFileDialog)
            {
                return SelectCampdenAbetFile(new OpenFileDialog(), pathToDataFile);
            }
            const string extension = ".msra";
            var pathToAbet = pathToDataFile + extension;
            return File.Exists(pathToAbet) ? pathToAbet : String.Empty;
        }

        public string SaveAnnotationFile(string filePathWithoutExtension)
        {
            // Public entry for saving: the same picker as for opening, starting in the directory
            // of the given path.
            return SelectCampdenAbetFile(new SaveFileDialog(), filePathWithoutExtension);
        }

        private string SelectCampdenAbetFile(FileDialog dlg, string filePathWithoutExtension)
        {
            const string extension = ".msra";
            // The filter offers .msra files first and all files second. A null directory part
            // leaves the dialog's start folder unset.
            dlg.DefaultExt = extension; //Default file extension
            dlg.Filter = "Video Annotation Files (*" + extension + ")|*" + extension; //Filter files by extension
            dlg.Filter = dlg.Filter + @"|All files (*.*)|*.*"; //Filter files by extension
            var path = Path.GetDirectoryName(filePathWithoutExtension);
            if (path != null)
            {
                dlg.InitialDirectory = path;
            }

            var res = dlg.ShowDialog();
            // A cancel or an empty name both give an empty string, which callers treat as no file.
            if ((res == true) && (dlg.FileName != string.Empty))
            {
                return dlg.FileName;
            }

            return string.Empty;

        }

        private void CheckIfAbetFileAndVideoFileIsFound(SettingsFileInfo settingsFileInfo, bool forceOpenAbetFileDialog, ref CampdenSessionIdentifier campdenSessionIdentifier, string pathToDataFile, ref string abetFileName, ref string videoFileName)

        {
            // First the files are searched by the recording's GUID in the data directory and the
            // configured event and video directories. The call also reports which of the two are
            // missing and can fill the session identifier passed by reference.
            var dataFileGuid = settingsFileInfo.FileGuid;
            var dataFilePath = settingsFileInfo.PathToDataFiles;
            var abetDataFilePath = dataExplorerSettings.PathToCampdenAbetFiles;
            var videoDataFilePath = dataExplorerSettings.PathToCampdenVideoFiles;

            AbetFileHandling.CheckIfAbetFileIsFound(dataFileGuid, dataFilePath, abetDataFilePath, videoDataFilePath, ref campdenSessionIdentifier, ref abetFileName, ref videoFileName, out var missingAbetFile, out var missingVideoFile);
            // The user is asked only when something is missing or a choice was forced. If that
            // selection fails, the names found so far are shown and the session identifier is left
            // as it is.
            if (missingAbetFile || missingVideoFile || forceOpenAbetFileDialog)
            {
                if (!TormeraFileSelector.SelectTormeraFiles(pathToDataFile, settingsFileInfo.FileName, dataExplorerSettings.PathToCampdenAbetFiles, dataExplorerSettings.PathToCampdenVideoFiles, missingAbetFile, missingVideoFile, forceOpenAbetFileDialog, out var files).IsOK())
                {
                    AbetBaseFileName = abetFileName != string.Empty ? Path.GetFileName(abetFileName) : string.Empty;
                    VideoBaseFileName = videoFileName != string.Empty ? Path.GetFileName(videoFileName) : string.Empty;
                    return;
                }

                // A forced selection replaces both names; otherwise only the missing one is taken
                // from the selection.
                if (missingAbetFile || forceOpenAbetFileDialog)
                {
                    abetFileName = files.Item1;
                }

                if (missingVideoFile || forceOpenAbetFileDialog)
                {
                    videoFileName = files.Item2;
                }
            }

            AbetBaseFileName = abetFileName != string.Empty ? Path.GetFileName(abetFileName) : string.Empty;
            VideoBaseFileName = videoFileName != string.Empty ? Path.GetFileName(videoFileName) : string.Empty;

            // A video without an event file is renamed to the data file's base name, keeping its
            // own extension and directory, or the configured video directory when it has none.
            // Example: data file rec1.msrs with video C:\v\cam.avi becomes C:\v\rec1.avi. A failed
            // move is only traced, and the old name is kept.
            if (string.IsNullOrEmpty(abetFileName) && !string.IsNullOrEmpty(videoFileName))
            {
                var pathToVideoFile = Path.GetDirectoryName(videoFileName);
                var videoFileBaseName = Path.GetFileNameWithoutExtension(settingsFileInfo.FileName);
                if (videoFileBaseName != null)
                {
                    var newVideoFileName = pathToVideoFile == null ? Path.Combine(dataExplorerSettings.PathToCampdenVideoFiles, videoFileBaseName) : Path.Combine(pathToVideoFile, videoFileBaseName);
                    var extension = Path.GetExtension(videoFileName);
                    newVideoFileName += extension;
                    Trace.TraceInformation("renaming vidoe file from {0} to {1}", videoFileName, newVideoFileName);
                    if (videoFileName != newVideoFileName)
                    {
                        try
                        {
                            File.Move(videoFileName, newVideoFileName);
                            videoFileName = newVideoFileName;
                        }
                        catch (Exception e)
                        {
                            Trace.TraceInformation("Could not rename video file: " + e.Message);
                        }
                    }
                }
            }

            // The session identifier links the event file to the recording. A new one is made and
            // written into the event file when none exists, and nothing is written when there is
            // no event file.
            if (campdenSessionIdentifier == null)
            {

                if (String.IsNullOrEmpty(abetFileName)) return;
                campdenSessionIdentifier = new CampdenSessionIdentifier(settingsFileInfo.FileGuid, true, abetFileName, videoFileName);

                var events = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                events.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                events.SaveFile(campdenSessionIdentifier.AbetFilename);
            }
            else
            {
                // The previously linked event file gets an empty identifier before the new file is
                // linked, so it no longer names this session. This must run before AbetFilename is
                // replaced below. If the same file is linked again, it is cleared and then written
                // anew.
                if (!string.IsNullOrEmpty(campdenSessionIdentifier.AbetFilename))
                {
                    var events = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    events.SessionIdentifier = new CampdenSessionIdentifier(String.Empty).GetSessionIdentifierString();
                    events.SaveFile(campdenSessionIdentifier.AbetFilename);
                }

                // With no event file left the identifier is dropped, and OpenFile receives null.
                if (string.IsNullOrEmpty(abetFileName))
                {
                    campdenSessionIdentifier = null;
                    return;
                }
                campdenSessionIdentifier.AbetFilename = abetFileName;
                campdenSessionIdentifier.Guid = settingsFileInfo.FileGuid;
                // The video is stored as directory and file name apart, both empty when there is
                // no video. The updated identifier string is then written into the new event file.
                campdenSessionIdentifier.PathToVideoFiles = videoFileName.IsEmpty() ? string.Empty : Path.GetDirectoryName(videoFileName);



                campdenSessionIdentifier.VideoFilename =  videoFileName.IsEmpty() ? string.Empty : Path.GetFileName(videoFileName);
                var sessionEvents = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                sessionEvents.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                sessionEvents.SaveFile(campdenSessionIdentifier.AbetFilename);

            }

        }

        void MeaLayoutDisplayCtrlViewModel_EvtPanelButtonClicked(int id, bool status)
        {
            // Panel button presses from the layout control go to the explorer with their id and
            // state.
            dataExplorer.HandlePanelButtonClicked(id, status);
        }

        void MeaLayoutDisplayCtrlViewModel_OnSelectedArrayChanged(int selectedArrayIndex)
        {
            // Reaches the explorer the same way as SelectedMultiLinearSerialNumber, but does not
            // update the open file's settings info.
            dataExplorer.HandleSelectedArrayChanged(false, selectedArrayIndex);
        }

        private void CreateNewSettingsInstances(SpikeExplorerDisplaySettings spikeExplorerDisplaySettings)
        {
            // Replaces the display view model and gives the explorer the initial interval, ending
            // at offset plus interval as in explore_Executed. The x-axis handler and the ini file
            // are also set up here, so this must run after dataExplorer and dataExplorerSettings
            // are assigned.
            explorerDisplayVm = new SpikeExplorerDisplayViewModel(spikeExplorerDisplaySettings);
            dataExplorer.SetExploreInterval(SpikeExplorerDisplayVm.TimeOffsetInSec, SpikeExplorerDisplayVm.TimeIntervalInSec + SpikeExplorerDisplayVm.TimeOffsetInSec);
            SpikeExplorerDisplayVm.EvtNewXAxisPosition += new Action<AxisPositionEventArgs>(spikeExplorerDisplayVm_EvtNewXAxisPosition);
            explorerIniFile = new ExplorerIniFile(dataExplorerSettings.PathToUserConfig);
        }

        /// <summary>
        /// Each x-axis move on the display is passed to the explorer as left and right positions.
        /// </summary>
        void spikeExplorerDisplayVm_EvtNewXAxisPosition(AxisPositionEventArgs e)
        {
            ((SpikeExplorer)this.dataExplorer).SetNewXAxisPosition(e.LeftPos, e.RightPos);
        }

        public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex)
        {
            SpikeExplorerDisplayVm.SetLayout(meaLayout, arrayIndex);
        }

        public void SetView(SpikeExplorerUI view)
        {
            // Replaces any existing events view model with one bound to the view's EventsExplorer
            // control.
            explorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
        }

        public void InitMultiLinearSerialNumbers(List<Tuple<string, int>> multiLinearSerialNumbers, Tuple<string, int> selectedSerialNumber)
        {
            // The list is refilled in place and the selection is written to the backing field.
            // Unlike the property setter, this neither looks up an array index nor notifies the
            // explorer.
            AvailableMultiLinearSerialNumbers.Clear();
            foreach (Tuple<string, int> multiLinearSerialNumber in multiLinearSerialNumbers)
            {                    
                AvailableMultiLinearSerialNumbers.Add(multiLinearSerialNumber);
            }

            this.selectedMultiLinearSerialNumber = selectedSerialNumber;
            OnChanged("SelectedMultiLinearSerialNumber");
        }

        /// <summary>
        /// Delegate called by base class to handle file opening in inheriting classes
        /// </summary>
        /// <param name="panlabActive"></param>
        public void HandleFileOpened(bool panlabActive)
        {
            // Records the flag in isPanlabActive and raises a change notification.
            isPanlabActive = panlabActive;
            OnChanged("isPanlabEnabled");
        }
    }
}
