namespace ExplorerPlugins.EvraNo.Export {
    public enum enExportColumnLayout {
        SingleColumn,
        GroupedByEvent
    }

    public enum enExportEventDuration {
        StartStop,
        Duration
    }
}
