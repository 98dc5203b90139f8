using Branelor.DataStream;
using System.Collections.Generic;

namespace ExplorerPlugins.Common.ExplorationCache {
    /// <summary>
    /// Try caching for segment data with equal segment sizes per channel selection and time range.
    /// </summary>
    /// <typeparam name="T">The data type of the raw data, read from the exploration file.</typeparam>
    public interface ISegmentExplorationCache<T> : ITimestampExplorationCache where T : struct {
        /// <summary>
        /// Keyed by channel ID; each value holds that channel's segments between from and to.
        /// </summary>
        Dictionary<int, List<DataSegment<T>>> GetSegments(IEnumerable<int> channels, long from, long to);
    }
}
