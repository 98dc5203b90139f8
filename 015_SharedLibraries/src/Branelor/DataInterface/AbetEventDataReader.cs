/*
 * Wraps a raw data file reader and adds one digital event stream for each event name found in a
 * separate Abet event file, so callers see those events as part of recording 0. FileOpen opens the
 * wrapped file, builds settings for each name, registers the streams in the recording 0 header,
 * optionally computes a clock correction from two trigger streams, and loads every event of each
 * added stream into memory. Event reads and queries on the added streams are answered from those
 * in-memory lists through a per-stream cursor. Every other call, and any stream not added here,
 * goes to the wrapped reader. FileOpen must run before any other member, since it creates the
 * reader and all the lookup tables.
 */
using CampdenDataHandling;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Implements IRawDataReader by delegation and intercepts only event reads, event queries and
    /// position resets for the streams it adds itself.
    /// </summary>
    public class AbetEventDataReader : IRawDataReader
    {
        /// <summary>
        /// Path of the Abet event file read during FileOpen; it is separate from the raw data file
        /// name passed to FileOpen.
        /// </summary>
        private readonly string abetEventFilePath;
        /// <summary>
        /// Stream GUIDs of the start and stop trigger streams in the raw file; Guid.Empty for
        /// either one turns the clock correction off.
        /// </summary>
        private readonly Guid startTriggerGuid;
        private readonly Guid stopTriggerGuid;
        /// <summary>
        /// Serves every stream not added from the Abet file; null until FileOpen.
        /// </summary>
        private Reader rawDataReader;
        /// <summary>
        /// Keys are the GUIDs of the added streams, and a key being present is how calls decide to
        /// answer from memory; each value maps an event ID to its source channel ID.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapEventIdToChannelId;
        /// <summary>
        /// All events of each added stream as returned by GetAllEventsForMarkerIndex, in that
        /// order, each a pair of values later passed to DataEvent.
        /// </summary>
        private Dictionary<Guid, List<Tuple<long, long>>> allAbetEvents;
        /// <summary>
        /// Next position in allAbetEvents for each added stream; ReadNextEvent advances it and the
        /// SetReaderPosition overloads without a time stamp reset it to 0.
        /// </summary>
        private Dictionary<Guid, int> currentReadingIndices;

        public FileHeader FileHdr { get; private set; }

        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        public List<int> Recordings
        {
            // Builds a new list from the keys on every call, so changing the returned list leaves
            // the header untouched.
            get { return new List<int>(RecordingHdr.Keys); }
        }

        /// <summary>
        /// Only stores the arguments; no file is opened until FileOpen.
        /// </summary>
        public AbetEventDataReader(string abetEventFilePath, Guid startTriggerGuid, Guid stopTriggerGuid)
        {
            this.abetEventFilePath = abetEventFilePath;
            this.startTriggerGuid = startTriggerGuid;
            this.stopTriggerGuid = stopTriggerGuid;
        }

        public void FileOpen(string fileName)
        {
            rawDataReader = new Reader();
            rawDataReader.FileOpen(fileName);
            FileHdr = rawDataReader.FileHdr;
            RecordingHdr = rawDataReader.RecordingHdr;

            AbetFileHandling abetFileHandling = new AbetFileHandling(abetEventFilePath);
            List<string> eventNames = abetFileHandling.GetTormeraEventNames();
            List<StreamSettings> streamSettingsList = new List<StreamSettings>();
            // Must exist before the settings loop, because CreateStreamSettings adds an entry for
            // each stream to it.
            mapEventIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();

            // The index sets the stream GUID here and, further down, the marker index whose events
            // are loaded, so both loops must walk the names in the same order.
            int index = 0;
            foreach (string eventName in eventNames)
            {
                StreamSettings streamSettings = CreateEventStreamSettings(index, eventName);
                streamSettingsList.Add(streamSettings);
                index++;
            }

            // Streams are registered only after all their settings are built, each in recording 0.
            foreach (StreamSettings streamSettings in streamSettingsList)
            {
                AddEventStreamToRecording(streamSettings);
            }

            allAbetEvents = new Dictionary<Guid, List<Tuple<long, long>>>();
            // Runs after the streams are added to recording 0, and its result decides whether
            // every event load below applies the correction.
            bool useClockCorrection = SetClockCorrection(abetFileHandling);

            index = 0;
            foreach (StreamSettings streamSettings in streamSettingsList)
            {
                allAbetEvents[streamSettings.StreamID.Guid] = new List<Tuple<long, long>>();
                allAbetEvents[streamSettings.StreamID.Guid] = abetFileHandling.GetAllEventsForMarkerIndex(index, useClockCorrection);
                index++;
            }

            // Every added stream starts reading at its first event.
            currentReadingIndices = new Dictionary<Guid, int>();
            foreach (StreamSettings streamSettings in streamSettingsList)
            {
                currentReadingIndices[streamSettings.StreamID.Guid] = 0;
            }
        }

        /// <summary>
        /// Returns true only when both trigger GUIDs are set and both are found as digital event
        /// streams with at least one event; only then does the duration reach the Abet file
        /// handler. Example: a first start event at 1000 and a first stop event at 61000 give a
        /// correction duration of 60000. If either time stamp stays -1, nothing is set and false is
        /// returned.
        /// </summary>
        private bool SetClockCorrection(AbetFileHandling abetFileHandling)
        {
            long startTimeStamp = -1L;
            long stopTimeStamp = -1L;
            bool hasStartTrigger = startTriggerGuid != Guid.Empty;

            if (hasStartTrigger && stopTriggerGuid != Guid.Empty)
            {
                // Only recording 0 is searched, and entries whose info is null are skipped.
                foreach (KeyValuePair<Guid, InfoStreamEvent> eventStream in RecordingHdr[0].EventStreams.ToList())
                {
                    if (eventStream.Value != null)
                    {
                        if (eventStream.Value.DataSubType == enEventSubType.Digital && eventStream.Key == startTriggerGuid)
                        {
                            startTimeStamp = GetFirstEventTimeStamp(eventStream);
                        }
                        if (eventStream.Value.DataSubType == enEventSubType.Digital && eventStream.Key == stopTriggerGuid)
                        {
                            stopTimeStamp = GetFirstEventTimeStamp(eventStream);
                        }
                    }
                }
            }

            if (startTimeStamp == -1L || stopTimeStamp == -1L)
            {
                return false;
            }

            long correctionDuration = stopTimeStamp - startTimeStamp;
            abetFileHandling.SetCorrectionDuration(correctionDuration);
            return true;
        }

        /// <summary>
        /// Rewinds the wrapped reader on this stream in recording 0, then asks each entity in ID
        /// order for its events. Returns the time stamp of the first event of the first entity that
        /// has any, or -1 if none has. This moves the wrapped reader's position on that stream.
        /// </summary>
        private long GetFirstEventTimeStamp(KeyValuePair<Guid, InfoStreamEvent> eventStream)
        {
            rawDataReader.SetReaderPosition(0, eventStream.Key);
            List<int> eventIds = eventStream.Value.Entities.GetIDs();
            for (int i = 0; i < eventIds.Count; i++)
            {
                List<DataEvent<int>> events = rawDataReader.GetEvents<int>(0, eventStream.Key, eventIds[i]);
                if (events.Count > 0)
                {
                    return events[0].TimeStamp;
                }
            }
            return -1L;
        }

        private void AddEventStreamToRecording(StreamSettings streamSettings)
        {
            // Settings from CreateStreamSettings always carry an InfoStreamEvent, so the cast
            // holds for them.
            InfoStreamEvent infoStreamEvent = (InfoStreamEvent)streamSettings.InfoStream;
            RecordingHdr[0].AddEventStream(streamSettings.StreamID.Guid, streamSettings.InfoStream.SourceStream, infoStreamEvent.DataSubType, streamSettings.InfoStream.Label);
            foreach (InfoEvent infoEvent in infoStreamEvent.Entities.GetItems(0))
            {
                RecordingHdr[0].AddEventStreamEntity(streamSettings.StreamID.Guid, infoEvent);
            }
            RecordingHdr[0].SetSize(streamSettings.StreamID.Guid, 0, 1L);
        }

        /// <summary>
        /// Adds one event entity for each enabled channel in the stream's channel map, numbering
        /// event IDs from 0 in map order, so disabled channels leave no gaps. Each ID is recorded
        /// in mapEventIdToChannelId against its channel ID. If the map or the layout is null, the
        /// stream gets no entities.
        /// </summary>
        private StreamSettings CreateEventStreamSettings(int index, string eventName)
        {
            StreamSettings streamSettings = CreateStreamSettings(index, eventName);

            if (streamSettings.ChannelStateMap != null && streamSettings.MeaLayout != null)
            {
                int eventId = 0;
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in streamSettings.ChannelStateMap.ChannelIDs)
                {
                    if (channel.Value != ChannelStateMap.EnChannelState.Enabled)
                    {
                        continue;
                    }

                    InfoEvent infoEvent = new InfoEvent();
                    infoEvent.Label = eventName;
                    infoEvent.ID = eventId;
                    infoEvent.GroupID = 0;

                    InfoChannel infoChannel = new InfoChannel();
                    infoChannel.ID = channel.Key;
                    infoChannel.Label = "AbetEvent";

                    // Each event names its own channel as its source, with the same channel label
                    // on every added stream.
                    infoEvent.SourceChannels[channel.Key] = infoChannel;
                    ((InfoStreamEvent)streamSettings.InfoStream).Entities.Add(infoEvent);
                    mapEventIdToChannelId[streamSettings.InfoStream.Stream].Add(eventId, channel.Key);
                    eventId++;
                }
            }
            return streamSettings;
        }

        /// <summary>
        /// Builds a digital event stream with no source stream, whose GUID comes from
        /// AbetGuidManager for this index. Its channel map is built from the single hardware ID 0,
        /// with a linear layout over that ID.
        /// </summary>
        private StreamSettings CreateStreamSettings(int index, string eventName)
        {
            StreamSettings streamSettings = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.DigitalEvents, "Digital Events", false);
            Guid streamGuid = AbetGuidManager.GetGuidForAbetChannel(index);

            streamSettings.InfoStream = new InfoStreamEvent();
            streamSettings.InfoStream.Label = eventName;
            streamSettings.InfoStream.Stream = streamGuid;
            streamSettings.InfoStream.SourceStream = Guid.Empty;
            streamSettings.InfoStream.StreamType = enStreamType.Event;
            streamSettings.StreamID.Guid = streamGuid;
            ((InfoStreamEvent)streamSettings.InfoStream).DataSubType = enEventSubType.Digital;

            // Dictionary.Add throws if two indices give the same GUID, so each index must map to
            // its own stream.
            mapEventIdToChannelId.Add(streamSettings.InfoStream.Stream, new Dictionary<int, int>());

            List<int> hardwareIds = new List<int>();
            hardwareIds.Add(0);
            streamSettings.ChannelStateMap = new ChannelStateMap();
            streamSettings.ChannelStateMap.GenerateMapFromHwIDs(hardwareIds, hardwareIds);
            streamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(hardwareIds, "Abet", "Single", 1);

            return streamSettings;
        }

        /// <summary>
        /// Closes only the wrapped reader; the loaded events stay in memory until the next FileOpen
        /// replaces them.
        /// </summary>
        public void FileClose()
        {
            rawDataReader.FileClose();
        }

        public InfoFile GetFileInfo(string fileName)
        {
            return rawDataReader.GetFileInfo(fileName);
        }

        /// <summary>
        /// Resets the in-memory cursor of an added stream before delegating, so the next
        /// ReadNextEvent starts again at its first event; id plays no part in which in-memory
        /// events come back.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            if (currentReadingIndices.ContainsKey(stream))
            {
                currentReadingIndices[stream] = 0;
            }
            return rawDataReader.SetReaderPosition(recording, stream, id);
        }

        public bool SetReaderPosition(int recording, Guid stream)
        {
            if (currentReadingIndices.ContainsKey(stream))
            {
                currentReadingIndices[stream] = 0;
            }
            return rawDataReader.SetReaderPosition(recording, stream);
        }

        /// <summary>
        /// The overloads with a time stamp only delegate and leave the in-memory cursor where it
        /// is.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            return rawDataReader.SetReaderPosition(recording, stream, id, timeStamp);
        }

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            return rawDataReader.SetReaderPosition(recording, stream, timeStamp);
        }

        /// <summary>
        /// Analog, frame, segment, average and time stamp reads have no in-memory counterpart and
        /// always go to the wrapped reader.
        /// </summary>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAnalog<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAnalogForTheSameID<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextFrame<T>(stream, id, typeSize);
        }

        /// <summary>
        /// For an added stream, returns the next loaded event whatever position the wrapped reader
        /// holds, or null once all have been read. Example: with three events the calls return
        /// indices 0, 1 and 2, the third marked as last, and every later call returns null. Only T
        /// of int yields an event, since the as cast gives null for any other T.
        /// </summary>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            if (!mapEventIdToChannelId.ContainsKey(stream))
            {
                return rawDataReader.ReadNextEvent<T>(stream, eventID, typeSize);
            }

            int index = currentReadingIndices[stream];
            if (index >= allAbetEvents[stream].Count)
            {
                return null;
            }
            Tuple<long, long> abetEvent = allAbetEvents[stream][index];
            currentReadingIndices[stream]++;
            bool isLastEvent = index == allAbetEvents[stream].Count - 1;
            return CreateDataEvent<int>(eventID, abetEvent, isLastEvent) as DataEvent<T>;
        }

        /// <summary>
        /// Builds a DataEvent&lt;int&gt; from the two tuple values with no payload; the as cast
        /// makes the result null for any T other than int.
        /// </summary>
        private DataEvent<T> CreateDataEvent<T>(int eventID, Tuple<long, long> abetEvent, bool isLastEvent) where T : struct
        {
            return new DataEvent<int>(eventID, abetEvent.Item1, abetEvent.Item2, isLastEvent, null) as DataEvent<T>;
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextSegment<T>(stream, segmentID, typeSize);
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            return rawDataReader.ReadNextAverage<T>(stream, averageID, typeSize);
        }

        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            return rawDataReader.ReadNextTimeStamp(stream, timeStampID);
        }

        /// <summary>
        /// For an added stream, returns every loaded event at once, whatever the recording, without
        /// moving the cursor. Each event carries the requested event ID and only the final one is
        /// marked as last. A stream with no events gives an empty list.
        /// </summary>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            if (mapEventIdToChannelId.ContainsKey(stream))
            {
                List<DataEvent<T>> events = new List<DataEvent<T>>();
                int index = 0;
                int eventCount = allAbetEvents[stream].Count;
                foreach (Tuple<long, long> abetEvent in allAbetEvents[stream])
                {
                    bool isLastEvent = index == eventCount - 1;
                    events.Add(CreateDataEvent<T>(eventID, abetEvent, isLastEvent));
                    index++;
                }
                return events;
            }
            return rawDataReader.GetEvents<T>(recording, stream, eventID);
        }

        /// <summary>
        /// Time stamp, channel and frame data queries are never answered from the added streams.
        /// </summary>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID);
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID, from, to);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID, from, to);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID, from, to);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, from, to);
        }
    }
}
