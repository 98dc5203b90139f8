/*
 * Holds the fixed display texts of the Beta-Screen window as compile-time constants.
 */
namespace BetaScreen.Properties
{
    /// <summary>
    /// The texts of the Beta-Screen window.
    /// </summary>
    internal static class Resources
    {
        internal const string commonYAxis = "Results: ";
        internal const string defaultInstrumentName = "Beta-Screen";
        internal const string descriptionXAxisCollectiveOverview = "Time [hh:mm:ss]";
        internal const string dilutionSeriesDefault = "Dilution series: -";
        /// <summary>
        /// Concatenating a prefix, a number and its suffix, for example 12, gives "Dilution series
        /// from file: 12 cycles".
        /// </summary>
        internal const string dilutionSeriesFromFilePrefix = "Dilution series from file: ";
        internal const string dilutionSeriesFromFileSuffix = " cycles";
        internal const string dilutionSeriesPrefix = "Dilution series: ";
        internal const string dilutionSeriesSuffix = " doses";
        internal const string durationSeparator = " - ";
        internal const string durationUnknown = "unknown";
        internal const string expanderHeaderWithTemperatureControl = "Experiment and Temperature Control";
        internal const string expanderHeaderWithoutTemperatureControl = "Experiment Control";
        /// <summary>
        /// Uses the description|pattern form of file dialog filters and offers only .xlsx files.
        /// </summary>
        internal const string exporttoCSVFilter = "Excel workbook (*.xlsx)|*.xlsx";
        internal const string fileData = "File data";
        internal const string fileDurationLabel = "Time range: ";
        internal const string filepathLabel = "Log file: ";
        internal const string firmwareLabel = "Firmware";
        /// <summary>
        /// Begins with a colon and a space, so it reads correctly only when appended straight after
        /// another text.
        /// </summary>
        internal const string firmwareUnknown = ": unknown";
        internal const string gridIndexSeparator = ",";
        /// <summary>
        /// Separators carry their own spaces and are placed between values as they stand.
        /// </summary>
        internal const string hardwareSerialSeparator = ", serial ";
        internal const string hardwareVersionSeparator = ", version ";
        internal const string infoSeparator = "; ";
        internal const string settingsLabelDefault = "Settings";
        internal const string settingsLabelSuffix = " Settings";
        internal const string unknown = "unknown";
        internal const string voltage = "Voltage";
    }
}
