/*
 * Public constant strings for the exported workbook, grouped by section: document properties,
 * sheet names, delimiters and formats, headers for spikes, bursts, per-electrode and meta results,
 * and the log, settings, lab book, hardware and software sheets. As public const values they are
 * copied into every assembly compiled against them, so a change reaches other assemblies only
 * after they are rebuilt. Several names carry identical text, so each can be changed without
 * affecting the others.
 */
namespace BetaScreen
{
    public partial class Export
    {
        /// <summary>
        /// Names used in the exported workbook: sheet names, column and row headers, formats and document properties.
        /// </summary>
        public static class Config
        {
            // document
            public const string DefaultAuthor = "Beta-Screen";
            public const string DefaultDocumentComment = "Beta-Screen experiment results";
            public const string DefaultDocumentCompany = "Example Instruments GmbH";
            /// <summary>
            /// An identifier of a cell style rather than displayed text; the code that defines the
            /// style and the code that applies it by this name have to agree on it.
            /// </summary>
            public const string CellStyleHeaderName = "BetaScreenHeader";

            // sheets
            public const string SheetDefaultName = "BetaScreenDefault";
            /// <summary>
            /// All sheet names here are distinct, as sheets within one workbook must be; Results
            /// and Results Meta differ only by the suffix.
            /// </summary>
            public const string SheetNameSpike = "Spikes";
            public const string SheetNameBurst = "Bursts";
            public const string SheetNameResults = "Results";
            public const string SheetNameResultsMeta = "Results Meta";
            public const string SheetNameLog = "Log";
            public const string SheetNameSettings = "Settings";
            public const string SheetNameLabBook = "Lab Book";
            public const string SheetNameHardware = "Hardware";
            public const string SheetNameSoftware = "Software";

            // delimiters and formats
            public const string DelimiterUnderScore = "_";
            /// <summary>
            /// A colon padded with one space on each side, three characters in total.
            /// </summary>
            public const string DelimiterColonAtSpaces = " : ";
            /// <summary>
            /// A single space character, not a letter or digit, so text that begins with it starts
            /// with a blank.
            /// </summary>
            public const string MeaElectrodePrefix = " ";
            /// <summary>
            /// Custom .NET date format: four-digit year, two-digit month and day, then 24-hour HH,
            /// minutes and seconds; lowercase hh would give a 12-hour clock, and MM is month while
            /// mm is minutes.
            /// </summary>
            public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
            /// <summary>
            /// Pads to at least two digits: 5 becomes "05", 12 stays "12", and 123 keeps all three
            /// digits.
            /// </summary>
            public const string DurationNumberFormat = "00";
            public const string DurationTimeSeparator = ":";
            /// <summary>
            /// A single hyphen used as the empty-value text; the lab-book constant below has the
            /// same value but is separate, so either can change alone.
            /// </summary>
            public const string ColumnDataNone = "-";
            public const string LabBookDataNone = "-";

            // raw spikes and bursts
            public const string HeaderSuffixTime = "Time [s]";
            /// <summary>
            /// The unit goes in square brackets at the end of the header, the same convention the
            /// headers further down use for s, ms, %, °C and Hz.
            /// </summary>
            public const string HeaderSuffixAmplitude = "Amplitude [mV]";
            public const string HeaderSuffixDuration = "Duration [ms]";
            public const string HeaderSuffixNumberOfSpikes = "Number of Spikes";

            // results per electrode
            public const string ColumnHeaderCondition = "Condition";
            public const string ColumnHeaderFrom = "From [s]";
            public const string ColumnHeaderTo = "To [s]";
            /// <summary>
            /// These prefixes hold the same texts as the meta-electrode column headers below but
            /// are separate constants, so changing one group leaves the other unchanged.
            /// </summary>
            public const string HeaderPrefixSpike = "Spike Count";
            public const string HeaderPrefixBurst = "Burst Count";
            public const string HeaderPrefixFopp = "FOPP [%]";
            public const string HeaderPrefixBurstDuration = "Burst Duration [ms]";
            public const string HeaderPrefixInterBurstInterval = "Inter-Burst Interval [ms]";
            public const string HeaderPrefixSpikesPerBurst = "Spikes per Burst";

            // results of the meta electrode
            public const string ColumnHeaderSpikeCount = "Spike Count";
            public const string ColumnHeaderBurstCount = "Burst Count";
            public const string ColumnHeaderFopp = "FOPP [%]";
            public const string ColumnHeaderBurstDuration = "Burst Duration [ms]";
            public const string ColumnHeaderInterBurstInterval = "Inter-Burst Interval [ms]";
            public const string ColumnHeaderSpikesPerBurst = "Spikes per Burst";
            /// <summary>
            /// Channel Count has no counterpart among the per-electrode prefixes.
            /// </summary>
            public const string ColumnHeaderChannelCount = "Channel Count";

            // experiment log
            public const string HeaderLogGeneral = "Experiment";
            public const string HeaderLogDateAndTime = "Date and Time";
            public const string HeaderLogDuration = "Duration";
            public const string HeaderLogTestSeries = "Test Series";
            public const string HeaderLogPlate = "Plate";
            public const string HeaderLogCompound = "Compound";
            public const string HeaderLogDose = "Dose";
            public const string HeaderLogNotes = "Notes";
            public const string HeaderLogExperimentCycles = "Experiment Cycles";
            public const string HeaderLogCycle = "Cycle";
            /// <summary>
            /// Each cycle phase (apply compound, wash-in, measurement) has a From/To pair, all in
            /// seconds.
            /// </summary>
            public const string HeaderLogApplyCompoundFrom = "Apply Compound From [s]";
            public const string HeaderLogApplyCompoundTo = "Apply Compound To [s]";
            public const string HeaderLogWashInFrom = "Wash-In From [s]";
            public const string HeaderLogWashInTo = "Wash-In To [s]";
            public const string HeaderLogMeasurementFrom = "Measurement From [s]";
            public const string HeaderLogMeasurementTo = "Measurement To [s]";
            public const string HeaderLogMarkers = "Markers";
            public const string HeaderLogMarker = "Marker";
            /// <summary>
            /// The same text as HeaderSuffixTime, under a different name.
            /// </summary>
            public const string HeaderLogTime = "Time [s]";
            public const string HeaderLogName = "Name";
            public const string HeaderLogNote = "Note";

            // experiment settings
            public const string ExperimentFlow = "Experiment Flow";
            public const string ExperimentMode = "Experiment Mode";
            /// <summary>
            /// Phase durations are in seconds, while the dead time and burst limits below are in
            /// milliseconds and spike frequencies in hertz.
            /// </summary>
            public const string ExperimentModeWashIn = "Wash-In Duration [s]";
            public const string ExperimentModeMeasurement = "Measurement Duration [s]";
            public const string TestSeriesPredefined = "Predefined Test Series";
            public const string TemperatureControl = "Temperature Control";
            public const string TemperatureTargetValue = "Target Temperature [°C]";
            public const string TemperatureHasIntegratedTemperatureControl = "Hardware with Integrated Temperature Control";
            public const string TemperatureConnected = "Connected";
            public const string SpikeDetection = "Spike Detection";
            public const string SpikeDetectionOnChannelBasis = "Threshold Target";
            public const string SpikeDetectionStdDevFactor = "Standard Deviation Factor";
            public const string SpikeDetectionDeadTime = "Dead Time [ms]";
            public const string BurstOnSetAndEnd = "Burst Onset and End";
            public const string BurstOnSetAndEndMinNumberofSpikesInBurst = "Min. Number of Spikes in Burst";
            public const string BurstOnSetAndEndMinBurstDuration = "Min. Burst Duration [ms]";
            public const string BurstOnSetAndEndMinSpikeFrequency = "Min. Spike Frequency at Onset [Hz]";
            /// <summary>
            /// Onset and end frequencies are separate settings with separate headers, both in Hz.
            /// </summary>
            public const string BurstOnSetAndEndMinSpikeFrequencyEnd = "Min. Spike Frequency at End [Hz]";
            public const string BurstOnSetAndEndMaxMergeInterval = "Max. Merge Interval [ms]";
            public const string RegionOfInterestHandling = "Region of Interest Handling";
            public const string BorderOverlapBurstHandling = "Bursts Overlapping a Border";
            public const string CompleteOverlapBurstHandling = "Bursts Overlapping Completely";
            public const string MetaStatisticalValue = "Statistical Value for Meta Analysis";
            public const string DefaultRoiSize = "Default ROI Size [s]";

            // lab book
            public const string HeaderLabBook = "Project";
            public const string HeaderLabBookInstitution = "Institution";
            public const string HeaderLabBookDirector = "Director";
            public const string HeaderLabBookAssistant = "Assistant";
            public const string HeaderLabBookCompound = "Compound";
            public const string HeaderLabBookMedium = "Medium";

            // hardware
            public const string Connection = "Connection";
            public const string ConnectionDeviceType = "Device Type";
            /// <summary>
            /// Reads "Serial Number", the same text as InfoHeadstageType further down.
            /// </summary>
            public const string SerialNumberOfDevice = "Serial Number";
            public const string FirmwareVersionOfDevice = "Hardware Version";
            public const string HardwareComponentS = "Firmware Versions";
            /// <summary>
            /// A comma followed by one space, two characters, unlike the padded colon delimiter
            /// above.
            /// </summary>
            public const string InfoConnectionSeparator = ", ";
            public const string InfoConnectionUsbRootHub = "USB Root Hub";
            public const string InfoConnectionVendor = "USB Vendor";
            public const string InfoHeadstage = "Headstage";
            public const string InfoHeadstageType = "Serial Number";
            public const string InfoHeadstageLabel = "Label";
            public const string InfoHeadstageElectrodes = "Electrodes";
            public const string InfoHeadstageElectrodesName = "Name";
            public const string InfoHeadstageHardwareId = "Hardware ID";
            /// <summary>
            /// Column and Row label the position of an electrode, listed next to its name and
            /// hardware ID.
            /// </summary>
            public const string InfoHeadstageColumn = "Column";
            public const string InfoHeadstageRow = "Row";

            // software
            public const string BetaScreenVersion = "Software Version";
            /// <summary>
            /// The software version and the plug-in version are separate rows with separate labels.
            /// </summary>
            public const string BetaScreenPlugInVersion = "Plug-in Version";
            public const string OSVersion = "OS Version";
        }
    }
}
