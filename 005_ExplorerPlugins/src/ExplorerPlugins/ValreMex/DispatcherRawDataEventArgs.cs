/*
 * Carries a From/To range and a Count. All three are set once by the constructor and are read-only
 * from outside.
 */
namespace ExplorerPlugins.ValreMex
{
    using System.Linq;

    public class DispatcherRawDataEventArgs
    {
        public long From { get; private set; }

        public long To { get; private set; }

        public int Count { get; private set; }

        public DispatcherRawDataEventArgs(long from, long to, int count)
        {
            this.From = from;
            this.To = to;
            this.Count = count;
        }
    }
}
