/*
 * Abstract base for replaying a raw data file. It holds the file state and raises typed events
 * that carry the played-back data. Derived classes implement opening, closing, replaying,
 * starting, stopping and the direct data queries, and they fire the events through the protected
 * Dispatch methods. Those methods are the only raisers shown, and each does nothing when no
 * handler is attached. Until a derived class fills them, the recording indexes stay -1 and the
 * header dictionary stays empty.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Base of the dispatchers that play the recordings of a raw data file back as streams: the data is handed on through the events.
    /// </summary>
    public abstract class DispatcherBase
    {
        /// <summary> Time window (µs) and channels of a recording to be dispatched; Channels == null dispatches all channels. </summary>
        public class RegionOfInterest
        {
            public long From { get; set; }
            public long To { get; set; }
            public List<int> Channels { get; set; }
        }

        /// <summary> State of the dispatching. </summary>
        public enum enState
        {
            NextRecording,
            NextROI,
            FinishROI,
            FinishRecording,
            /// <summary>
            /// Finished has the same value as FinishRecording. A comparison cannot tell them apart,
            /// and a switch with case labels for both does not compile because the labels
            /// duplicate.
            /// </summary>
            Finished = FinishRecording
        }

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs(int recording, enState state)
            {
                Recording = recording;
                State = state;
            }

            public int Recording { get; private set; }
            public enState State { get; private set; }
        }

        /// <summary>
        /// Each Evt event has a matching protected Dispatch method below that is its only raiser
        /// here. Subscribers receive the stream Guid with the payload.
        /// </summary>
        public event Action<Guid, RawDataPacket<int>> EvtRawDataInt32;
        public event Action<Guid, RawDataPacket<short>> EvtRawDataInt16;
        public event Action<Guid, long, long, Dictionary<int, DataTimeStamp>> EvtTimestamp;
        public event Action<Guid, long, long, Dictionary<int, List<DataSegment<int>>>> EvtSegments;
        public event Action<Guid> EvtStreamFinished;
        public event EventHandler<StateEventArgs> EvtState;

        protected DispatcherBase()
        {
            // -1 stands for "none yet" in both values, so a zero index can still be a real
            // recording once a derived class sets one.
            Recording = -1;
            Recordings = -1;
            // The dictionary starts empty rather than null, so callers can read it before a file
            // is opened.
            RecordingHeader = new Dictionary<int, RecordingHeader>();
        }

        public bool IsFileOpen { get; protected set; }
        public int Recording { get; protected set; }
        public int Recordings { get; protected set; }
        public FileHeader FileHeader { get; protected set; }
        public Dictionary<int, RecordingHeader> RecordingHeader { get; protected set; }

        public abstract InfoFile GetFileInfo(string fileName);
        public abstract void FileOpen(string fileName);
        public abstract void FileClose();
        public abstract void Replay(int recording, List<Guid> streams);
        public abstract void Replay(int recording, List<Guid> streams, List<RegionOfInterest> rois);
        public abstract void Start(int recording, Guid stream);
        public abstract void Start(int recording, Guid stream, List<RegionOfInterest> rois);
        public abstract void Start(int recording, List<Guid> streams);
        public abstract void Start(int recording, List<Guid> streams, List<RegionOfInterest> rois);
        public abstract void Stop();
        public abstract List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id) where T : struct;
        public abstract Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id) where T : struct;
        public abstract Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to) where T : struct;

        protected void DispatchEvtDataInt32(Guid stream, RawDataPacket<int> packet)
        {
            // The null-conditional invoke reads the delegate once. If no handler is attached
            // nothing happens, and a handler removed concurrently cannot cause a
            // NullReferenceException between the check and the call.
            EvtRawDataInt32?.Invoke(stream, packet);
        }

        protected void DispatchEvtDataInt16(Guid stream, RawDataPacket<short> packet)
        {
            EvtRawDataInt16?.Invoke(stream, packet);
        }

        protected void DispatchEvtTimestamps(Guid stream, long from, long to, Dictionary<int, DataTimeStamp> timeStamps)
        {
            EvtTimestamp?.Invoke(stream, from, to, timeStamps);
        }

        protected void DispatchEvtSegments(Guid stream, long from, long to, Dictionary<int, List<DataSegment<int>>> segments)
        {
            EvtSegments?.Invoke(stream, from, to, segments);
        }

        protected void DispatchEvtStreamFinished(Guid stream)
        {
            EvtStreamFinished?.Invoke(stream);
        }

        protected void DispatchEvtState(int recording, enState state)
        {
            // Because of the null-conditional, the StateEventArgs is only allocated when at least
            // one handler is attached. The sender is always this dispatcher.
            EvtState?.Invoke(this, new StateEventArgs(recording, state));
        }
    }
}
