using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BranelorDisplayControls.Common;

namespace ExplorerPlugins.Common.ExplorationCache {
    /// <summary>
    /// Unlike ITimestampExplorationCache, this interface does not derive from IExplorationCache, so
    /// a raw data cache is not bound to expose From, To, the reader or the channel to entity
    /// mapping. T is restricted to value types. GetData returns one inner dictionary per requested
    /// hardware channel id.
    /// </summary>
    public interface IRawDataExplorationCache<T> where T : struct {
        /// <summary>
        /// Retrieves raw data from the file for the given channels and time range while caching the read data.
        /// </summary>
        /// <param name="channels">The hardware ids of the channels to read.</param>
        /// <param name="from">The start time of the terrain to read [µs].</param>
        /// <param name="to">The stop time of the terrain to read [µs].</param>
        /// <returns>A dictionary with the hardware ids of the channels to read as keys and a dictionary with the raw data.</returns>
        Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from, long to);

        /// <summary>
        /// Sub samples a channels data in a worker thread and posts them to an UI thread if new data was calculated.
        /// </summary>
        /// <param name="channel">The hardware id of the channel.</param>
        /// <param name="sampleRange">The size of the sample time bucket.</param>
        /// <param name="cancellationToken">Cancellation Token for the worker thread.</param>
        /// <param name="uiUpdateAction">The action to perform when new data is available, made thread safe by uiTaskScheduler.</param>
        /// <param name="uiTaskScheduler">Task Scheduler to call the passed delegate.</param>
        Task<List<ResampleMinMaxPoint<int>[]>> GetSubsampledChannelDataAsync(int channel,
            int sampleRange, CancellationToken cancellationToken,
            Action<int, List<ResampleMinMaxPoint<int>[]>> uiUpdateAction, TaskScheduler uiTaskScheduler);
    }
}
