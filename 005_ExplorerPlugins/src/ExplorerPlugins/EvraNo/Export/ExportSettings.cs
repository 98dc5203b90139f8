namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Settings of the spike/event timestamp export: column layout and how event durations are written.
    /// </summary>
    public class ExportSettings {
        /// <summary>
        /// Defaults are one column, with start and stop times written as separate columns.
        /// </summary>
        public enExportColumnLayout ExportColumnLayout { get; set; } = enExportColumnLayout.SingleColumn;
        public enExportEventDuration ExportDuration { get; set; } = enExportEventDuration.StartStop;
    }
}
