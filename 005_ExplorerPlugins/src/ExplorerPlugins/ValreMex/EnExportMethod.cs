/*
 * Export methods; Plain, Triggered and Raster are aliases sharing the values of the first three.
 */
namespace ExplorerPlugins.ValreMex {
    public enum EnExportMethod {
        AroundEvents,
        BetweenEvents,
        BetweenPairedEvents,
        EventTimestamps,
        Plain = AroundEvents,
        Triggered = BetweenEvents,
        Raster = BetweenPairedEvents
    }
}
