/*
 * View model behind the open dialog. LoadDataFiles searches DataFilePath recursively for settings
 * files and wraps each readable one in a view model made by the subclass through
 * GetSettingsFileInfoViewModel. Choosing a file through SelectedFileInfo reads its settings,
 * updates the multiwell type and MEA layout, and rebuilds SelectedFileStreamIDs through
 * CreateStreamList for the current explorer type. The SelectedStreamID getters fall back to the
 * first list entry when the chosen entry has no ID. CmdSortColumn hands the column tag to the
 * dialog's SortColumn, which needs the dialog passed to the second constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branelor.DataInterface;
using CaldaNor;
using GalteLio.Persistence;
using NorneMex.Core.Streams;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    public abstract class DlgOpenFileViewModel : ViewModelBase
    {
        private readonly DlgOpenFile dialogOpenFile;
        private readonly EnExplorerType explorerType;
        private readonly bool isCampden;
        private int multiWellLayoutType;
        private SettingsFileInfoViewModel selectedFileInfo;
        private ObservableCollection<FileStreamInfo> selectedFileStreamIDs;
        private bool isPanlabCheckBoxEnabled;

        /// <summary>
        /// Creates only the empty collections and the command; the paths and dialog stay unset.
        /// </summary>
        public DlgOpenFileViewModel()
        {
            SettingsFileInfos = new ObservableCollection<SettingsFileInfoViewModel>();
            CmdSortColumn = new ActionCommand(OnSortColumn, FilterCanSortColumn);
            SelectedFileStreamIDs = new ObservableCollection<FileStreamInfo>();
            SelectedFileStreamInfo = new FileStreamInfo();
        }

        public DlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg,
            EnExplorerType explorerType, bool isCampden, bool isPanlab)
        {
            DataFilePath = dataFilePath;
            ConfigFilePath = configFilePath;
            dialogOpenFile = dlg;
            this.explorerType = explorerType;
            this.isCampden = isCampden;
            IsPanlabEvents = isPanlab;
            // The checkbox starts enabled to match the caller's Panlab flag, and later file
            // selections override it.
            IsPanlabCheckBoxEnabled = isPanlab;
            SettingsFileInfos = new ObservableCollection<SettingsFileInfoViewModel>();
            CmdSortColumn = new ActionCommand(OnSortColumn, FilterCanSortColumn);
            SelectedFileStreamIDs = new ObservableCollection<FileStreamInfo>();
            SelectedFileStreamInfo = new FileStreamInfo();
        }


        public string DataFilePath { get; }
        private string ConfigFilePath { get; }

        public ICommand CmdSortColumn { get; set; }

        public int MultiWellLayoutType
        {
            get { return multiWellLayoutType; }
            set
            {
                multiWellLayoutType = value;
                OnChanged(nameof(MultiWellLayoutType));
            }
        }


        /// <summary>
        /// Fixed at construction and raises no change notification.
        /// </summary>
        public Visibility IsCampdenVisibility => isCampden ? Visibility.Visible : Visibility.Collapsed;

        public bool IsPanlabEvents { get; set; }

        public bool IsPanlabCheckBoxEnabled
        {
            get { return isPanlabCheckBoxEnabled; }
            set
            {
                isPanlabCheckBoxEnabled = value;
                OnChanged(nameof(IsPanlabCheckBoxEnabled));
            }
        }

        public bool ForceOpenAbetFileDialog { get; set; }

        public bool ForceOpenPanlabSmartEventsFileDialog { get; set; }

        public bool ForceOpenAnnotationFileDialog { get; set; }

        public ObservableCollection<SettingsFileInfoViewModel> SettingsFileInfos { get; set; }

        protected abstract SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info);

        public ObservableCollection<FileStreamInfo> SelectedFileStreamIDs
        {
            get { return selectedFileStreamIDs; }
            set
            {
                selectedFileStreamIDs = value;
                OnChanged(nameof(SelectedFileStreamIDs));
            }
        }

        public FileStreamInfo SelectedFileStreamInfo { get; set; }

        public StreamID SelectedStreamID
        {
            get
            {
                // When the chosen entry has no stream ID, the first listed entry is used instead.
                // The list must then be non-empty, or the index throws.
                if (SelectedFileStreamInfo.StreamID == null) return SelectedFileStreamIDs[0].StreamID;

                return SelectedFileStreamInfo.StreamID;
            }
        }

        public StreamID SelectedStreamIDCutouts
        {
            get
            {
                // Same fallback to the first entry as SelectedStreamID, here for cutout streams.
                if (SelectedFileStreamInfo.StreamIDCutouts == null) return SelectedFileStreamIDs[0].StreamIDCutouts;

                return SelectedFileStreamInfo.StreamIDCutouts;
            }
        }

        public StreamID SelectedStreamIDTimestamps
        {
            get
            {
                // Same fallback to the first entry, here for timestamp streams.
                if (SelectedFileStreamInfo.StreamIDTimestamps == null)
                    return SelectedFileStreamIDs[0].StreamIDTimestamps;

                return SelectedFileStreamInfo.StreamIDTimestamps;
            }
        }

        public Visibility FileStreamInfoVisibility { get; set; }

        #region Events

        public SettingsFileInfoViewModel SelectedFileInfo
        {
            get { return selectedFileInfo; }
            set
            {
                // The value is dereferenced without a check, so it must be non-null. It is stored
                // before the settings are read.
                selectedFileInfo = value;
                // A new handler is built for each selection from the file's data folder and the
                // config path.
                var settingsFileHandler
                    = new SettingsFileHandler(selectedFileInfo.SettingsFileInfo.PathToDataFiles, ConfigFilePath);

                var result = settingsFileHandler.OpenSettingsFile(selectedFileInfo.FileName,
                    out var settings);

                // If reading fails, the stored selection is already replaced, but the layout type
                // and stream list from the earlier file stay as they were.
                if (!result.IsOK()) return;

                MultiWellLayoutType = settings.RecorderDataFileSettings.MultiwellType;

                // Update MEA layout (in case of multiwell files, switch to appropriate
                // array #)
                selectedFileInfo.MeaLayout = StreamSettings.GetMeaLayout(settings.AllSettings);
                // Resets to the first array whenever the layout is reloaded.
                selectedFileInfo.SelectedArrayIndex = 0;

                // Retrigger MEA layout update
                OnChanged(nameof(SettingsFileInfos));

                // The list is refilled in place (cleared, then added to), so the bound collection
                // object stays the same; the OnChanged call then tells bindings to refresh.
                CreateStreamList(selectedFileStreamIDs, selectedFileInfo.SettingsFileInfo.StreamIDs, explorerType);
                OnChanged(nameof(SelectedFileStreamIDs));

                // Only W2100 or ME2100 devices enable the checkbox; IsPanlabEvents itself is not
                // changed.
                IsPanlabCheckBoxEnabled = selectedFileInfo.SettingsFileInfo.DeviceID.IsW2100Device() ||
                                          selectedFileInfo.SettingsFileInfo.DeviceID.IsMe2100Device();
            }
        }

        #endregion

        /// <summary>
        /// Clears the given list, then builds entries from the streams according to the explorer
        /// type. Generic adds every stream, with no StreamID set. RawDataExplorer adds analog raw
        /// or filtered electrode streams, each with its StreamID. SpikeExplorer and SweepExplorer
        /// merge the streams of one instrument into a single entry.
        /// </summary>
        public static void CreateStreamList(IList<FileStreamInfo> fileStreamInfos,
            List<StreamID> streamIDs,
            EnExplorerType expType)
        {
            fileStreamInfos.Clear();

            foreach (var streamID in streamIDs)
            {
                // get instrument information from stream ID
                var description = $"{streamID.SourceInstrumentID.DisplayName} {streamID.SourceInstrumentID.Instance}";
                var fileStream = new FileStreamInfo {};

                fileStream.SourceInstrumentGuid = streamID.SourceInstrumentID.Guid;
                fileStream.SourceInstrumentInstance = streamID.SourceInstrumentID.Instance;
                fileStream.Description = description;

                switch (expType)
                {
                    // Each stream becomes its own entry, so one instrument can appear several
                    // times.
                    case EnExplorerType.Generic:
                        fileStreamInfos.Add(fileStream);
                        break;
                    case EnExplorerType.RawDataExplorer:

                        if (streamID.StreamType == EnStreamType.Analog)
                            if (streamID.SpecificType == EnStreamSpecificType.ElectrodeRaw ||
                                streamID.SpecificType == EnStreamSpecificType.ElectrodeRaw2 ||
                                streamID.SpecificType == EnStreamSpecificType.FilterUnits)
                            {
                                fileStream.StreamID = streamID;
                                fileStreamInfos.Add(fileStream);
                            }

                        break;
                    case EnExplorerType.SpikeExplorer:
                        if (streamID.StreamType == EnStreamType.DetectedSpikes)
                        {
                            // Matching on instrument Guid and instance merges an instrument's
                            // streams into one entry. Example: a DetectedSpikes stream of type
                            // CutoutValuesFilteredInt32 creates the entry with StreamIDCutouts
                            // set. A later DetectedSpikesWaveform8 stream of type
                            // TimestampsCutoutValuesFilteredInt32 for the same instrument finds
                            // that entry and sets StreamIDTimestamps on it.
                            var exists = fileStreamInfos.ToList().Find(s =>
                                s.SourceInstrumentGuid == streamID.SourceInstrumentID.Guid &&
                                s.SourceInstrumentInstance == streamID.SourceInstrumentID.Instance);

                            // An existing entry is changed only when the specific type matches. A
                            // new entry is added even when the type does not match, in which case
                            // it has no ID set.
                            if (exists != null)
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.CutoutValuesFilteredInt32)
                                    exists.StreamIDCutouts = streamID;
                            }
                            else
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.CutoutValuesFilteredInt32)
                                    fileStream.StreamIDCutouts = streamID;
                                fileStreamInfos.Add(fileStream);
                            }
                        }
                        else if (streamID.StreamType == EnStreamType.DetectedSpikesWaveform8)
                        {
                            var exists = fileStreamInfos.ToList().Find(s =>
                                s.SourceInstrumentGuid == streamID.SourceInstrumentID.Guid &&
                                s.SourceInstrumentInstance == streamID.SourceInstrumentID.Instance);

                            if (exists != null)
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.TimestampsCutoutValuesFilteredInt32)
                                    exists.StreamIDTimestamps = streamID;
                            }
                            else
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.TimestampsCutoutValuesFilteredInt32)
                                    fileStream.StreamIDTimestamps = streamID;
                                fileStreamInfos.Add(fileStream);
                            }
                        }

                        break;
                    case EnExplorerType.SweepExplorer:
                        if (streamID.StreamType == EnStreamType.Waveform32)
                        {
                            // Same per-instrument merge as for spikes; only ValuesInt32 streams
                            // set StreamIDSweeps.
                            var exists = fileStreamInfos.ToList().Find(s =>
                                s.SourceInstrumentGuid == streamID.SourceInstrumentID.Guid &&
                                s.SourceInstrumentInstance == streamID.SourceInstrumentID.Instance);

                            if (exists != null)
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.ValuesInt32)
                                    exists.StreamIDSweeps = streamID;
                            }
                            else
                            {
                                if (streamID.SpecificType == EnStreamSpecificType.ValuesInt32)
                                    fileStream.StreamIDSweeps = streamID;
                                fileStreamInfos.Add(fileStream);
                            }
                        }

                        break;
                    default:
                        // The list was already cleared, so it is left holding whatever was added
                        // before the throw.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The result part of GetAllFiles is ignored, so a missing folder or an empty one just
        /// yields no entries. The method returns the paths whose settings could not be read.
        /// </summary>
        public List<string> LoadDataFiles()
        {
            var unknownFiles = new List<string>();
            SettingsFileInfos.Clear();

            foreach (var file in GetAllFiles().Item2)
                if (SettingsFileInfo.GetSettingsFileInfoForFileList(file, ConfigFilePath, out var info).IsOK())
                {
                    var sfiViewModel = GetSettingsFileInfoViewModel(info);
                    SettingsFileInfos.Add(sfiViewModel);
                }
                else
                {
                    unknownFiles.Add(file);
                }

            return unknownFiles;
        }

        private Tuple<ResultTuple, List<string>> GetAllFiles()
        {
            return GetAllFiles(SettingsFileHandler.SettingsExtension, DataFilePath);
        }

        /// <summary>
        /// Returns the found paths together with a result that fails when the folder is missing or
        /// holds no matching file.
        /// </summary>
        private static Tuple<ResultTuple, List<string>> GetAllFiles(string extension, string filePath)
        {
            var allFiles = new List<string>();

            var dir = new DirectoryInfo(filePath);

            ResultTuple result;

            if (dir.Exists)
            {
                RecursiveFileSearch(allFiles, extension, filePath);

                if (allFiles.Count != 0)
                    result = ResultTuple.CreateOkTuple();
                else
                    result = ResultTuple.CreateFailTuple("no " + extension + " data files found");
            }
            else
            {
                result = ResultTuple.CreateFailTuple("Directory " + dir.Name + " does not exist");
            }

            return Tuple.Create(result, allFiles);
        }

        private static void RecursiveFileSearch(List<string> allFiles, string extension, string filePath,
            bool recursive = true)
        {
            var dir = new DirectoryInfo(filePath);

            if (!dir.Exists) return;

            // get all files
            FileInfo[] allInfos = null;
            try
            {
                // Files matched by the pattern are checked again below for an exact extension. The
                // pattern can also return longer extensions that begin with it. The comparison
                // below is case-sensitive, so differently cased extensions are skipped.
                allInfos = dir.GetFiles("*." + extension);
            }
            catch (UnauthorizedAccessException)
            {
                //skip files the user is unauthorized to read
            }

            // An unreadable folder is skipped along with all its subfolders.
            if (allInfos == null) return;

            foreach (var info in allInfos)
                if (info.Extension == "." + extension)
                    allFiles.Add(info.FullName);

            if (!recursive) return;

            // recursively find files of sub-directories
            var dirs = dir.GetDirectories();

            // Each recursive call uses the default recursive=true, so the whole tree below
            // filePath is walked.
            foreach (var dirNext in dirs)
                RecursiveFileSearch(allFiles, extension, dirNext.FullName);
        }

        private bool FilterCanSortColumn(object arg)
        {
            return true;
        }

        private void OnSortColumn(object arg)
        {
            // The command parameter must be a column tag string such as "StartTimeColumn".
            dialogOpenFile.SortColumn((string)arg);
        }
    }
}
