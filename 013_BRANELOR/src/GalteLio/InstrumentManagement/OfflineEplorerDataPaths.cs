namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The directories an offline explorer opens its files from, as set in the application settings
    /// </summary>
    public class OfflineEplorerDataPaths
    {
        /// <summary>
        /// Values are stored exactly as given, with no check for null, empty or existing
        /// directories. All six parameters are strings, so swapping two arguments still compiles
        /// and only shows up as files opened from the wrong directory.
        /// </summary>
        public OfflineEplorerDataPaths(string rawDataFilePath, string campdenAbetDataPath, string campdenVideoDataPath, string panlabSmartEventsPath, string panlabVideoPath, string recorderDataPath)
        {
            RawDataFilePath = rawDataFilePath;
            CampdenAbetDataPath = campdenAbetDataPath;
            CampdenVideoDataPath = campdenVideoDataPath;
            PanlabSmartEventsPath = panlabSmartEventsPath;
            PanlabVideoPath = panlabVideoPath;
            RecorderDataPath = recorderDataPath;
        }

        /// <summary>
        /// Directory of the recorded data files
        /// </summary>
        public string RawDataFilePath { get; }

        /// <summary>
        /// Directory of the Campden ABET event files
        /// </summary>
        public string CampdenAbetDataPath { get; }

        /// <summary>
        /// Directory of the Campden video files
        /// </summary>
        public string CampdenVideoDataPath { get; }

        /// <summary>
        /// Directory of the Panlab SMART event files
        /// </summary>
        public string PanlabSmartEventsPath { get; }

        /// <summary>
        /// Directory of the Panlab video files
        /// </summary>
        public string PanlabVideoPath { get; }

        /// <summary>
        /// Directory the recorder writes to, the default directory of exports
        /// </summary>
        public string RecorderDataPath { get; }
    }
}
