/*
 * Connects the sweep explorer UI to the SweepExplorer object it wraps. Commands, property setters
 * and display events are forwarded to that object, which loads and draws the data. A file is
 * opened either through a plain OpenFileDialog or through a DlgOpenFile backed by
 * SweepExplorerDlgOpenFileViewModel, depending on OpenWithFileDialog. Both paths end in
 * SetValuesFromViewModel, which merges the chosen streams, records the selected file info and
 * calls InternalOpenFile. InternalOpenFile builds the data path, looks for an annotation file,
 * works out the array index for SCU devices and hands everything to sweepExplorer.OpenFile.
 * Commands and collections exist only when the constructor that takes an explorer is used.
 */
using Branelor.DataInterface;
using Branelor.MeaConfigurations;
using CaldaNor;
using Branelor.DeviceTools;
using BranelorDisplayControls.EventExplorerDisplay;
using CyriVan.MeaLayoutDisplay;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.EvraNo;
using GalteLio.Persistence;
using NorneMex.Core.Streams;
using WpfTools.Binding;
using WpfTools.MVVM;
using MessageBox = System.Windows.MessageBox;
using ExplorerPlugins.ValreMex;
using CampdenDataHandling;


namespace ExplorerPlugins.SyreNor
{
    public class SweepExplorerViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives all real work; stays null when the parameterless constructor is used.
        /// </summary>
        private readonly SweepExplorer sweepExplorer;
        private string abetBaseFileName;
        private string baseFileName;

        private bool hasTriggerEvents;

        private bool allowHeadstageSelection;

        /// <summary>
        /// Serial name and array index pair; InitMultiLinearSerialNumbers writes it directly, so
        /// the setter's array switch does not run then.
        /// </summary>
        private Tuple<string, int> selectedMultiLinearSerialNumber;

        private DataStreamInfo selectedStreamInfo;

        private readonly SweepExplorerSettings sweepExplorerSettings;

        /// <summary>
        /// Set by SetValuesFromViewModel; the SelectedMultiLinearSerialNumber setter writes the
        /// chosen array index back into it.
        /// </summary>
        private SettingsFileInfo settingsFileInfoOfSelectedFile;

        private string userDefinedInstrumentName;

        /// <summary>
        /// Rebuilt by MergeFileStreamInfos, holding one entry per source instrument.
        /// </summary>
        private ObservableCollection<FileStreamInfo> selectedFileStreamIDs;

        /// <summary>
        /// Created in InitSweepExplorerDisplayViewModel from the user config path; it supplies and
        /// stores the size of the file-open dialog.
        /// </summary>
        private ExplorerIniFile explorerIniFile = null;


        private string videoBaseFileName;

        /// <summary>
        /// Chooses the path in CmdFileOpenCallback: true uses the plain system dialog, false uses
        /// DlgOpenFile with its stream list.
        /// </summary>
        public bool OpenWithFileDialog
        {
            get
            {
                return sweepExplorerSettings.OpenFileWithFileDialog;
            }
            set
            {
                sweepExplorerSettings.OpenFileWithFileDialog = value;
                OnChanged(nameof(OpenWithFileDialog));
            }
        }

        private FileStreamInfo selectedFileStreamInfo;

        private bool isAnalysisNotRunning = true;
        /// <summary>
        /// Builds only the display view models; sweepExplorer, the settings, the commands and the
        /// collections are left unset.
        /// </summary>
        public SweepExplorerViewModel()
        {
            allowHeadstageSelection = true;
            SweepExplorerDisplayVm = new BranelorDisplayControls.SweepExplorerDisplay.SweepExplorerDisplayViewModel(
                new BranelorDisplayControls.SweepExplorerDisplay.SweepExplorerDisplaySettings());
            MeaLayoutDisplayCtrlViewModel = new CyriVan.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel();
            ExplorerEventsViewModel = new BranelorDisplayControls.EventExplorerDisplay.EventsExplorerCtrlViewModel();
        }

        public SweepExplorerViewModel(SweepExplorer sweepExplorer)
        {
            this.sweepExplorer = sweepExplorer;
            sweepExplorerSettings = sweepExplorer.SweepExplorerSettings;
            hasTriggerEvents = false;
            CmdFileOpen = new ActionCommand(CmdFileOpenCallback, CmdFileOpenCanExecute);
            CmdExplore = new ActionCommand(CmdExploreCallback, CmdExploreCanExecute);
            AvailableChannels = new ObservableCollection<int>();
            AvailableStreams = new ObservableCollection<DataStreamInfo>();
            AvailableTriggerEventStreams = new ObservableCollection<DataStreamInfo>();
            AvailableMultiLinearSerialNumbers = new ObservableCollection<Tuple<string, int>>();
            // Must run after sweepExplorerSettings is assigned, because it reads PathToUserConfig
            // to create the ini file.
            InitSweepExplorerDisplayViewModel(sweepExplorerSettings.SweepExplorerDisplaySettings);
            MeaLayoutDisplayCtrlViewModel = new CyriVan.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel();
            // Array selection and panel buttons in the layout control are routed straight to
            // sweepExplorer.
            MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += OnSelectedArrayChanged;
            MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += OnPanelButtonClicked;
            selectedFileStreamIDs = new ObservableCollection<FileStreamInfo>();
            selectedFileStreamInfo = new FileStreamInfo();
            // Writes the stored value back unchanged, which raises its change notification once.
            OpenWithFileDialog = sweepExplorerSettings.OpenFileWithFileDialog;
        }

        public EventsExplorerCtrlViewModel ExplorerEventsViewModel { get; set; }

        private void OnPanelButtonClicked(int buttonID, bool val)
        {
            sweepExplorer.HandlePanelButtonClicked(buttonID, val);
        }

        private void OnSelectedArrayChanged(int arrayIndex)
        {
            sweepExplorer.HandleSelectedArrayChanged(false, arrayIndex);
        }

        /// <summary>
        /// Replaces the display view model, subscribes its navigation and axis events to
        /// sweepExplorer, and also creates explorerIniFile.
        /// </summary>
        private void InitSweepExplorerDisplayViewModel(
            BranelorDisplayControls.SweepExplorerDisplay.SweepExplorerDisplaySettings theSweepExplorerDisplaySettings)
        {
            SweepExplorerDisplayVm =
                new BranelorDisplayControls.SweepExplorerDisplay.SweepExplorerDisplayViewModel(
                    theSweepExplorerDisplaySettings);
            SweepExplorerDisplayVm.EvtSweepNavigate += OnSweepNavigate;
            SweepExplorerDisplayVm.EvtNewXAxisPosition += OnNewXAxisPosition;
            explorerIniFile = new ExplorerIniFile(sweepExplorerSettings.PathToUserConfig);
        }

        private void OnSweepNavigate(BranelorDisplayControls.SweepExplorerDisplay.SweepNavigateEventArgs args)
        {
            sweepExplorer.SweepNavigate(args);
        }

        private void OnNewXAxisPosition(BranelorDisplayControls.ExplorerDisplay.AxisPositionEventArgs args)
        {
            sweepExplorer.SetNewXAxisPosition(args.LeftPos);
        }

        public void SetLayout(MeaLayout meaLayout, int arrayIndex, long preIntervalInMilliSec,
            long postIntervalInMilliSec)
        {
            SweepExplorerDisplayVm.SetLayout(meaLayout, arrayIndex, preIntervalInMilliSec, postIntervalInMilliSec);
        }

        /// <summary>
        /// Rebuilds the events view model around the view's EventsExplorer control, without raising
        /// a change notification.
        /// </summary>
        public void SetView(SweepExplorerUI view)
        {
            ExplorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
        }

        /// <summary>
        /// Replaces the list contents and sets the selection through the field, then raises only
        /// the selection notification, so no array switch is sent to sweepExplorer.
        /// </summary>
        public void InitMultiLinearSerialNumbers(List<Tuple<string, int>> multiLinearSerialNumbers,
            Tuple<string, int> selectedSerialNumber)
        {
            AvailableMultiLinearSerialNumbers.Clear();

            foreach (var availSerialNumber in multiLinearSerialNumbers)
            {
                AvailableMultiLinearSerialNumbers.Add(availSerialNumber);
            }

            selectedMultiLinearSerialNumber = selectedSerialNumber;

            OnChanged(nameof(SelectedMultiLinearSerialNumber));
        }

        public ICommand CmdFileOpen { get; private set; }
        public ICommand CmdExplore { get; set; }
        public ICommand CmdSyncVideoFilename { get; set; }
        public ICommand CmdShowFileInfo { get; set; }

        public MeaLayoutDisplayCtrlViewModel MeaLayoutDisplayCtrlViewModel { get; set; }

        public BranelorDisplayControls.SweepExplorerDisplay.SweepExplorerDisplayViewModel SweepExplorerDisplayVm { get; private set; }

        public ObservableCollection<int> AvailableChannels { get; private set; }

        public ObservableCollection<DataStreamInfo> AvailableStreams { get; set; }
        public ObservableCollection<DataStreamInfo> AvailableTriggerEventStreams { get; set; }

        public ObservableCollection<Tuple<string, int>> AvailableMultiLinearSerialNumbers { get; set; }

        /// <summary>
        /// The setter refreshes channels for the array index held in the settings, not for anything
        /// taken from the new stream.
        /// </summary>
        public DataStreamInfo SelectedStreamInfo
        {
            get => selectedStreamInfo;
            set
            {
                selectedStreamInfo = value;
                sweepExplorer.SetAvailableChannels(sweepExplorerSettings.SelectedArrayIndex);
                OnChanged(nameof(SelectedStreamInfo));
            }
        }

        public int SelectedStreamIndex { get; set; }

        /// <summary>
        /// The setter looks up the array index by the serial name (Item1) and uses that entry's
        /// Item2. For example, with entries ("A",0) and ("B",1), choosing "B" sends index 1. If
        /// several entries match, the last one wins; if none match, -1 is sent. A null value only
        /// raises the notification.
        /// </summary>
        public Tuple<string, int> SelectedMultiLinearSerialNumber
        {
            get => selectedMultiLinearSerialNumber;
            set
            {
                if (value != null)
                {
                    selectedMultiLinearSerialNumber = value;

                    var serialIndex = -1;
                    foreach (var item in AvailableMultiLinearSerialNumbers.WithIndex())
                    {
                        if (item.Value.Item1 == selectedMultiLinearSerialNumber.Item1)
                        {
                            serialIndex = item.Value.Item2;
                        }
                    }

                    sweepExplorer.HandleSelectedArrayChanged(false, serialIndex);
                    settingsFileInfoOfSelectedFile.SelectedArrayIndex = serialIndex;
                }
                OnChanged(nameof(SelectedMultiLinearSerialNumber));
            }
        }

        public bool AllowHeadstageSelection
        {
            get => allowHeadstageSelection;
            set
            {
                allowHeadstageSelection = value;
                OnChanged(nameof(AllowHeadstageSelection));
            }
        }

        public int SelectedTriggerEventStreamIndex { get; set; }

        /// <summary>
        /// Falls back to "Sweep Explorer" while no name has been set, so the shortened form never
        /// starts from null.
        /// </summary>
        public string UserDefinedInstrumentName
        {
            get => userDefinedInstrumentName ?? "Sweep Explorer";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                // The shortened name is derived, so its notification is raised here too.
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
            }
        }

        /// <summary>
        /// Display form passed through the Truncate extension with a limit of 16.
        /// </summary>
        public string ShortenedUserDefinedInstrumentName
        {
            get
            {
                return UserDefinedInstrumentName.Truncate(16);
            }
        }


        public string PathToDataFiles
        {
            get => sweepExplorerSettings.PathToDataFiles;
            set
            {
                sweepExplorerSettings.PathToDataFiles = value;
                OnChanged(nameof(PathToDataFiles));
            }
        }

        public string ShortenedPathToDataFiles
        {
            get
            {
                // Derived from the settings path, with a length limit of 60 passed to
                // ShortenPathname.
                return StringTools.ShortenPathname(sweepExplorerSettings.PathToDataFiles, 60);
            }
        }

        public string BaseFileName
        {
            get => baseFileName;
            set
            {
                baseFileName = value;
                OnChanged(nameof(BaseFileName));
            }
        }



        [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
        public bool HasTriggerEvents
        {
            get => hasTriggerEvents;
            set
            {
                hasTriggerEvents = value;
                OnChanged(nameof(HasTriggerEvents));
            }
        }

        /// <summary>
        /// The setter also notifies AbetBaseFileNameVisibility, because that value is derived from
        /// this name.
        /// </summary>
        public string AbetBaseFileName
        {
            get => abetBaseFileName;
            set
            {
                abetBaseFileName = value;
                OnChanged(nameof(AbetBaseFileName));
                OnChanged(nameof(AbetBaseFileNameVisibility));
            }
        }

        public string VideoBaseFileName
        {
            get => videoBaseFileName;
            set
            {
                videoBaseFileName = value;
                OnChanged(nameof(VideoBaseFileName));
            }
        }

        /// <summary>
        /// Visible only when an Abet name is set; null and empty both collapse it.
        /// </summary>
        public Visibility AbetBaseFileNameVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(AbetBaseFileName))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The setter enables or disables the button panel and both well selectors together, so the
        /// layout cannot be changed while an analysis runs.
        /// </summary>
        public bool IsAnalysisNotRunning
        {
            get => isAnalysisNotRunning;
            set
            {
                isAnalysisNotRunning = value;
                MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = value;
                MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.IsEnabled = value;
                MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.IsEnabled = value;
                OnChanged(nameof(IsAnalysisNotRunning));
            }
        }

        /// <summary>
        /// The setter raises its notification first, then asks sweepExplorer to display the new
        /// stream; null only notifies.
        /// </summary>
        public FileStreamInfo SelectedFileStreamInfo
        {
            get => selectedFileStreamInfo;
            set
            {
                selectedFileStreamInfo = value;
                OnChanged(nameof(SelectedFileStreamInfo));

                if (selectedFileStreamInfo != null)
                {
                    sweepExplorer.DisplaySelectedStreamData(false, selectedFileStreamInfo.StreamID);
                }
            }
        }

        public ObservableCollection<FileStreamInfo> SelectedFileStreamIDs
        {
            get => selectedFileStreamIDs;
            set
            {
                selectedFileStreamIDs = value;
                OnChanged(nameof(SelectedFileStreamIDs));
            }
        }

        public Visibility FileStreamInfoVisibility { get; set; }

        /// <summary>
        /// Uses the selected entry's sweeps stream, or the first merged entry's when the selected
        /// one has none.
        /// </summary>
        public StreamID SelectedStreamIDSweep
        {
            get => SelectedFileStreamInfo.StreamIDSweeps ?? SelectedFileStreamIDs[0].StreamIDSweeps;
        }
        private void CmdExploreCallback(object obj)
        {
            sweepExplorer.Explore();
        }

        private bool CmdExploreCanExecute(object obj)
        {
            return true;
        }

        private bool CmdFileOpenCanExecute(object obj)
        {
            return true;
        }



        /// <summary>
        /// Returns the chosen path with true, or an empty string with false when the dialog is
        /// cancelled; it starts in the stored data folder.
        /// </summary>
        private (bool, string) TryGetPathWithFileDialog()
        {
            var fullFileName = string.Empty;
            var dialog = new OpenFileDialog
            {
                DefaultExt = ".msrs",
                Filter = "Solnenor Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*",
                InitialDirectory = sweepExplorerSettings.PathToDataFiles,
                CheckFileExists = true
            };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                fullFileName = dialog.FileName;
            }

            if (fullFileName == string.Empty)
            {
                return (false, fullFileName);
            }

            return (true, fullFileName);
        }

        /// <summary>
        /// The plain-dialog path reads the settings for the chosen file itself, while the other
        /// path takes the settings and streams already chosen in DlgOpenFile.
        /// </summary>
        private void CmdFileOpenCallback(object state)
        {
            var useFileDialog = OpenWithFileDialog;
            bool isSuccess;
            string fullFileName;
            if (useFileDialog)
            {
                (isSuccess, fullFileName) = TryGetPathWithFileDialog();

                if (isSuccess)
                {
                    string dataFilePath = Path.GetDirectoryName(fullFileName);
                    // Remembers the chosen folder so the next dialog opens there.
                    sweepExplorerSettings.PathToDataFiles = dataFilePath;

                    // If reading the settings is not OK, nothing further happens and no message is
                    // shown.
                    if (SettingsFileInfo.GetSettingsFileInfoForFileList(fullFileName, sweepExplorerSettings.PathToConfigFiles, out var settingsFileInfo).IsOK())
                    {
                        var streamsList = new List<FileStreamInfo>();
                        // Keeps only the streams that CreateStreamList accepts for the sweep
                        // explorer; an empty result means the file is rejected with a message.
                        DlgOpenFileViewModel.CreateStreamList(streamsList, settingsFileInfo.StreamIDs, EnExplorerType.SweepExplorer);
                        if (streamsList.Count == 0)
                        {
                            MessageBox.Show("Could not open file " + fullFileName + ". No compatible stream found");
                        }
                        else
                        {
                            // Both force flags keep their false defaults on this path.
                            SetValuesFromViewModel(settingsFileInfo, streamsList);
                        }
                    }
                }
            }
            else
            {
                var dlg = GetDlgOpenFileWithViewModel();

                // The cast depends on GetDlgOpenFileWithViewModel setting the DataContext to a
                // SweepExplorerDlgOpenFileViewModel.
                var dlgViewModel = (SweepExplorerDlgOpenFileViewModel)dlg.DataContext;
                if (dlg.ShowDialog() == true)
                {
                    if (dlgViewModel.SelectedFileInfo != null)
                    {
                        // Get Values from dlgViewModel
                        SetValuesFromViewModel(dlgViewModel.SelectedFileInfo.SettingsFileInfo, dlgViewModel.SelectedFileStreamIDs,
                            dlgViewModel.ForceOpenAbetFileDialog, dlgViewModel.ForceOpenAnnotationFileDialog);

                        // The window size is stored only after a file was actually chosen.
                        StoreFileDlgWindowSize(dlg);
                    }
                }
            }
        }

        /// <summary>
        /// Casting Width and Height to int drops any fraction; a failure to save is shown as a
        /// message and not thrown.
        /// </summary>
        private void StoreFileDlgWindowSize(DlgOpenFile dlg)
        {

            explorerIniFile.FileOpenWindowWidth = (int)dlg.Width;
            explorerIniFile.FileOpenWindowHeight = (int)dlg.Height;

            try
            {
                explorerIniFile.SaveGuiToIni();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could not write ini file:" + e.Message);
            }
        }

        /// <summary>
        /// An empty stream list does nothing. The streams are merged before the first one is
        /// chosen. Both fields are written directly, so the SelectedFileStreamInfo setter does not
        /// display data before InternalOpenFile opens the file with that stream's StreamID.
        /// </summary>
        private void SetValuesFromViewModel(SettingsFileInfo settingsFileInfo, IList<FileStreamInfo> fileStreamInfos, bool forceOpenAbetDlg = false, bool forceOpenCampdenDlg = false)
        {
            if (fileStreamInfos.Count > 0)
            {
                MergeFileStreamInfos(fileStreamInfos);
                OnChanged(nameof(SelectedFileStreamIDs));
                selectedFileStreamInfo = fileStreamInfos[0];
                settingsFileInfoOfSelectedFile = settingsFileInfo;
                OnChanged(nameof(SelectedFileStreamInfo));
                InternalOpenFile(settingsFileInfoOfSelectedFile, selectedFileStreamInfo.StreamID, forceOpenAbetDlg, forceOpenCampdenDlg);
            }
        }


        /// <summary>
        /// Creates the dialog and its view model, loads the data file list under a wait cursor and
        /// applies the stored window size.
        /// </summary>
        private DlgOpenFile GetDlgOpenFileWithViewModel()
        {
            var dlg = new DlgOpenFile();
            
            var dlgVm = new SweepExplorerDlgOpenFileViewModel(
                sweepExplorerSettings.PathToDataFiles,
                sweepExplorerSettings.PathToConfigFiles,
                dlg,
                sweepExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(),
                false);

            bool forcePanlabFileDialogOpen = false;
            // Both the constructor argument and this flag are false on this path.
            dlgVm.ForceOpenPanlabSmartEventsFileDialog = forcePanlabFileDialogOpen;

            var temp = Mouse.OverrideCursor;
            try
            {
                // The previous cursor is saved and restored in finally, so it comes back even if
                // LoadDataFiles throws.
                Mouse.OverrideCursor = Cursors.Wait;

                var errors = dlgVm.LoadDataFiles();
                if (errors.Count > 0)
                {
                    string message = "The following file(s) could not be loaded:\n";
                    foreach (var error in errors)
                    {
                        // Each failed file goes on its own line of a single message.
                        message = message + error + "\n";
                    }
                    System.Windows.MessageBox.Show(message);
                }
            }
            finally
            {
                Mouse.OverrideCursor = temp;
            }

            // CmdFileOpenCallback casts this DataContext back to the concrete view model type.
            dlg.DataContext = dlgVm;

            // default values in case the explorerIni file could not be read.
            if(explorerIniFile.FileOpenWindowWidth > 400)
            {
                // A stored width of 400 or less, or a height of 200 or less, is ignored and the
                // dialog keeps its own size; for example, a stored width of 300 leaves the
                // default.
                dlg.Width = explorerIniFile.FileOpenWindowWidth;
            }
            if (explorerIniFile.FileOpenWindowHeight > 200)
            {
                dlg.Height = explorerIniFile.FileOpenWindowHeight;
            }

            return dlg;
        }

        /// <summary>
        /// Combines folder and file name into the data path, resolves the annotation and Campden
        /// inputs, picks the array index, then calls sweepExplorer.OpenFile.
        /// </summary>
        private void InternalOpenFile(SettingsFileInfo settingsFileInfo, StreamID streamID, bool forceOpenAbetDlg, bool forceOpenAnnotationDlg)
        {
            var dataFile = Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);
            // Without forcing, GetFulleFileName looks for the data path with ".msra" appended and
            // uses an empty string when no such file exists.
            var annotationFile = GetFulleFileName(forceOpenAnnotationDlg, dataFile);
            var abetFile = string.Empty;
            var videoFile = string.Empty;
            CampdenSessionIdentifier campdenSession = null;
            // Campden devices pass campdenSession, abetFile and videoFile by ref to
            // InitCampdenViewModels; other devices have the Abet and video names cleared.
            if (settingsFileInfo.DeviceID.IsCampdenDevice())
            {
                InitCampdenViewModels(settingsFileInfo, forceOpenAbetDlg, ref campdenSession, dataFile, ref abetFile, ref videoFile);
            }
            else
            {
                AbetBaseFileName = string.Empty;
                VideoBaseFileName = string.Empty;
                videoFile = string.Empty;
            }

            var arrayIndex = settingsFileInfo.SelectedArrayIndex;
            // For SCU devices not in multi-instance mode, the stored index is replaced by the
            // first headstage whose name passes IsValidMe2100HeadstageSerialNumber. The
            // multilinear layout is checked before the multiwell array infos. If nothing matches,
            // the stored index stays.
            if (settingsFileInfo.DeviceID.IsScuDevice())
            {
                if (settingsFileInfo.DeviceID.Me2100Settings == null || !settingsFileInfo.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                {
                    var multiLinearLayoutInfo = settingsFileInfo.MultiLinearLayoutInfo;
                    if (multiLinearLayoutInfo != null)
                    {
                        foreach (var item in multiLinearLayoutInfo.MultiLinear.WithIndex())
                        {
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.Value.Key))
                            {
                                // Here the index is the entry's position in MultiLinear, whereas
                                // the multiwell branch uses the ArrayIndex property.
                                arrayIndex = item.Index;
                                break;
                            }
                        }
                    }
                    else if (settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                    {
                        foreach (var electrodeArrayInfo in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                        {
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(electrodeArrayInfo.ArrayName))
                            {
                                arrayIndex = electrodeArrayInfo.ArrayIndex;
                                break;
                            }
                        }
                    }
                }
            }

            // The array index is sent only when MultiwellType is above 0; for example,
            // MultiwellType 0 always opens with index 0.
            var openResult = sweepExplorer.OpenFile(dataFile, campdenSession, abetFile, annotationFile, videoFile, streamID,
                settingsFileInfo.MultiwellType > 0 ? arrayIndex : 0, settingsFileInfo.AllInOneFile);
            // The base name is set even when opening fails, and the failure is only reported in a
            // message box.
            BaseFileName = settingsFileInfo.FileName;
            if (!openResult.IsOK())
            {
                MessageBox.Show("Could not load data file: " + dataFile + "\n" + openResult.Message);
            }
        }

        /// <summary>
        /// Forcing shows an open dialog and returns an empty string on cancel; otherwise it uses
        /// the data path with ".msra" appended if that file exists, and an empty string if it does
        /// not.
        /// </summary>
        private string GetFulleFileName(bool forceUseOfFileDialog, string filePathWithoutExtension)
        {
            if (forceUseOfFileDialog)
            {
                return ShowOpenFileDialog(new OpenFileDialog(), filePathWithoutExtension);
            }
            var openFile = filePathWithoutExtension + ".msra";
            if (File.Exists(openFile))
            {
                return openFile;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same filter and start folder as for opening, through a save dialog, and returns
        /// an empty string on cancel.
        /// </summary>
        public string SaveAnnotationFile(string filePathWithoutExtension)
        {
            return ShowOpenFileDialog(new SaveFileDialog(), filePathWithoutExtension);
        }

        /// <summary>
        /// Accepts any FileDialog, so the open and save paths share one setup. GetDirectoryName
        /// returns null for a root path, and then the dialog's own start folder is kept.
        /// </summary>
        private string ShowOpenFileDialog(FileDialog fileDialog, string pathWithoutExtension)
        {
            var extension = ".msra";
            fileDialog.DefaultExt = extension;
            fileDialog.Filter = "Video Annotation Files (*" + extension + ")|*" + extension;
            fileDialog.Filter += "|All files (*.*)|*.*";
            string fileDir = Path.GetDirectoryName(pathWithoutExtension);
            if (fileDir != null)
            {
                fileDialog.InitialDirectory = fileDir;
            }

            var result = fileDialog.ShowDialog();
            if (result == true)
            {
                return fileDialog.FileName;
            }
            return string.Empty;
        }

        private void InitCampdenViewModels(SettingsFileInfo settingsFileInfo, 
            bool forceUseOfFileDialog,
            ref CampdenSessionIdentifier campdenSession, string fullFileName, ref string abetFile, ref string videoFile)
        {

        }

        /// <summary>
        /// Clears the list, then skips entries without a sweeps stream and groups the rest by
        /// source instrument Guid and Instance. The first entry for an instrument is added, with
        /// its StreamID replaced by the sweeps stream when that stream's type is Sweeps. Later
        /// entries for the same instrument only update StreamIDSweeps on the stored entry, and only
        /// when their type is Sweeps.
        /// </summary>
        private void MergeFileStreamInfos(IList<FileStreamInfo> fileStreamInfos)
        {
            selectedFileStreamIDs.Clear();
            foreach (var fileStreamInfo in fileStreamInfos)
            {
                var streamIDSweeps = fileStreamInfo.StreamIDSweeps;
                if (streamIDSweeps != null)
                {
                    // The lookup runs on a list copy and matches the stored entry's source fields
                    // against this stream's SourceInstrumentID.
                    var existingInfo = selectedFileStreamIDs.ToList().Find(info =>
                        info.SourceInstrumentGuid == streamIDSweeps.SourceInstrumentID.Guid &&
                        info.SourceInstrumentInstance == streamIDSweeps.SourceInstrumentID.Instance);
                    if (existingInfo != null)
                    {
                        if (streamIDSweeps.SpecificType == EnStreamSpecificType.Sweeps)
                        {
                            existingInfo.StreamIDSweeps = streamIDSweeps;
                        }
                    }
                    else
                    {
                        if (streamIDSweeps.SpecificType == EnStreamSpecificType.Sweeps)
                        {
                            fileStreamInfo.StreamID = streamIDSweeps;
                        }
                        selectedFileStreamIDs.Add(fileStreamInfo);
                    }
                }
            }
        }
    }
}
