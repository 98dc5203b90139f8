namespace BetaScreen.Dialogs
{
    /// <summary>
    /// The properties of a log entry (LogEntryViewModel) the columns of DlgViewLogDataGrid bind to.
    /// </summary>
    public static class DlgViewLogDataContent
    {
        /// <summary>
        /// nameof ties each column name to its property, so renaming a property in
        /// LogEntryViewModel renames the bound path with it.
        /// </summary>
        public const string sPropertyCycle = nameof(LogEntryViewModel.CycleNumber);
        public const string sPropertyDose = nameof(LogEntryViewModel.Dose);
        public const string sPropertyCompound = nameof(LogEntryViewModel.Compound);
        public const string sPropertyApply = nameof(LogEntryViewModel.ApplyDuration);
        public const string sPropertyWashIn = nameof(LogEntryViewModel.WashInDuration);
        public const string sPropertyMeas = nameof(LogEntryViewModel.MeasurementDuration);
        public const string sPropertyNotes = nameof(LogEntryViewModel.Notes);
    }
}
