/*
 * Tracks, per stream, the last reported progress timestamp, a finished flag and whether the stream
 * sends progress at all, in three dictionaries that AddStream and RemoveStream fill and empty
 * together. Progress events overwrite a stream's timestamp, and GetMinimalProgress returns the
 * smallest timestamp among streams that send progress. StreamsFinished reports whether every
 * registered stream has been marked finished. The reset methods set all timestamps to one value or
 * clear all finished flags, and the methods that use syncLock share that single lock object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

// ReSharper disable PossibleMultipleEnumeration

namespace NorneMex.Core.Instruments.TriggerHandling
{
    public class ProgressHandler
    {
        /// <summary>
        /// Last TimestampTo per stream, starting at 0; its keys decide whether a stream counts as
        /// registered in ContainsStreamID.
        /// </summary>
        private readonly Dictionary<StreamID, long> progressDictionary;
        private readonly Dictionary<StreamID, bool> streamFinished;
        /// <summary>
        /// A true value leaves the stream out of GetMinimalProgress and DoesAnyStreamSendProgress.
        /// </summary>
        private readonly Dictionary<StreamID, bool> doesNotSendProgress;

        private readonly object syncLock;

        public ProgressHandler()
        {
            progressDictionary = new Dictionary<StreamID, long>();
            streamFinished = new Dictionary<StreamID, bool>();
            doesNotSendProgress = new Dictionary<StreamID, bool>();

            syncLock = new object();
        }

        public void AddStream(StreamSettings streamSettings)
        {
            lock (syncLock)
            {
                // A second AddStream for a registered ID is ignored, so its progress, finished
                // flag and progress setting stay as they were.
                if (!ContainsStreamID(streamSettings.StreamID))
                {
                    progressDictionary.Add(streamSettings.StreamID, 0);
                    streamFinished.Add(streamSettings.StreamID, false);
                    doesNotSendProgress.Add(streamSettings.StreamID, streamSettings.DoesNotSendProgress);
                }
            }
        }

        public void RemoveStream(StreamID streamID)
        {
            lock (syncLock)
            {
                if (ContainsStreamID(streamID))
                {
                    progressDictionary.Remove(streamID);
                    streamFinished.Remove(streamID);
                    doesNotSendProgress.Remove(streamID);
                }
            }
        }

        public void UpdateDoesNotSendProgress(StreamID streamID, bool doesNotSend)
        {
            doesNotSendProgress[streamID] = doesNotSend;
        }

        private bool ContainsStreamID(StreamID streamID)
        {
            // Membership is tested by scanning the keys with Equals rather than by hashed lookup.
            return progressDictionary.Keys.Any(a => a.Equals(streamID));
        }

        /// <summary>
        /// Events for unregistered streams are dropped. The value is overwritten, not maximised, so
        /// a later event with an earlier TimestampTo lowers the stored progress.
        /// </summary>
        public void SetProgress(ProgressEventArgs progressEventArgs)
        {
            lock (syncLock)
            {
                if (ContainsStreamID(progressEventArgs.StreamID))
                {
                    progressDictionary[progressEventArgs.StreamID] = progressEventArgs.TimestampTo;
                }
            }
        }

        public void SetStreamFinished(StreamID streamID)
        {
            lock (syncLock)
            {
                var currentStream = streamFinished.Keys.Where(a => a.Equals(streamID)).ToList();

                // The flag is set only when exactly one key equals the given ID.
                if (currentStream.Count == 1)
                    streamFinished[currentStream.First()] = true;
            }
        }

        public bool DoesAnyStreamSendProgress()
        {
            return doesNotSendProgress.Any(a => a.Value == false);
        }

        /// <summary>
        /// Example: A at 500, B at 300 and C at 100 but marked as not sending progress gives 300.
        /// With no streams, or with every stream excluded, the result is 0, and only the second
        /// case logs a warning.
        /// </summary>
        public long GetMinimalProgress()
        {
            var minStreamProgress = long.MaxValue;

            lock (syncLock)
            {
                if(progressDictionary.Count > 0)
                {
                    // Indexing doesNotSendProgress by every progress key relies on AddStream
                    // having added both entries together.
                    var validStreamsProgress = progressDictionary.Where(a => doesNotSendProgress[a.Key] == false).ToDictionary(a => a.Key, a => a.Value);

                    if (validStreamsProgress.Count > 0)
                    {
                        var minValidStreamProgress = validStreamsProgress.Values.Min(a => a);

                        if (minValidStreamProgress < minStreamProgress)
                            minStreamProgress = minValidStreamProgress;
                    }
                    else
                    {
                        Trace.TraceWarning("GetMinimalProgress called with no valid stream, progress keeps being 0");
                    }
                }
            }

            // The long.MaxValue sentinel, left when no stream qualified, is reported as 0.
            return minStreamProgress == long.MaxValue ? 0 : minStreamProgress;
        }

        public void ResetProgressTimestamps()
        {
            ResetProgressTimestamps(0);
        }

        public void ResetProgressTimestamps(long currentTimeStampInMicroSeconds)
        {
            lock (syncLock)
            {
                // The keys are copied with ToList because assigning through the indexer while
                // enumerating the live key collection would invalidate the enumerator.
                foreach (var streamID in progressDictionary.Keys.ToList())
                {
                    progressDictionary[streamID] = currentTimeStampInMicroSeconds;
                }
            }
        }

        public void ResetStreamsFinished()
        {
            lock (syncLock)
            {
                // The keys are copied to an array for the same reason: writing values while
                // enumerating the dictionary itself would throw.
                var keys = streamFinished.Keys.ToArray();
                for (var i = 0; i < keys.Length; i++)
                {
                    var key = keys[i];
                    streamFinished[key] = false;
                }
            }
        }

        public bool StreamsFinished()
        {
            lock (syncLock)
            {
                // All returns true for an empty dictionary, so with no registered streams this
                // reports finished.
                return streamFinished.Values.All(a => a);
            }
        }
    }
}
