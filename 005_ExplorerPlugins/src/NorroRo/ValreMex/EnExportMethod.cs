namespace ExplorerPlugins.ValreMex {
    public enum EnExportMethod {
        AroundEvents,
        BetweenEvents,
        BetweenPairedEvents,
        EventTimestamps
    }
}
