/*
 * Holds the editable folder paths of the options dialog and the commands that change them. The
 * constructor copies the rack, experimenter and recorder paths from the settings object.
 * InitCommands then copies the Campden paths when in a Campden cabinet, and the Panlab paths and
 * flag whenever settings exist, and creates the commands. Each command opens a folder browser
 * through ChangeDataPath, which uses a type string to pick the starting folder and the property
 * that receives the chosen path. Every path setter creates a missing folder and calls OnChanged,
 * and a recorder path change also refreshes the free-space text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CaldaNor;
using BranelorWpfFolderBrowser;
using WpfTools;
using WpfTools.MVVM;

namespace AnalyzerMain.OptionsDialog
{
    internal class DlgOptionsViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// The backing fields below hold the paths as their setters accepted them, which may be a
        /// fallback path rather than the requested value.
        /// </summary>
        private string pathToExperimenterDataFiles;
        /// <summary>
        /// Source of the Campden and Panlab paths read in InitCommands; it is null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly ApplicationSettings appSettings;
        /// <summary>
        /// Owner window for the folder browser dialogs.
        /// </summary>
        private readonly Window optionsDialogWindow;
        private string pathToRackFiles;
        private string pathToRecorderDataFiles;
        private string pathToCampdenAbetFiles;
        private string pathToCampdenVideoFiles;
        private string pathToPanlabSmartEventFiles;
        private string pathToPanlabVideoFiles;
        /// <summary>
        /// Display text such as "50 GB free", built by GetRecorderDiskSpace.
        /// </summary>
        private string availableRecorderDiskSpace;
        private bool isPanlab;

        #endregion members

        #region properties

        public ICommand CmdChangeExperimenterDataPath { get; set; }

        public ICommand CmdChangeRackPath { get; set; }

        public ICommand CmdChangeRecorderPath { get; set; }

        public ICommand CmdChangeCampdenAbetPath { get; set; }

        public ICommand CmdChangeCampdenVideoPath { get; set; }

        public ICommand CmdChangePanlabSmartEventPath { get; set; }

        public ICommand CmdChangePanlabVideoPath { get; set; }

        /// <summary>
        /// The setter stores an existing folder as is and otherwise tries to create it. If creation
        /// fails with DirectoryNotFoundException, it stores a fallback path built from the user's
        /// Personal special folder and the executing assembly's name. Any other exception from
        /// CreateDirectory leaves the setter. OnChanged is called in every completed case, even
        /// when the value is unchanged.
        /// </summary>
        public string PathToRackFiles
        {
            get
            {
                return pathToRackFiles;
            }
            set
            {
                if (Directory.Exists(value))
                    pathToRackFiles = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        pathToRackFiles = value;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // The property then reports a different path than the one assigned, so
                        // callers should read it back rather than assume their value was kept.
                        pathToRackFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                                                                                        Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged("PathToRackFiles");
            }
        }

        /// <summary>
        /// Same create-or-fall-back rule as PathToRackFiles; this path is set only from
        /// InitCommands in a Campden cabinet or from the folder browser.
        /// </summary>
        public string PathToCampdenAbetFiles
        {
            get
            {
                return pathToCampdenAbetFiles;
            }
            set
            {
                if (Directory.Exists(value)) pathToCampdenAbetFiles = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        pathToCampdenAbetFiles = value;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        pathToCampdenAbetFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                            Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged("PathToCampdenAbetFiles");
            }
        }

        /// <summary>
        /// Same rule as PathToCampdenAbetFiles, for Campden video files.
        /// </summary>
        public string PathToCampdenVideoFiles
        {
            get
            {
                return pathToCampdenVideoFiles;
            }
            set
            {
                if (Directory.Exists(value)) pathToCampdenVideoFiles = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        pathToCampdenVideoFiles = value;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        pathToCampdenVideoFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                            Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged("PathToCampdenVideoFiles");
            }
        }

        /// <summary>
        /// Same create-or-fall-back rule; InitCommands fills this from settings whenever settings
        /// exist, whether or not Panlab is enabled.
        /// </summary>
        public string PathToPanlabSmartEventFiles
        {
            get
            {
                return pathToPanlabSmartEventFiles;
            }
            set
            {
                if (Directory.Exists(value)) pathToPanlabSmartEventFiles = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        pathToPanlabSmartEventFiles = value;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        pathToPanlabSmartEventFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                                Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged("PathToPanlabSmartEventFiles");
            }
        }

        /// <summary>
        /// Same rule as PathToPanlabSmartEventFiles, for Panlab video files.
        /// </summary>
        public string PathToPanlabVideoFiles
        {
            get
            {
                return pathToPanlabVideoFiles;
            }
            set
            {
                if (Directory.Exists(value)) pathToPanlabVideoFiles = value;
                else
                {
                    try
                    {
                        Directory.CreateDirectory(value);
                        pathToPanlabVideoFiles = value;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        pathToPanlabVideoFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                            Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged("PathToPanlabVideoFiles");
            }
        }

        public string PathToExperimenterDataFiles
        {
            get
            {
                return pathToExperimenterDataFiles;
            }
            set
            {
                // A null value is ignored: the old path stays and OnChanged is not called, unlike
                // the rack, Campden and Panlab setters.
                if (value != null)
                {
                    if (Directory.Exists(value))
                        pathToExperimenterDataFiles = value;
                    else
                    {
                        try
                        {
                            Directory.CreateDirectory(value);
                            pathToExperimenterDataFiles = value;
                        }
                        catch (DirectoryNotFoundException)
                        {
                            pathToExperimenterDataFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                                Assembly.GetExecutingAssembly().GetName().Name);
                        }
                    }
                    OnChanged("PathToExperimenterDataFiles");
                }
            }
        }

        /// <summary>
        /// Same null and create-or-fall-back rules as PathToExperimenterDataFiles. The free-space
        /// text is not refreshed here; InitCommands and ChangeDataPath refresh it after setting
        /// this.
        /// </summary>
        public string PathToRecorderDataFiles
        {
            get
            {
                return pathToRecorderDataFiles;
            }
            set
            {
                if (value != null)
                {
                    if (Directory.Exists(value))
                        pathToRecorderDataFiles = value;
                    else
                    {
                        try
                        {
                            Directory.CreateDirectory(value);
                            pathToRecorderDataFiles = value;
                        }
                        catch (DirectoryNotFoundException)
                        {
                            pathToRecorderDataFiles = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal,
                                Assembly.GetExecutingAssembly().GetName().Name);
                        }
                    }
                    OnChanged("PathToRecorderDataFiles");
                }
            }
        }

        public string AvailableRecorderDiskSpace
        {
            get
            {
                return availableRecorderDiskSpace;
            }
            // Private, so the text changes only when this class recomputes it after the recorder
            // path is set.
            private set
            {
                availableRecorderDiskSpace = value;
                OnChanged("AvailableRecorderDiskSpace");
            }
        }

        // Campden logic
        public bool IsCampden { get; }

        /// <summary>
        /// The public setter calls OnChanged on every assignment, even of the same value.
        /// </summary>
        public bool IsPanlab
        {
            get => isPanlab;
            set
            {
                isPanlab = value;
                OnChanged("IsPanlab");
            }
        }

        #endregion properties
        #region constructor

        /// <summary>
        /// Builds the view model without settings: IsCampden is false and appSettings null, so
        /// every path stays null. The two Campden commands are never created, and the free-space
        /// text is computed for a null path.
        /// </summary>
        public DlgOptionsViewModel()
        {
            InitCommands();
        }

        public DlgOptionsViewModel(ApplicationSettings settings, Window parent, bool inCampdenCabinet, bool isTest)
        {
            // Each assignment goes through its setter, so a missing folder is created, or replaced
            // by the fallback, already at construction.
            this.PathToRackFiles = settings.PathToRackFiles;
            this.PathToExperimenterDataFiles = settings.PathToExperimenterDataFiles;
            this.PathToRecorderDataFiles = settings.PathToRecorderDataFiles;
            this.appSettings = settings;
            optionsDialogWindow = parent;
            IsCampden = inCampdenCabinet;
            IsTestMode = isTest;
            IniFilePath = settings.GetIniFilePath();
            // Must stay last: InitCommands reads appSettings and IsCampden, both assigned above,
            // and the recorder path for the free-space text.
            InitCommands();
        }

        public bool IsTestMode { get; }
        public string IniFilePath { get; }

        #endregion constructor

        #region methods

        /// <summary>
        /// Creates the commands and loads the Campden and Panlab paths along the way. IsCampden can
        /// only be true through the settings constructor, so appSettings is set whenever the
        /// Campden branch runs. The Panlab commands are created in every case, while the Campden
        /// ones exist only in a Campden cabinet.
        /// </summary>
        private void InitCommands()
        {
            CmdChangeExperimenterDataPath = new ActionCommand(ChangeExperimenterDataPath, CanChangeExperimenterDataPath);
            CmdChangeRackPath = new ActionCommand(ChangeRackPath, CanChangeRackPath);
            CmdChangeRecorderPath = new ActionCommand(ChangeRecorderPath, CanChangeRecorderPath);
            if (IsCampden)
            {
                PathToCampdenAbetFiles = appSettings.PathToCampdenAbetFiles;
                PathToCampdenVideoFiles = appSettings.PathToCampdenVideoFiles;
                CmdChangeCampdenAbetPath = new ActionCommand(ChangePathToCampdenAbetFiles, CanChangePathToCampdenAbetFiles);
                CmdChangeCampdenVideoPath = new ActionCommand(ChangePathToCampdenVideoFiles, CanChangePathToCampdenVideoFiles);
            }
            if (appSettings != null)
            {
                PathToPanlabSmartEventFiles = appSettings.PathToPanlabSmartEventFiles;
                PathToPanlabVideoFiles = appSettings.PathToPanlabVideoFiles;
                IsPanlab = appSettings.IsPanlabEnabled;
            }
            CmdChangePanlabSmartEventPath = new ActionCommand(ChangePathToPanlabSmartEventFiles, CanChangePathToPanlabSmartEventFiles);
            CmdChangePanlabVideoPath = new ActionCommand(ChangePathToPanlabVideoFiles, CanChangePathToPanlabVideoFiles);
            // Computed last, from the recorder path the constructor stored.
            AvailableRecorderDiskSpace = GetRecorderDiskSpace();
        }

        /// <summary>
        /// Like every other Can method here, this always allows the command.
        /// </summary>
        private bool CanChangeExperimenterDataPath(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Each Change handler only passes its type string to ChangeDataPath, and that string must
        /// match a case in both switches there.
        /// </summary>
        private void ChangeExperimenterDataPath(object parameter)
        {
            ChangeDataPath("Analyzer");
        }

        private bool CanChangeRackPath(object parameter)
        {
            return true;
        }

        private void ChangeRackPath(object parameter)
        {
            ChangeDataPath("Rack");
        }

        private bool CanChangeRecorderPath(object parameter)
        {
            return true;
        }

        private void ChangeRecorderPath(object parameter)
        {
            ChangeDataPath("Recorder");
        }

        private bool CanChangePathToCampdenAbetFiles(object parameter)
        {
            return true;
        }

        private void ChangePathToCampdenAbetFiles(object parameter)
        {
            ChangeDataPath("CampdenAbetPath");
        }

        private bool CanChangePathToCampdenVideoFiles(object parameter)
        {
            return true;
        }

        private void ChangePathToCampdenVideoFiles(object parameter)
        {
            ChangeDataPath("CampdenVideoPath");
        }

        private bool CanChangePathToPanlabSmartEventFiles(object parameter)
        {
            return true;
        }

        private void ChangePathToPanlabSmartEventFiles(object parameter)
        {
            ChangeDataPath("PanlabSmartEventsPath");
        }

        private bool CanChangePathToPanlabVideoFiles(object parameter)
        {
            return true;
        }

        private void ChangePathToPanlabVideoFiles(object parameter)
        {
            ChangeDataPath("PanlabVideoPath");
        }

        /// <summary>
        /// Shows a folder browser owned by the options window, starting at the folder of the given
        /// type. On confirmation it stores the chosen folder through the matching property setter,
        /// so the create-or-fall-back rule applies. Cancelling leaves everything unchanged. The
        /// type also appears in the title, for example "Choose Rack Data File Directory".
        /// </summary>
        private void ChangeDataPath(string type)
        {
            var folderBrowser = new WPFFolderBrowserDialog();
            SetInitialDirectory(type, folderBrowser);
            folderBrowser.Title = "Choose " + type + " Data File Directory";
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation.
            if (folderBrowser.ShowDialog(optionsDialogWindow) == true)
            {
                switch (type)
                {
                    case "Analyzer":
                        PathToExperimenterDataFiles = folderBrowser.FileName;
                        break;
                    case "Rack":
                        PathToRackFiles = folderBrowser.FileName;
                        break;
                    case "Recorder":
                        PathToRecorderDataFiles = folderBrowser.FileName;
                        // Refreshed here because the free space depends on the drive of the new
                        // recorder folder.
                        AvailableRecorderDiskSpace = GetRecorderDiskSpace();
                        break;
                    case "CampdenAbetPath":
                        PathToCampdenAbetFiles = folderBrowser.FileName;
                        break;
                    case "CampdenVideoPath":
                        PathToCampdenVideoFiles = folderBrowser.FileName;
                        break;
                    case "PanlabSmartEventsPath":
                        PathToPanlabSmartEventFiles = folderBrowser.FileName;
                        break;
                    case "PanlabVideoPath":
                        PathToPanlabVideoFiles = folderBrowser.FileName;
                        break;
                }
            }
        }

        /// <summary>
        /// A type with no case here leaves InitialDirectory at the browser's default;
        /// ChangeDataPath would then also discard the selection, as it has no matching case either.
        /// </summary>
        private void SetInitialDirectory(string type, WPFFolderBrowserDialog folderBrowser)
        {
            switch (type)
            {
                case "Analyzer":
                    folderBrowser.InitialDirectory = PathToExperimenterDataFiles;
                    break;
                case "Rack":
                    folderBrowser.InitialDirectory = PathToRackFiles;
                    break;
                case "Recorder":
                    folderBrowser.InitialDirectory = PathToRecorderDataFiles;
                    break;
                case "CampdenAbetPath":
                    folderBrowser.InitialDirectory = PathToCampdenAbetFiles;
                    break;
                case "CampdenVideoPath":
                    folderBrowser.InitialDirectory = PathToCampdenVideoFiles;
                    break;
                case "PanlabSmartEventsPath":
                    folderBrowser.InitialDirectory = PathToPanlabSmartEventFiles;
                    break;
                case "PanlabVideoPath":
                    folderBrowser.InitialDirectory = PathToPanlabVideoFiles;
                    break;
            }
        }

        /// <summary>
        /// Reads the backing field, so after a fallback the space is reported for the fallback
        /// folder. With 53,687,091,200 free bytes the text is "50 GB free".
        /// </summary>
        private string GetRecorderDiskSpace()
        {
            return String.Format("{0} GB free",GetRecordersDiskFreeSpace(pathToRecorderDataFiles));
        }

        /// <summary>
        /// Returns the free bytes divided three times by 1024, truncated by integer division:
        /// 1,610,612,736 bytes gives 1. If the call leaves the value at its -1 default, -1/1024
        /// truncates to 0, so the text shows 0 GB.
        /// </summary>
        private long GetRecordersDiskFreeSpace(string path)
        {
            const long defaultValue = -1;
            long freeBytesAvailable = defaultValue;
            long totalNumberOfBytes = defaultValue;
            long totalNumberOfFreeBytes = defaultValue;
            DiskFreeSpace.GetDiskFreeSpaceEx(path, ref freeBytesAvailable, ref totalNumberOfBytes, ref totalNumberOfFreeBytes);
            return freeBytesAvailable/1024/1024/1024;
        }

        #endregion methods
    }
}
