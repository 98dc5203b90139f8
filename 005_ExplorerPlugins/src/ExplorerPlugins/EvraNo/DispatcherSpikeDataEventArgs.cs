/*
 * Immutable event data holding a From and To pair of long values and a spike count, all set once
 * by the constructor.
 */
namespace ExplorerPlugins.EvraNo
{
    public class DispatcherSpikeDataEventArgs
    {
        public long From { get; }

        public long To { get; }

        public int SpikeCount { get; }

        public DispatcherSpikeDataEventArgs(long from, long to, int spikeCount)
        {
            From = from;
            To = to;
            SpikeCount = spikeCount;
        }
    }
}
