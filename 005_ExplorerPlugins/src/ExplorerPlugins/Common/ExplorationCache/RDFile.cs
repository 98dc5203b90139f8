using System.Collections.Generic;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// Represents an interface for cacheable raw data streams.
    /// </summary>
    /// <typeparam name="T">The raw data type (int or ushort)</typeparam>
    public interface IRawDataExplorationCache<T> where T : struct
    {
        /// <summary>
        /// Gets raw data streams from a given stream guid for given channels between tick 'from' and 'to'.
        /// </summary>
        /// <param name="channels">The channels to get the data form.</param>
        /// <param name="from">The beginning tick.</param>
        /// <param name="to">The ending tick</param>
        /// <returns>The raw data streams as a schema's dictionary.</returns>
        Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from, long to);
    }
}
