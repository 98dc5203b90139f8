/*
 * Kinds of explorer; Generic is fixed at 0, the others follow in order.
 */
namespace ExplorerPlugins.Common.OpenFileDlg {
    public enum EnExplorerType {
        Generic = 0,
        RawDataExplorer,
        SpikeExplorer,
        SweepExplorer
    }
}
