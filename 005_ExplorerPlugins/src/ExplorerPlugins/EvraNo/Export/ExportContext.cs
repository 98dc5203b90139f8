/*
 * Export options for column layout and event timing; Off shares StartStop's value.
 */
namespace ExplorerPlugins.EvraNo.Export {
    public enum enExportColumnLayout {
        SingleColumn,
        GroupedByEvent
    }

    public enum enExportEventDuration {
        StartStop,
        Off = StartStop,
        Duration
    }
}
