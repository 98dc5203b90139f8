using Branelor.RawDataFileIO;
using System;

namespace ExplorerPlugins.Common.ExplorationCache {
    /// <summary>
    /// An exploration cache holds channel data or timestamps for a specified time range.
    /// Consecutive read operations on data inside of the range will be performed on data already in cache
    /// unless the requested data is outside of the time range.
    /// </summary>
    public interface IExplorationCache {
        /// <summary>
        /// Start of current time range (µs).
        /// </summary>
        long From { get; }

        /// <summary>
        /// End of currently cached time range (µs).
        /// </summary>
        long To { get; }

        /// <summary>
        /// The index of the mea configuration section to load from.
        /// </summary>
        int RecordingHeaderNumber { get; }

        /// <summary>
        /// The identifier of the stream to load from.
        /// </summary>
        Guid StreamGuid { get; }

        /// <summary>
        /// The reader holding the underlying data handling.
        /// </summary>
        Reader Reader { get; }

        /// <summary>
        /// The data file to load from.
        /// </summary>
        string DataFile { get; }

        /// <summary>
        /// The mapping from channel ID to entity ID.
        /// </summary>
        int? MapChannelIdToEntityId(int channelID);
    }
}
