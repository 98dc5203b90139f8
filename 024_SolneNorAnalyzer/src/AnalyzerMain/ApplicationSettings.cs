/*
 * Loads and stores the analyzer's user preferences in INI files. The constructor first reads the
 * edition from a special-application file in the ConfigFiles folder beside the executing assembly.
 * The product name derived from that edition picks the user INI file and the default data folders.
 * The constructor then reads window, path and display settings, with defaults for missing keys.
 * Callers change the public properties and persist them through the Save methods, each of which
 * writes one group of keys and then saves the user file.
 */
namespace AnalyzerMain
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using CaldaNor;
    using static GalteLio.Tools.GeneralTools;

    /// <summary>
    /// Helper class for managing application settings.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Static and not readonly, but within this class it is only read, through
        /// ConfigurationFilePath.
        /// </summary>
        private static string configurationFileDirectory = "ConfigFiles";
        private const string GuiSection = "GUI";
        private const string ConfigSection = "Config";
        private const string AppIniUserFileName = "SolneNor Analyzer.ini";
        private const string AppIniSpecialApplication = "SpecialApplication.ini";
        private const string SpecialSection = "SpecialApplication";
        private readonly IniFileHandler specialIniFileHandler;
        private readonly IniFileHandler iniFileHandler;
        /// <summary>
        /// Holds the user INI path that ConfigFileHelper chooses in the constructor; GetIniFilePath
        /// returns it unchanged.
        /// </summary>
        private string iniFile;

        public bool RestoreMainWindow { get; set; }
        public bool RestoreDockingManager { get; set; }
        public int WindowHeight { get; set; }
        public int WindowWidth { get; set; }
        public int WindowTop { get; set; }
        public int WindowLeft { get; set; }

        public string PathToRackFiles { get; set; }
        public string PathToExperimenterDataFiles { get; set; }
        public string PathToRecorderDataFiles { get; set; }
        public string PathToUserConfigFiles { get; set; }
        public string PathToCampdenAbetFiles { get; set; }
        public string PathToCampdenVideoFiles { get; set; }
        public string PathToPanlabSmartEventFiles { get; set; }
        public string PathToPanlabVideoFiles { get; set; }
        public bool IsPanlabEnabled { get; set; }
        public int CampdenVideoWidth { get; set; }
        public int CampdenVideoHeight { get; set; }

        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Resolves to the ConfigFiles folder beside the executing assembly, where the
        /// special-application file is looked up; it does not depend on the user INI file.
        /// </summary>
        public static string ConfigurationFilePath
        {
            get
            {
                return Path.Combine(AssemblyDirectory, configurationFileDirectory);
            }
        }

        /// <summary>
        /// Set once by ParseSpecialApplicationSettings. ProgramName, the user INI file name, most
        /// default folders and the experimenter product name all derive from it.
        /// </summary>
        public EnEdition AnalyzerEdition { get; private set; }

        public int DiagramConnectorType { get; private set; }
        public bool IsLineRoutingEnabled { get; private set; }

        public bool EventDisplayShowEmptyEventChannels { get; private set; }

        /// <summary>
        /// Get produt name dependent on eddition
        /// </summary>
        public string ProgramName => GetAnalyzerProductName(AnalyzerEdition);

        public string GetIniFilePath()
        {
            return iniFile;
        }

        public ApplicationSettings()
        {
            // Get special app settings
            string specialIniPath = Path.Combine(ConfigurationFilePath, AppIniSpecialApplication);
            specialIniFileHandler = new IniFileHandler(specialIniPath);
            ParseSpecialApplicationSettings();
            // The order matters: ProgramName needs the AnalyzerEdition set in the previous step,
            // and the user INI file name is derived from that product name.
            string exeName = new ConfigFileHelper(AppIniUserFileName, ProgramName).GetUserAppSettingsIniFileName();
            iniFile = exeName;
            iniFileHandler = new IniFileHandler(exeName);
            // These reads need the handler created just above. Missing keys fall back to the
            // defaults in the read methods, so a run without a user file still fills every
            // property.
            ReadGuiFromIni();
            ReadCampdenPathsFromIni();
            ReadPanlabPathsFromIni();

            // When the user file does not exist yet, the GUI section is created up front, before
            // any Save method runs.
            if (!File.Exists(exeName))
            {
                iniFileHandler.AddSection(GuiSection);
            }
        }

        /// <summary>
        /// Writes the two restore flags and the window geometry to the GUI section, then saves.
        /// DiagramConnectorType, IsLineRoutingEnabled and the video size are read from that
        /// section, but they are not written here.
        /// </summary>
        public void SaveGuiToIni()
        {
            iniFileHandler.SetBool(GuiSection, "RestoreMainWindow", RestoreMainWindow);
            iniFileHandler.SetBool(GuiSection, "RestoreDockingManager", RestoreDockingManager);
            if (!iniFileHandler.HasSection(GuiSection))
            {
                iniFileHandler.AddSection(GuiSection);
            }

            iniFileHandler.SetInt(GuiSection, "WindowHeight", WindowHeight);
            iniFileHandler.SetInt(GuiSection, "WindowWidth", WindowWidth);
            iniFileHandler.SetInt(GuiSection, "WindowTop", WindowTop);
            iniFileHandler.SetInt(GuiSection, "WindowLeft", WindowLeft);
            iniFileHandler.Save();
        }

        /// <summary>
        /// Persists only the four general data folders. The vendor-specific folders are saved by
        /// their own methods, so this call leaves their values in the handler as they were.
        /// </summary>
        public void SavePathsToIni()
        {
            iniFileHandler.SetValue(ConfigSection, "PathToRackFiles", PathToRackFiles);
            iniFileHandler.SetValue(ConfigSection, "PathToExperimenterDataFiles", PathToExperimenterDataFiles);
            iniFileHandler.SetValue(ConfigSection, "PathToRecorderDataFiles", PathToRecorderDataFiles);
            iniFileHandler.SetValue(ConfigSection, "PathToUserConfigFiles", PathToUserConfigFiles);
            iniFileHandler.Save();
        }

        public void SaveCampdenPathsToIni()
        {
            iniFileHandler.SetValue(ConfigSection, "PathToCampdenAbetFiles", PathToCampdenAbetFiles);
            iniFileHandler.SetValue(ConfigSection, "PathToCampdenVideoFiles", PathToCampdenVideoFiles);
            iniFileHandler.Save();
        }

        public void SavePanlabPathsToIni()
        {
            iniFileHandler.SetValue(ConfigSection, "PathToPanlabSmartEventFiles", PathToPanlabSmartEventFiles);
            iniFileHandler.SetValue(ConfigSection, "PathToPanlabVideoFiles", PathToPanlabVideoFiles);
            iniFileHandler.SetValue(ConfigSection, "IsPanlabEnabled", IsPanlabEnabled);
            iniFileHandler.Save();
        }

        private void ParseSpecialApplicationSettings()
        {
            // A missing key yields the name of default(EnEdition), which parses back to that same
            // default edition.
            string application = specialIniFileHandler.GetString(SpecialSection, "Application", default(EnEdition).ToString());
            // If the text cannot be parsed, TryParse leaves edition at its default value. The
            // error is only traced, and the analyzer continues with that default edition.
            if (!Enum.TryParse(application, out EnEdition edition))
            {
                Trace.TraceError("ParseSpecialApplicationSettings: unknown edition " + application);
            }
            AnalyzerEdition = edition;
        }

        private void ReadGuiFromIni()
        {
            RestoreMainWindow = iniFileHandler.GetBool(GuiSection, "RestoreMainWindow", true);
            RestoreDockingManager = iniFileHandler.GetBool(GuiSection, "RestoreDockingManager", false);
            int defaultDiagramConnectorType = 2;    // Corresponds to ConnectorType.Bezier
            DiagramConnectorType = iniFileHandler.GetInt(GuiSection, "DiagramConnectorType", defaultDiagramConnectorType);
            IsLineRoutingEnabled = iniFileHandler.GetBool(GuiSection, "IsLineRoutingEnabled", false);
            WindowHeight = iniFileHandler.GetInt(GuiSection, "WindowHeight", 600);
            WindowWidth = iniFileHandler.GetInt(GuiSection, "WindowWidth", 900);
            WindowTop = iniFileHandler.GetInt(GuiSection, "WindowTop", 0);
            WindowLeft = iniFileHandler.GetInt(GuiSection, "WindowLeft", 0);
            CampdenVideoWidth = iniFileHandler.GetInt(GuiSection, "CampdenVideoWidth", 800);
            CampdenVideoHeight = iniFileHandler.GetInt(GuiSection, "CampdenVideoHeight", 640);
            // Rack, recorder and user-config folders default to a folder named after this product
            // under the user's Personal (Documents) special folder.
            PathToRackFiles = iniFileHandler.GetValue(ConfigSection, "PathToRackFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, ProgramName));
            PathToRecorderDataFiles = iniFileHandler.GetValue(ConfigSection, "PathToRecorderDataFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, ProgramName));

            // The experimenter data folder defaults under the experimenter product name for the
            // current edition, rather than under this program's name.
            var experimenterAppName = GetExperimenterProductName(AnalyzerEdition);
            PathToExperimenterDataFiles = iniFileHandler.GetValue(ConfigSection, "PathToExperimenterDataFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, experimenterAppName));
            PathToUserConfigFiles = iniFileHandler.GetValue(ConfigSection, "PathToUserConfigFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, ProgramName));
            // Read from the Config section rather than the GUI section, and never saved by this
            // class.
            EventDisplayShowEmptyEventChannels = iniFileHandler.GetBool(ConfigSection, "EventDisplayShowEmptyEventChannels", false);
        }

        /// <summary>
        /// Public, so callers can reload these folders from the handler after construction. Unlike
        /// the other paths, their defaults use the executing assembly's name instead of
        /// ProgramName.
        /// </summary>
        public void ReadCampdenPathsFromIni()
        {
            PathToCampdenAbetFiles = iniFileHandler.GetValue(ConfigSection, "PathToCampdenAbetFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            PathToCampdenVideoFiles = iniFileHandler.GetValue(ConfigSection, "PathToCampdenVideoFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
        }

        public void ReadPanlabPathsFromIni()
        {
            PathToPanlabSmartEventFiles = iniFileHandler.GetValue(ConfigSection, "PathToPanlabSmartEventFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            PathToPanlabVideoFiles = iniFileHandler.GetValue(ConfigSection, "PathToPanlabVideoFiles", ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            // Uses the typed GetValue overload with false as its default, so a missing key leaves
            // IsPanlabEnabled false.
            IsPanlabEnabled = iniFileHandler.GetValue(ConfigSection, "IsPanlabEnabled", false);
        }
    }
}
