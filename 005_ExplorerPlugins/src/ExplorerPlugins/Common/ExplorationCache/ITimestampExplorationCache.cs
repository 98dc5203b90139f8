/*
 * Adds per-channel timestamp reads over a time range and asynchronous per-channel histograms to
 * the base exploration cache.
 */
using Branelor.DataStream;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ExplorerPlugins.Common.ExplorationCache {
    public interface ITimestampExplorationCache : IExplorationCache {
        Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long from, long to);

        /// <summary>
        /// TimestampExplorationCache computes this once, reuses it on later calls, and returns null
        /// on failure.
        /// </summary>
        Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(
            int countBuckets,
            CancellationToken cancellationToken,
            long? lowerBound = null,
            long? upperBound = null);
    }
}
