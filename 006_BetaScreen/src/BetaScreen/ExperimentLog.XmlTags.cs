/*
 * Private XML element names of the experiment log, shared by every part of this partial class; a
 * changed value no longer matches a tag written under the old one.
 */
namespace BetaScreen
{
    public partial class ExperimentLog
    {
        // XML tags of the experiment log file (.bsl)
        private const string C_GUID = @"GUID";
        private const string C_DateTimeStart = @"DateTimeStart";
        private const string C_Duration = @"Duration";
        private const string C_PropertySeries = @"PropertySeries";
        private const string C_Count = @"Count";
        private const string C_Markers = @"Markers";
        private const string C_ExperimentSettings = @"ExperimentSettings";
        private const string C_InfoSections = @"InfoSections";
    }
}
