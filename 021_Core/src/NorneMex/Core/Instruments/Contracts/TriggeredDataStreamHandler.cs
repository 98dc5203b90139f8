/*
 * Tracks how far each registered stream has progressed, plus the last start and stop trigger
 * progress, and reports the smallest of these. AddStream enters a stream with -1. SetProgress
 * overwrites a stream's value under the lock. GetMinimalProgress combines the dictionary minimum
 * with the two trigger values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NorneMex.Core;
using NorneMex.Core.Ports;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using CaldaNor;
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Contracts
{
    public class TriggeredDataStreamHandler
    {
        /// <summary>
        /// Per-stream TimestampTo. A value of -1 means no progress yet and still counts in the
        /// minimum, so streams {A:-1, B:500} yield -1.
        /// </summary>
        private Dictionary<StreamID, long> progressDictionary = new Dictionary<StreamID, long>();
        private object syncLock;

        public long LastStartTriggerProgressTimestamp { get; set; }
        public long LastStopTriggerProgressTimestamp { get; set; }

        public TriggeredDataStreamHandler()
        {
            LastStartTriggerProgressTimestamp = -1;
            LastStopTriggerProgressTimestamp = -1;
            this.syncLock = new object();
        }

        public bool ContainsStreamID(StreamID streamID)
        {
            return progressDictionary.ContainsKey(streamID);
        }

        public void SetProgress(ProgressEventArgs progressEventArgs)
        {
            lock (syncLock)
            {
                // Indexer assignment also adds an unknown stream, whereas AddStream throws
                // ArgumentException for a stream already present.
                progressDictionary[progressEventArgs.StreamID] = progressEventArgs.TimestampTo;
            }
        }

        public void AddStream(StreamID streamID)
        {
            progressDictionary.Add(streamID, -1);
        }

        public long GetMinimalProgress()
        {
            long minimum = long.MaxValue;
            lock(syncLock)
            {
                if (progressDictionary.Count > 0)
                {
                    var minProgress = progressDictionary.Values.Min();
                    if (minProgress < minimum)
                        minimum = minProgress;
                }
            }

            // A trigger value counts only once it is non-negative. With streams {300, 500} and a
            // start trigger of 200, the result is 200.
            if (LastStartTriggerProgressTimestamp >= 0 && LastStartTriggerProgressTimestamp < minimum)
                minimum = LastStartTriggerProgressTimestamp;

            if (LastStopTriggerProgressTimestamp >= 0 && LastStopTriggerProgressTimestamp < minimum)
                minimum = LastStopTriggerProgressTimestamp;

            // With no streams and no set triggers, the long.MaxValue sentinel remains and is
            // reported as 0.
            if (minimum == long.MaxValue)
                minimum = 0;

            return minimum;
        }
    }
}
