using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Plays back a recording either in real time, with a timer paced by the packet length
    /// (Replay), or as fast as possible on its own thread (Start). Both modes share the dispatch
    /// fields below (ROI list, From/To, channels).
    /// </summary>
    public class Dispatcher : DispatcherBase
    {
        private object lockFileAccess = new object();
        private Reader reader = new Reader();
        private Thread dispachThreadData;
        private Stopwatch stopWatch = new Stopwatch();
        private Timer replayTimer;

        /// <summary>
        /// Both flags are written and read across threads: the timer callback or dispatch thread on
        /// one side, the caller of Start/Stop on the other.
        /// </summary>
        private volatile bool isDispatching;
        private volatile bool stop;

        // Replay variables
        private List<Guid> replayStreams = new List<Guid>();
        /// <summary>
        /// -1 means that no recording has been selected yet.
        /// </summary>
        private int replayRecording = -1;

        // Dispatch variables
        private List<Guid> dispatchStreams;
        private int dispatchRecording = -1;
        private int currentRoiIndex;
        private List<RegionOfInterest> dispatchRois = new List<RegionOfInterest>();
        /// <summary>
        /// Time span of one frame packet in time stamp units. Frames per packet =
        /// dataPacketDuration / Tick, for example 100000 / 20000 = 5. Replay also uses it / 1000 as
        /// a timer delay in milliseconds: 100 ms.
        /// </summary>
        private long dataPacketDuration = 100000;
        private long dispatchFrom = -1;
        private long dispatchTo = -1;
        /// <summary>
        /// Both are only non-null during Replay; dispatch() sets them to null so Start delivers
        /// plain file time stamps. A lastTimeStamp of -1 means that no packet has been sent since
        /// the last rewind.
        /// </summary>
        private Dictionary<Guid, long> lastTimeStamp;
        private Dictionary<Guid, long> baseTimeStamp;


        // Definition of a interval in which times stamps (100000 == 10ms) are accumulated before dispatched
        private const Int64 timeStampDispatchInterval = 10 * 1000 * 1000;
        // Definition of a interval in which segment data is accumulated before dispatched
        private const Int64 segmentDispatchInterval = 10 * 1000 * 1000;

        private List<int> dispatchChannels;


        /// <summary>
        /// Validates the magic of the files. Files that have other magic will not be opened.
        /// </summary>
        public string FileMagic { get; set; }
        /// <summary>
        /// Flag, whether after last ROI is replayed, ROI 0 is replayed. Useful for looping.
        /// </summary>
        public bool ReplayUntilStop { get; set; } = true;
        /// <summary>
        /// Flag that enables incrementing the time when rewinding a recording (e.g. if looping is used).
        /// </summary>
        public bool IncrementTimeAfterEachLoop { get; set; } = false;


        public Dispatcher()
        {
            // FileOpen requires exact equality with the magic stored in the file, so set this
            // before opening.
            FileMagic = "";
        }


        #region API

        public override InfoFile GetFileInfo(string fileName)
        {
            return reader.GetFileInfo(fileName);
        }

        /// <summary> Opens a BranelorRawFile. </summary>
        public override void FileOpen(string fileName)
        {
            // The previous file is closed first, even if the new one then fails a check below. In
            // that case IsFileOpen stays false.
            if (IsFileOpen) FileClose();
            if (File.Exists(fileName) == false)
            {
                throw new ExcFileIO("File: " + fileName + " does not exist.");
            }
            var info = reader.GetFileInfo(fileName);
            if (info.Magic != FileMagic)
            {
                throw new ExcFileIO("File: " + fileName + " has wrong file magic.");
            }
            // The reader only opens the file after both the magic check and the version check have
            // passed.
            if (info.Version < 5)
            {
                throw new ExcFileIO("File: " + fileName + " has file version < 5.");
            }
            else
            {
                reader.FileOpen(fileName);
            }
            FileHeader = reader.FileHdr;
            RecordingHeader = reader.RecordingHdr;
            Recordings = reader.Recordings.Count;
            IsFileOpen = true;
        }

        /// <summary> Closes a BranelorRawFile. </summary>
        public override void FileClose()
        {
            reader.FileClose();
            IsFileOpen = false;
            Recording = -1;
            Recordings = -1;
            FileHeader = null;
            RecordingHeader.Clear();
        }

        /// <summary> Starts the replay of recorded raw data of a BranelorRawFile in real time. Raw data is dispatched through the associated events. Optionally regions of interest can be dispatched. </summary>
        public override void Replay(int recording, List<Guid> streams)
        {
            // The default ROI covers the whole recording, from 0 to Duration, without a channel
            // restriction.
            var dispatchRois = new List<RegionOfInterest>();
            RegionOfInterest dispatchRoi = new RegionOfInterest();
            dispatchRoi.From = 0;
            dispatchRoi.To = reader.RecordingHdr[recording].Duration;
            dispatchRois.Add(dispatchRoi);

            Replay(recording, streams, dispatchRois);
        }

        /// <summary> Starts the replay of recorded raw data of a BranelorRawFile in real time. Raw data is dispatched through the associated events. 
        /// Optionally after each cycle the index is rewinded to the beginning. </summary>
        public override void Replay(int recording, List<Guid> streams, List<RegionOfInterest> rois)
        {
            // One entry is created for every requested stream, including streams that are filtered
            // out below. The maps are reset on every Replay, so the loop time offset restarts at
            // 0.
            baseTimeStamp = new Dictionary<Guid, long>();
            lastTimeStamp = new Dictionary<Guid, long>();

            foreach (var s in streams)
            {
                baseTimeStamp.Add(s, 0);
                lastTimeStamp.Add(s, -1);
            }

            // An unknown recording returns silently, without any state event.
            if (reader.RecordingHdr.ContainsKey(recording) == false) return;

            stop = false;
            replayRecording = recording;
            replayStreams.Clear();
            dispatchRois = rois;

            // get valid streams to be replayed
            foreach (var stream in streams)
            {
                var streamType = reader.RecordingHdr[replayRecording].GetStreamType(stream);
                // Only Analog and Frame streams can be replayed; TimeStamp and Segment streams are
                // dropped without notice.
                if (streamType == enStreamType.Analog || streamType == enStreamType.Frame)
                {
                    replayStreams.Add(stream);
                }
            }

            // An empty ROI list starts nothing and raises no event.
            if (dispatchRois.Count > 0)
            {
                dispatchFrom = dispatchRois[0].From;
                dispatchTo = dispatchRois[0].To;
                dispatchChannels = dispatchRois[0].Channels;
                currentRoiIndex = 0;

                foreach (var stream in replayStreams)
                {
                    // Replay positions and reads analog streams over all their channels, so ROI
                    // channel lists do not restrict it.
                    reader.SetReaderPosition(replayRecording, stream, dispatchFrom);
                }

                isDispatching = true;
                DispatchEvtState(replayRecording, enState.NextRecording);
                DispatchEvtState(replayRecording, enState.NextROI);
                //machinetime - filetime: comparison of data packets
                replayTimer = new Timer((state) =>
                {
                    // The results are combined with AND, so the ROI ends as soon as any single
                    // stream runs out.
                    bool anyLeft = true;
                    // This takes the packet length of the first analog stream and sets the pace
                    // for the next tick.
                    long tsOffset = -1;

                    //stop performance
                    stopWatch.Reset();
                    stopWatch.Start();


                    //dispatch datapackets
                    if (stop == false)
                    {
                        for (int i = 0; i < replayStreams.Count; i++)
                        {
                            var stream = replayStreams[i];
                            if (reader.RecordingHdr[replayRecording].GetStreamType(stream) == enStreamType.Analog)
                            {
                                anyLeft &= ReadDispatchPacketAnalog(replayRecording, stream, out long streamOffset);

                                if (tsOffset == -1)
                                {
                                    tsOffset = streamOffset;
                                }

                            }
                            else if (reader.RecordingHdr[replayRecording].GetStreamType(stream) == enStreamType.Frame)
                            {
                                anyLeft &= ReadDispatchPacketFrame(replayRecording, stream, dataPacketDuration);
                            }

                        }
                    }


                    //stop/rewind replay
                    if (anyLeft == false)
                    {
                        DispatchEvtState(replayRecording, enState.FinishROI);

                        // Move to the next ROI. After the last one, loop to ROI 0 if
                        // ReplayUntilStop is set, otherwise stop.
                        if (currentRoiIndex < dispatchRois.Count - 1)
                        {
                            // dispatch next region of interest
                            currentRoiIndex++;
                            dispatchFrom = dispatchRois[currentRoiIndex].From;
                            dispatchTo = dispatchRois[currentRoiIndex].To;
                            dispatchChannels = dispatchRois[currentRoiIndex].Channels;

                            foreach (Guid stream in replayStreams)
                            {
                                reader.SetReaderPosition(replayRecording, stream, dispatchFrom);
                            }

                            DispatchEvtState(replayRecording, enState.NextROI);
                        }
                        else if (ReplayUntilStop == true)
                        {
                            // Start from beginning if no stop signal has been given
                            currentRoiIndex = 0;
                            dispatchFrom = dispatchRois[0].From;
                            dispatchTo = dispatchRois[0].To;
                            dispatchChannels = dispatchRois[0].Channels;

                            foreach (Guid stream in replayStreams)
                            {
                                reader.SetReaderPosition(replayRecording, stream, dispatchFrom);
                            }

                            DispatchEvtState(replayRecording, enState.NextROI);

                        }
                        else
                        {
                            stop = true;
                        }
                    }


                    //timerstuff
                    if (stop == true)
                    {
                        // The timer disposes itself from inside its own callback. FinishRecording
                        // is raised on the timer thread.
                        DispatchEvtState(replayRecording, enState.FinishRecording);
                        replayTimer.Dispose();
                        isDispatching = false;
                    }
                    else
                    {
                        // The next tick is delayed by the packet length minus the processing time,
                        // or fires at once if running late. Example: tsOffset 1000000 gives 1000
                        // ms; with 300 ms elapsed the delay is 700 ms.
                        stopWatch.Stop();
                        long elapsed = stopWatch.ElapsedMilliseconds;
                        if (tsOffset == -1)
                        {
                            if (elapsed < (dataPacketDuration / 1000))
                            {
                                // A period of -1 makes each schedule a one-shot.
                                replayTimer.Change((dataPacketDuration / 1000) - elapsed, -1);
                            }
                            else
                            {
                                replayTimer.Change(0, -1);
                            }
                        }
                        else
                        {
                            if (elapsed < (tsOffset) / 1000)
                            {
                                replayTimer.Change((tsOffset / 1000) - elapsed, -1);
                            }
                            else
                            {
                                replayTimer.Change(0, -1);
                            }
                        }

                    }

                });
                replayTimer.Change(0, -1);
            }
        }

        /// <summary> Starts the dispatching of recorded raw data of a BranelorRawFile. Raw data is dispatched through the associated events. 
        ///           Before dispatching data the metadata of the streams is dispatched first. Afterwards the channel data is dispatched. </summary>
        public override void Start(int recording, Guid stream)
        {
            var dispatchRois = new List<RegionOfInterest>();
            RegionOfInterest dispatchRoi = new RegionOfInterest();
            dispatchRoi.From = 0;
            dispatchRoi.To = reader.RecordingHdr[recording].Duration;
            dispatchRois.Add(dispatchRoi);

            List<Guid> s = new List<Guid> { stream };
            Start(recording, s, dispatchRois);
        }

        /// <summary> Starts the dispatching of recorded raw data of a BranelorRawFile. Raw data is dispatched through the associated events. 
        ///           Before dispatching data the metadata of the streams is dispatched first. Afterwards the channel data is dispatched. </summary>
        public override void Start(int recording, Guid stream, List<RegionOfInterest> rois)
        {
            List<Guid> streams = new List<Guid> { stream };
            Start(recording, streams, rois);
        }

        /// <summary> Starts the dispatching of recorded raw data of a BranelorRawFile. Raw data is dispatched through the associated events. 
        ///           Before dispatching data the metadata of the streams is dispatched first. Afterwards the channel data is dispatched. </summary>
        public override void Start(int recording, List<Guid> streams)
        {
            var dispatchRois = new List<RegionOfInterest>();
            RegionOfInterest dispatchRoi = new RegionOfInterest();
            dispatchRoi.From = 0;
            dispatchRoi.To = reader.RecordingHdr[recording].Duration;
            dispatchRois.Add(dispatchRoi);

            Start(recording, streams, dispatchRois);
        }

        /// <summary> Starts the dispatching of recorded raw data of a BranelorRawFile. Raw data is dispatched through the associated events. 
        ///           Before dispatching data the metadata of the streams is dispatched first. Afterwards the channel data is dispatched. </summary>
        public override void Start(int recording, List<Guid> streams, List<RegionOfInterest> rois)
        {
            // Each of these guards returns silently, with no state event.
            if (isDispatching == true) return;
            if (IsFileOpen == false) return;
            if (reader.RecordingHdr.ContainsKey(recording) == false) return;


            stop = false;
            dispatchRecording = recording;
            // The lists are kept by reference, so changes the caller makes during a run affect the
            // dispatch.
            dispatchStreams = streams;
            dispatchRois = rois;
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // dispatch finishes or Stop is called.
            dispachThreadData = new Thread(dispatch);
            dispachThreadData.Start();
        }

        /// <summary> Stops currently running replay. </summary>
        public override void Stop()
        {
            // This only sets the flag. Replay ends at its next tick, and dispatch ends after its
            // current round over the streams.
            stop = true;
        }


        /// <summary> Retrieves event data for a specific stream and event ID of a BranelorRawFile. The whole recording is loaded. </summary>
        /// <param name="recording"> Index of the recording in the BranelorRawFile </param>
        /// <param name="stream">    Stream ID </param>
        /// <param name="id">        Event ID </param>
        public override List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id)
        {
            return reader.GetEvents<T>(recording, stream, id);
        }

        /// <summary> Retrieves data for a specific analog channel from a BranelorRawFile. The whole recording is loaded. </summary>
        /// <param name="recording"> Index of the recording in the BranelorRawFile </param>
        /// <param name="stream">    Stream ID </param>
        /// <param name="id">        Analog Channel ID </param>
        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id)
        {
            return GetChannelData<T>(recording, stream, id, 0, reader.RecordingHdr[recording].Duration);
        }

        /// <summary> Retrieves data for a specific analog channel within a given interval from a BranelorRawFile. </summary>
        /// <param name="recording"> Index of the recording in the BranelorRawFile </param>
        /// <param name="stream">    Stream ID </param>
        /// <param name="id">        Analog Channel ID </param>
        /// <param name="from">      Start time, starting when the data should be retrieved </param>
        /// <param name="to">        End time, until when data should be retrieved </param>
        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to)
        {
            return reader.GetChannelData<T>(recording, stream, id, from, to);
        }
        #endregion API


        #region specific methods


        private void dispatch()
        {
            // Null maps make the analog readers send file time stamps without any loop offset.
            baseTimeStamp = null;
            lastTimeStamp = null;
            Dictionary<Guid, bool> dispatchState = new Dictionary<Guid, bool>();
            Dictionary<Guid, long> frameTimeStamps = new Dictionary<Guid, long>();
            Dictionary<Guid, long> segmentTimeStamps = new Dictionary<Guid, long>();
            isDispatching = true;
            DispatchEvtState(dispatchRecording, enState.NextRecording);

            foreach (var dispatchRoi in dispatchRois)
            {
                dispatchFrom = dispatchRoi.From;
                dispatchTo = dispatchRoi.To;
                dispatchChannels = dispatchRoi.Channels;

                // Invalid ROIs are skipped without a NextROI or FinishROI event.
                if (dispatchFrom < 0 || dispatchFrom > dispatchTo)
                    continue;

                DispatchEvtState(dispatchRecording, enState.NextROI);

                // Init Time Stamps and read infos
                foreach (var stream in dispatchStreams)
                {
                    if (dispatchChannels == null)
                        reader.SetReaderPosition(dispatchRecording, stream, dispatchFrom);
                    else
                        reader.SetReaderPosition(dispatchRecording, stream, dispatchChannels, dispatchFrom);

                    // State is reset per ROI. A stream stays active until its reader first reports
                    // no more data.
                    dispatchState[stream] = true;

                    switch (reader.RecordingHdr[dispatchRecording].GetStreamType(stream))
                    {
                        case enStreamType.TimeStamp:
                            // TimeStamp and Segment streams are read in fixed time windows that
                            // start at the ROI start, not in packets.
                            frameTimeStamps[stream] = dispatchFrom;
                            break;
                        case enStreamType.Segment:
                            segmentTimeStamps[stream] = dispatchFrom;
                            break;
                    }

                }


                // Each pass reads one packet from every active stream, so the streams are
                // interleaved in time.
                while (true)
                {
                    foreach (var stream in dispatchStreams)
                    {
                        if (dispatchState[stream])
                        {
                            bool ret;
                            enStreamType streamType = reader.RecordingHdr[dispatchRecording].GetStreamType(stream);
                            switch (streamType)
                            {
                                case enStreamType.Analog:
                                    if (dispatchChannels == null)
                                        ret = ReadDispatchPacketAnalog(dispatchRecording, stream, out long _);
                                    else
                                        ret = ReadDispatchPacketAnalog(dispatchRecording, stream, dispatchChannels, out long _);
                                    break;
                                case enStreamType.Frame:
                                    ret = ReadDispatchPacketFrame(dispatchRecording, stream, dataPacketDuration);
                                    break;
                                case enStreamType.TimeStamp:
                                    if (dispatchChannels == null)
                                        ret = ReadDispatchPacketEvent(dispatchRecording, stream, frameTimeStamps[stream]);
                                    else
                                        ret = ReadDispatchPacketEvent(dispatchRecording, stream, dispatchChannels, frameTimeStamps[stream]);

                                    frameTimeStamps[stream] += timeStampDispatchInterval;
                                    break;
                                case enStreamType.Segment:
                                    if (dispatchChannels == null)
                                        ret = ReadDispatchPacketSegment(dispatchRecording, stream, segmentTimeStamps[stream]);
                                    else
                                        ret = ReadDispatchPacketSegment(dispatchRecording, stream, dispatchChannels, segmentTimeStamps[stream]);

                                    segmentTimeStamps[stream] += segmentDispatchInterval;
                                    break;
                                // An unsupported stream type aborts the whole dispatch, including
                                // the remaining ROIs, after raising the finish events.
                                default:
                                    isDispatching = false;

                                    DispatchEvtState(dispatchRecording, enState.FinishROI);
                                    DispatchEvtState(dispatchRecording, enState.FinishRecording);
                                    return;
                            }

                            // StreamFinished is raised only on the first false, so at most once
                            // per stream and ROI from this loop.
                            if (dispatchState[stream] == true && ret == false)
                            {
                                dispatchState[stream] = false;
                                DispatchEvtStreamFinished(stream);
                            }
                        }
                    }

                    // When all states are false, all disptached streams have been dispatched
                    if (dispatchState.Any(st => st.Value == true) == false)
                        break;

                    // break for stop command
                    if (stop == true)
                        break;
                }
                // Streams still active after a stop are finished here, so every stream gets
                // exactly one StreamFinished per ROI.
                foreach (var stream in dispatchStreams)
                {
                    if (dispatchState[stream]) // Dispatch remaining stream events that did not necessarily trigger a DistpatchDataPacket method as such
                        DispatchEvtStreamFinished(stream);
                }
                DispatchEvtState(dispatchRecording, enState.FinishROI);

                // break for stop command
                if (stop == true)
                    break;
            }


            // isDispatching is cleared before FinishRecording so that a handler of that event can
            // call Start again.
            isDispatching = false;
            DispatchEvtState(dispatchRecording, enState.FinishRecording);
        }


        // Read Analog Data packet from BranelorRawFile recording index (int) and dispatch
        // to event DispatchEvtDataInt32, returns true if more dispatch packets of given
        // stream are available
        private bool ReadDispatchPacketAnalog(int recording, Guid stream, out long tsOffset)
        {
            // Packet start and length stay -1 if nothing was read, and the packet is still
            // dispatched.
            Dictionary<int, DataChunk<int>> data = new Dictionary<int, DataChunk<int>>();
            long minFrameStart = -1;
            long frameLen = -1;

            bool ret = ReadAnalog(recording, stream, reader.RecordingHdr[recording].AnalogStreams[stream].Entities.GetIDs(), ref minFrameStart, ref frameLen, data);
            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                // A start earlier than the previous end means the reader was rewound for a loop.
                // The offset then grows by the previous end. Example: the last packet ended at
                // 5000000 and the next starts at 0, so the base becomes 5000000.
                if (lastTimeStamp[stream] > minFrameStart)
                {
                    baseTimeStamp[stream] = baseTimeStamp[stream] + lastTimeStamp[stream];
                    lastTimeStamp[stream] = -1;
                }
            }

            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                if (IncrementTimeAfterEachLoop == true)
                {
                    // With looping time enabled, the loop offset is added to both the start and
                    // the end of the packet.
                    DispatchEvtDataInt32(stream, new RawDataPacket<int>(baseTimeStamp[stream] + minFrameStart, baseTimeStamp[stream] + minFrameStart + frameLen, data));
                }
                else
                {
                    DispatchEvtDataInt32(stream, new RawDataPacket<int>(minFrameStart, minFrameStart + frameLen, data));
                }

            }
            else
            {
                DispatchEvtDataInt32(stream, new RawDataPacket<int>(minFrameStart, minFrameStart + frameLen, data));

            }
            if (lastTimeStamp != null)
            {
                // This records the end of the packet so that the next call can detect a rewind.
                lastTimeStamp[stream] = minFrameStart + frameLen;
            }

            // This is the length of the last channel's chunk, in time stamp units.
            tsOffset = frameLen;
            return ret;
        }

        // Read Analog Data packet from BranelorRawFile recording index (int) and Channel List(ints) and dispatch
        // to event DispatchEvtDataInt32, returns true if more dispatch packets of given
        // stream are available
        private bool ReadDispatchPacketAnalog(int recording, Guid stream, List<int> reqChannels, out long tsOffset)
        {
            Dictionary<int, DataChunk<int>> data = new Dictionary<int, DataChunk<int>>();
            long minFrameStart = -1;
            long frameLen = -1;

            // Same as the overload above, but only the requested channel IDs are read.
            bool ret = ReadAnalog(recording, stream, reqChannels, ref minFrameStart, ref frameLen, data);
            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                if (lastTimeStamp[stream] > minFrameStart)
                {
                    baseTimeStamp[stream] = baseTimeStamp[stream] + lastTimeStamp[stream];
                    lastTimeStamp[stream] = -1;
                }
            }

            if (baseTimeStamp != null && lastTimeStamp != null)
            {
                if (IncrementTimeAfterEachLoop == true)
                {
                    DispatchEvtDataInt32(stream, new RawDataPacket<int>(baseTimeStamp[stream] + minFrameStart, baseTimeStamp[stream] + minFrameStart + frameLen, data));
                }
                else
                {
                    DispatchEvtDataInt32(stream, new RawDataPacket<int>(minFrameStart, minFrameStart + frameLen, data));
                }
            }
            else
            {
                DispatchEvtDataInt32(stream, new RawDataPacket<int>(minFrameStart, minFrameStart + frameLen, data));

            }
            if (lastTimeStamp != null)
            {
                lastTimeStamp[stream] = minFrameStart + frameLen;
            }

            tsOffset = frameLen;
            return ret;
        }

        /// <summary>
        /// Reads one chunk per channel. minFrameStart comes from the first channel that returned
        /// data, frameLen from the last. The result is false if any channel ended or returned
        /// nothing.
        /// </summary>
        private bool ReadAnalog(int recording, Guid stream, List<int> reqChannels, ref long minFrameStart, ref long frameLen, Dictionary<int, DataChunk<int>> data)
        {
            bool ret = true;

            foreach (var chId in reqChannels)
            {
                InfoChannel infoChannel = reader.RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(chId);
                DataChunk<int> values = null;

                if (infoChannel.RawDataType == enRawDataType.RAW_INT32)
                {
                    values = reader.ReadNextAnalog<int>(stream, chId, infoChannel.RawDataBytes);

                }
                else if (infoChannel.RawDataType == enRawDataType.RAW_UINT16)
                {
                    var valuesUint = reader.ReadNextAnalog<ushort>(stream, chId, infoChannel.RawDataBytes);
                    // UINT16 samples are shifted by ADZero into signed values. Example: with
                    // ADZero 32768, a raw 32768 becomes 0 and a raw 0 becomes -32768.
                    if (valuesUint != null)
                    {
                        values = new DataChunk<int>(valuesUint.ID, valuesUint.TimeStamp, valuesUint.Last, Array.ConvertAll(valuesUint.Data,
                                                                                                                                        x => x - ((InfoBaseAnalog)(infoChannel)).ADZero));
                    }
                }
                else if (infoChannel.RawDataType == enRawDataType.RAW_INT16)
                {
                    var valuesShort = reader.ReadNextAnalog<short>(stream, chId, infoChannel.RawDataBytes);
                    if (valuesShort != null)
                    {
                        values = new DataChunk<int>(valuesShort.ID, valuesShort.TimeStamp, valuesShort.Last, Array.ConvertAll(valuesShort.Data,
                                                                                                                                            x => (int)x));
                    }
                }



                if (values != null)
                {
                    // Samples before the ROI start are dropped. Example: TimeStamp 1000,
                    // dispatchFrom 1500, Tick 100 drops 5 samples and restamps the chunk at 1500.
                    if (values.TimeStamp < dispatchFrom)
                    {
                        long offSet = (dispatchFrom - values.TimeStamp) / infoChannel.Tick;
                        long newLength = values.Data.Length - offSet;
                        int[] trimmedData = new int[newLength];
                        Array.Copy(values.Data, offSet, trimmedData, 0, newLength);
                        values = new DataChunk<int>(values.ID, dispatchFrom, values.Last, trimmedData);
                    }
                    // The tail is cut only when the chunk starts at or before dispatchTo. Example:
                    // TimeStamp 1500, 20 samples, Tick 100 ends at 3500; with dispatchTo 2500, 10
                    // samples are kept.
                    if (values.TimeStamp + values.Data.Length * infoChannel.Tick > dispatchTo && dispatchTo - values.TimeStamp >= 0)
                    {
                        //trim data to dispatch till, if data exceeds request
                        long newLength = (dispatchTo - values.TimeStamp) / infoChannel.Tick;
                        int[] trimmedData = new int[newLength];
                        Array.Copy(values.Data, 0, trimmedData, 0, newLength);
                        values = new DataChunk<int>(values.ID, values.TimeStamp, values.Last, trimmedData);
                    }
                    if (minFrameStart == -1)
                    {
                        minFrameStart = values.TimeStamp;
                    }

                    data.Add(infoChannel.ID, values);
                    frameLen = values.Data.Length * infoChannel.Tick;

                    // The chunk is last if the reader flags it or the next sample would pass
                    // dispatchTo. Example: 1500 + 1000 + 100 = 2600 > 2500. SetLast marks the
                    // chunk for consumers.
                    if (values.Last == true || values.TimeStamp + frameLen + infoChannel.Tick > dispatchTo)
                    {
                        ret = false;
                        values.SetLast();
                    }
                }
                else
                {
                    // One channel without data ends the packet sequence of the whole stream.
                    ret = false;
                }
            }
            return ret;
        }

        // Read Frame Data packet from BranelorRawFile recording index (int) and dispatch
        // to event DispatchEvtDataInt16, returns true if more dispatch packets of given
        // stream are available
        private bool ReadDispatchPacketFrame(int recording, Guid stream, long dataPacketDuration)
        {
            bool ret = true;
            Dictionary<int, DataChunk<short>> data = new Dictionary<int, DataChunk<short>>();
            long minFrameStart = -1;
            long frameLen = -1;

            // Frames before dispatchFrom are read and discarded. The first frame after dispatchTo
            // ends the stream.
            foreach (var frameId in reader.RecordingHdr[recording].FrameStreams[stream].Entities.GetIDs())
            {
                InfoFrame infoFrame = reader.RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameId);

                // A frame entity that is not INT16 ends the stream without dispatching a packet.
                if (((InfoBaseAnalog)(infoFrame)).RawDataType != enRawDataType.RAW_INT16) // Cannot occure unless during debugging
                    return false;

                long toRead = dataPacketDuration / infoFrame.Tick;

                for (int i = 0; i < toRead; ++i)
                {
                    var frame = reader.ReadNextFrame<short>(stream, frameId, infoFrame.RawDataBytes);

                    if (frame != null)
                    {
                        if (i == 0)
                        {
                            minFrameStart = frame.TimeStamp;
                        }
                        if (frame.TimeStamp >= dispatchFrom)
                        {
                            if (frame.TimeStamp > dispatchTo)
                            {
                                ret = false;
                                break;
                            }
                            else
                            {
                                frameLen = frame.TimeStamp;
                                data.Add(i, frame);
                            }
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }


            // No event is raised for a packet in which no frame fell inside the ROI.
            if (data.Count > 0)
            {
                DispatchEvtDataInt16(stream, new RawDataPacket<short>(minFrameStart, frameLen, data));
            }

            return ret;
        }





        // Read all available Event Data packets from BranelorRawFile recording index (int) and dispatch them
        // together to event DispatchEvtTimestamps, returns true if more dispatch packets of given
        // stream are available
        private bool ReadDispatchPacketEvent(int recording, Guid stream, long tsStart)
        {
            // The window end is clipped to the ROI end. The window that reaches dispatchTo returns
            // false and ends the stream.
            long tsEnd = Math.Min(tsStart + timeStampDispatchInterval, dispatchTo);
            bool ret = false;
            Dictionary<int, DataTimeStamp> timeStamps = new Dictionary<int, DataTimeStamp>();

            foreach (var eventId in reader.RecordingHdr[recording].TimeStampStreams[stream].Entities.GetIDs())
            {
                var data = reader.GetDataTimeStamp(recording, stream, eventId, tsStart, tsEnd);
                // The loop always breaks on its first pass, so at most one entry is added per
                // event ID and window.
                while (data != null)
                {
                    timeStamps.Add(eventId, data);

                    // The last packet of the file ends the stream
                    if (data.Last == true)
                    {
                        break;
                    }

                    // The stream continues only if some ID returned data not flagged Last. A
                    // window in which no ID returns data ends the stream.
                    ret = true;
                    break;
                }
            }
            // This is raised for every window, even an empty one, so consumers see contiguous
            // windows.
            DispatchEvtTimestamps(stream, tsStart, tsEnd, timeStamps);

            return ret && tsEnd < dispatchTo;
        }

        // Read Event Data packet from BranelorRawFile recording index (int) and dispatch
        // to event DispatchEvtTimestamps, returns true if more dispatch packets of given
        // stream are available
        private bool ReadDispatchPacketEvent(int recording, Guid stream, List<int> reqChannels, long tsStart)
        {
            // Same rules as the overload above, but only the requested event IDs are read.
            long tsEnd = Math.Min(tsStart + timeStampDispatchInterval, dispatchTo);
            bool ret = false;
            Dictionary<int, DataTimeStamp> timestamps = new Dictionary<int, DataTimeStamp>();
            foreach (var eventId in reqChannels)
            {
                var data = reader.GetDataTimeStamp(recording, stream, eventId, tsStart, tsEnd);

                while (data != null)
                {
                    timestamps.Add(eventId, data);

                    // The last packet of the file ends the stream
                    if (data.Last == true)
                    {
                        break;
                    }

                    ret = true;
                    break;
                }
            }
            DispatchEvtTimestamps(stream, tsStart, tsEnd, timestamps);

            return ret && tsEnd < dispatchTo;
        }

        // Read Segment Data packet from BranelorRawFile recording index (int) and dispatch
        // to event DispatchEvtSegments, returns true if more dispatch packets of given
        //  stream are available
        private bool ReadDispatchPacketSegment(int recording, Guid stream, long tsStart)
        {
            long tsEnd = Math.Min(tsStart + segmentDispatchInterval, dispatchTo);
            bool ret = false;
            Dictionary<int, List<DataSegment<int>>> dataSegments = new Dictionary<int, List<DataSegment<int>>>();
            foreach (var EpochId in reader.RecordingHdr[recording].SegmentStreams[stream].Entities.GetIDs())
            {
                // The stream continues if any epoch reports isFinal or returns segments ending in
                // one not flagged Last. It stops at dispatchTo regardless.
                var data = reader.GetDataSegment(recording, stream, EpochId, tsStart, tsEnd, out bool isFinal);

                if (isFinal == true)
                {
                    ret = true;
                }

                if (data != null)
                {
                    // Epochs with an empty segment list are left out of the dispatched map.
                    if (data.Count > 0)
                    {
                        dataSegments.Add(EpochId, data);

                        // More segments follow unless the last segment of the file was found
                        if (data.Last().Last == false)
                        {
                            ret = true;
                        }
                    }
                }
            }
            // This is raised for every window, even when no epoch returned segments.
            DispatchEvtSegments(stream, tsStart, tsEnd, dataSegments);

            return ret && tsEnd < dispatchTo;
        }

        // Read Segment Data packet from BranelorRawFile recording index (int) and dispatch
        // to event DispatchEvtSegments, returns true if more dispatch packets of given
        //  stream are available
        private bool ReadDispatchPacketSegment(int recording, Guid stream, List<int> reqChannels, long tsStart)
        {
            // Same rules as the overload above, but only the requested epoch IDs are read.
            long tsEnd = Math.Min(tsStart + segmentDispatchInterval, dispatchTo);
            bool ret = false;
            Dictionary<int, List<DataSegment<int>>> dataSegments = new Dictionary<int, List<DataSegment<int>>>();
            foreach (var EpochId in reqChannels)
            {
                var data = reader.GetDataSegment(recording, stream, EpochId, tsStart, tsEnd, out bool isFinal);

                if (isFinal == true)
                {
                    ret = true;
                }


                if (data != null)
                {
                    if (data.Count > 0)
                    {
                        dataSegments.Add(EpochId, data);

                        // More segments follow unless the last segment of the file was found
                        if (data.Last().Last == false)
                        {
                            ret = true;
                        }
                    }
                }
            }
            DispatchEvtSegments(stream, tsStart, tsEnd, dataSegments);

            return ret && tsEnd < dispatchTo;
        }
        #endregion private methods
    }
}
