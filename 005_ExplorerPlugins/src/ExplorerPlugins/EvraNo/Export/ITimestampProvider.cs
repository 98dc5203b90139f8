/*
 * Two interfaces: a named provider handing out timestamp infos one at a time with finished and
 * failure state, and a reader of timestamps per stream entity.
 */
using CaldaNor;
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export {
    internal interface ITimestampProvider {
        string Name { get; }
        bool IsFinished { get; }
        bool HasFailed { get; }
        string ErrorMessage { get; }
        bool EventsHaveDuration { get; }
        bool TryGetNext(out TimestampInfo nextTimestamp);
    }

    /// <summary>
    /// Batch reads and single segment reads both report a ResultTuple alongside the out value.
    /// </summary>
    internal interface ITimestampReader {
        void SetReaderToStart(StreamEntityID entity);
        ResultTuple TryReadNextTimeStamps(StreamEntityID entity, out IEnumerable<long> timestamps);
        ResultTuple TryReadNextSegmentTimestamp(StreamEntityID entity, out long timestamp);
    }
}
