/*
 * Holds the in-memory description of one recording in a raw data file. Streams are kept in one
 * dictionary per stream kind, keyed by stream Guid, and each stream has its own list of entities.
 * Every (stream, entity ID) pair is mapped to a single recording-wide entity key. A stream must be
 * registered with its Add*Stream method before its entities are added, because the Add*Entity
 * methods index the stream dictionaries and EntityMap directly. Entity keys come from one shared
 * counter, so they follow call order across all stream kinds. The key then indexes EntitySizes and
 * FPosFirstEntityChunk, and the lookup helpers report sample interval, chunk length and entity IDs
 * per stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    public class RecordingHeader
    {
        /// <summary>
        /// File positions, the recording ID, the time stamp and the duration start at -1, meaning
        /// not yet known. All dictionaries start empty rather than null, so the Add methods and
        /// lookups can use them at once.
        /// </summary>
        public RecordingHeader()
        {
            FPosFirstChunk       = -1;
            FPosNextRecordingHdr = -1;
            FPosEntitiySizes     = -1;

            RecordingID      = -1;
            RecordingType    = "";
            EntityMap        = new Dictionary<Guid, Dictionary<int, int>>();
            AnalogStreams    = new Dictionary<Guid, InfoStreamAnalog>();
            FrameStreams     = new Dictionary<Guid, InfoStreamFrame>();
            SegmentStreams   = new Dictionary<Guid, InfoStreamSegment>();
            EventStreams     = new Dictionary<Guid, InfoStreamEvent>();
            TimeStampStreams = new Dictionary<Guid, InfoStreamTimeStamp>();
            
            Label            = "";
            Comment          = "";
            TimeStamp        = -1;
            Duration         = -1;
        }
        
        /// <summary>
        /// Shared by all five Add*Entity methods and incremented before use, so keys start at 1
        /// whatever the stream kind. For example, an analog channel added first and a frame entity
        /// added second get keys 1 and 2.
        /// </summary>
        private int entity = 0;

        internal long FPosFirstChunk { get; set; }
        internal long FPosNextRecordingHdr { get; set; }
        internal long FPosEntitiySizes { get; set; }

        internal Dictionary<int, long[,]> Index = new Dictionary<int, long[,]>();
        /// <summary>
        /// Maps an entity key to the file position of that entity's first chunk.
        /// GetFirstEntityChunk reads it and returns -1 for keys that are absent.
        /// </summary>
        internal Dictionary<int, long> FPosFirstEntityChunk = new Dictionary<int, long>();
        /// <summary>
        /// Maps an entity key to its size. Each new entity is entered here with 0, and SetSize
        /// overwrites that value.
        /// </summary>
        internal Dictionary<int, long> EntitySizes = new Dictionary<int, long>();

        /// <summary>
        /// For each stream Guid, maps the entity ID used inside that stream to the recording-wide
        /// key taken from the entity counter.
        /// </summary>
        internal Dictionary<Guid, Dictionary<int, int>> EntityMap { get; private set; }
        public int RecordingID { get; set; }
        public string RecordingType { get; set; }
        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; private set; }
        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; private set; }
        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; private set; }
        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; private set; }
        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; private set; }
        public string Label { get; set; }
        public string Comment { get; set; }
        public long TimeStamp { get; set; }
        public long Duration { get; set; }

        /// <summary>
        /// Returns early if the Guid is already an analog stream, so a repeated call keeps the
        /// first label and subtype. The EntityMap entry is created only when absent, because a Guid
        /// already used by another stream kind would already have one.
        /// </summary>
        public void AddAnalogStream(Guid stream, Guid sourceStream, enAnalogSubType subType, string streamLabel)
        {
            if(AnalogStreams.ContainsKey(stream))
            return;

            InfoStreamAnalog info = new InfoStreamAnalog{ SourceStream = sourceStream, Label = streamLabel, DataSubType = subType, StreamType = enStreamType.AnalogStream, Stream = stream };
            AnalogStreams.Add(info.Stream, info);
            if(!EntityMap.ContainsKey(stream))
            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Throws KeyNotFoundException if AddAnalogStream was not called first for this Guid. The
        /// counter advances even when the ID is already mapped. In that case EntityMap keeps the
        /// first key, and the new key still gets a size entry of 0.
        /// </summary>
        public void AddAnalogStreamChannel(Guid stream, InfoChannel info)
        {
            entity++;
            AnalogStreams[stream].Entities.Add(info);
            if(!EntityMap[stream].ContainsKey(info.ID))
            EntityMap[stream].Add(info.ID, entity);
            if(!EntitySizes.ContainsKey(entity))
            EntitySizes.Add(entity, 0);
        }

        /// <summary>
        /// Same pattern as AddAnalogStream: the first registration of a Guid wins, and later calls
        /// with it do nothing.
        /// </summary>
        public void AddFrameStream(Guid stream, Guid sourceStream, enFrameSubType subType, string streamLabel)
        {
            if(FrameStreams.ContainsKey(stream))
            return;

            InfoStreamFrame info = new InfoStreamFrame{ SourceStream = sourceStream, Label = streamLabel, DataSubType = subType, StreamType = enStreamType.FrameStream, Stream = stream };
            FrameStreams.Add(info.Stream, info);
            if(!EntityMap.ContainsKey(stream))
            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Same key assignment as AddAnalogStreamChannel. The frame stream must already be
        /// registered, or the indexer throws.
        /// </summary>
        public void AddFrameStreamEntity(Guid stream, InfoFrame info)
        {
            entity++;
            FrameStreams[stream].Entities.Add(info);
            if(!EntityMap[stream].ContainsKey(info.ID))
            EntityMap[stream].Add(info.ID, entity);
            if(!EntitySizes.ContainsKey(entity))
            EntitySizes.Add(entity, 0);
        }

        /// <summary>
        /// Same pattern as AddAnalogStream, applied to event streams.
        /// </summary>
        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType subType, string streamLabel)
        {
            if(EventStreams.ContainsKey(stream))
            return;

            InfoStreamEvent info = new InfoStreamEvent{ SourceStream = sourceStream, Label = streamLabel, DataSubType = subType, StreamType = enStreamType.EventStream, Stream = stream };
            EventStreams.Add(info.Stream, info);
            if(!EntityMap.ContainsKey(stream))
            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Uses the same shared counter, so event entity keys interleave with those of every other
        /// stream kind in call order.
        /// </summary>
        public void AddEventStreamEntity(Guid stream, InfoEvent info)
        {
            entity++;
            EventStreams[stream].Entities.Add(info);
            if(!EntityMap[stream].ContainsKey(info.ID))
            EntityMap[stream].Add(info.ID, entity);
            if(!EntitySizes.ContainsKey(entity))
            EntitySizes.Add(entity, 0);
        }

        /// <summary>
        /// Same pattern as AddAnalogStream, applied to time stamp streams.
        /// </summary>
        public void AddTimeStampStream(Guid stream, Guid sourceStream, enTimeStampSubType subType, string streamLabel)
        {
            if(TimeStampStreams.ContainsKey(stream))
            return;

            InfoStreamTimeStamp info = new InfoStreamTimeStamp{ SourceStream = sourceStream, Label = streamLabel, DataSubType = subType, StreamType = enStreamType.TimestampStream, Stream = stream };
            TimeStampStreams.Add(info.Stream, info);
            if(!EntityMap.ContainsKey(stream))
            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Same key assignment as the other entity adders. The time stamp stream must already be
        /// registered.
        /// </summary>
        public void AddTimeStampStreamEntity(Guid stream, InfoTimeStamp info)
        {
            entity++;
            TimeStampStreams[stream].Entities.Add(info);
            if(!EntityMap[stream].ContainsKey(info.ID))
            EntityMap[stream].Add(info.ID, entity);
            if(!EntitySizes.ContainsKey(entity))
            EntitySizes.Add(entity, 0);
        }
        
        /// <summary>
        /// Same pattern as AddAnalogStream, applied to segment streams.
        /// </summary>
        public void AddSegmentStream(Guid stream, Guid sourceStream, enSegmentSubType subType, string streamLabel)
        {
            if(SegmentStreams.ContainsKey(stream))
            return;

            InfoStreamSegment info = new InfoStreamSegment{ SourceStream = sourceStream, Label = streamLabel, DataSubType = subType, StreamType = enStreamType.SegmentStream, Stream = stream };
            SegmentStreams.Add(info.Stream, info);
            if(!EntityMap.ContainsKey(stream))
            EntityMap.Add(stream, new Dictionary<int, int>());
        }

        /// <summary>
        /// Same key assignment as the other entity adders. The segment stream must already be
        /// registered.
        /// </summary>
        public void AddSegmentStreamEntity(Guid stream, InfoSegment info)
        {
            entity++;
            SegmentStreams[stream].Entities.Add(info);
            if(!EntityMap[stream].ContainsKey(info.ID))
            EntityMap[stream].Add(info.ID, entity);
            if(!EntitySizes.ContainsKey(entity))
            EntitySizes.Add(entity, 0);
        }

        /// <summary>
        /// Checks the dictionaries in a fixed order: analog, frame, time stamp, event, then
        /// segment. The first match wins. A Guid found in none of them yields Common.
        /// </summary>
        public enStreamType GetStreamType(Guid stream)
        {
            if(AnalogStreams.ContainsKey(stream))
            return enStreamType.AnalogStream;
            if(FrameStreams.ContainsKey(stream))
            return enStreamType.FrameStream;
            if(TimeStampStreams.ContainsKey(stream))
            return enStreamType.TimestampStream;
            if(EventStreams.ContainsKey(stream))
            return enStreamType.EventStream;
            if(SegmentStreams.ContainsKey(stream))
            return enStreamType.SegmentStream;
            
            return enStreamType.Common;
        }

        /// <summary>
        /// Does nothing if the stream or the ID has no entry in EntityMap. Otherwise it sets or
        /// creates the size for the entity key. For example, if channel 3 of stream S was given key
        /// 2, then SetSize(S, 3, 4096) stores 4096 under EntitySizes[2].
        /// </summary>
        public void SetSize(Guid stream, int id, long size)
        {
            if(EntityMap.ContainsKey(stream) && EntityMap[stream].ContainsKey(id))
            {
                int key = EntityMap[stream][id];
                if(EntitySizes.ContainsKey(key))
                EntitySizes[key] = size;
                else
                EntitySizes.Add(key, size);
            }
        }
        /// <summary>
        /// Returns -1 when the stream or ID is not mapped, or when the key has no size entry. An
        /// entity that was added but never sized returns 0.
        /// </summary>
        public long GetSize(Guid stream, int id)
        {
            long retVal = -1;
            if(EntityMap.ContainsKey(stream) && EntityMap[stream].ContainsKey(id))
            {
                int key = EntityMap[stream][id];
                if(EntitySizes.ContainsKey(key))
                return EntitySizes[key];
            }

            return retVal;
        }
        /// <summary>
        /// Only analog, frame and segment streams report an interval. Time stamp and event streams,
        /// unknown Guids and IDs for which GetItem returns null all give -1. A segment takes the
        /// Tick of the first source channel in the key order of SourceChannels. A segment with no
        /// source channels also gives -1.
        /// </summary>
        internal long GetSampleInterval(Guid stream, int id)
        {
            if(AnalogStreams.ContainsKey(stream))
            {
                InfoChannel channel = AnalogStreams[stream].Entities.GetItem(id);
                if(channel != null)
                {
                    return channel.Tick;
                }
            }
            else
            if(FrameStreams.ContainsKey(stream))
            {
                InfoFrame frame = FrameStreams[stream].Entities.GetItem(id);
                if(frame != null)
                {
                    return frame.Tick;
                }
            }
            else
            if(SegmentStreams.ContainsKey(stream))
            {
                InfoSegment segment = SegmentStreams[stream].Entities.GetItem(id);
                if(segment != null)
                {
                    List<int> sourceIDs = new List<int>(segment.SourceChannels.Keys);
                    if(sourceIDs.Count > 0)
                    {
                        return segment.SourceChannels[sourceIDs[0]].Tick;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// Builds a new list from the stream's Entities IDs, so callers can change it without
        /// touching the header. An unknown Guid yields an empty list. Because of the else-if chain,
        /// a Guid registered under several kinds reports only the first kind checked.
        /// </summary>
        internal List<int> GetEntityIDs(Guid stream)
        {
            List<int> ids = new List<int>();
            if(AnalogStreams.ContainsKey(stream))
            {
                ids = new List<int>(AnalogStreams[stream].Entities.GetIDs());
            }
            else
            if(FrameStreams.ContainsKey(stream))
            {
                ids = new List<int>(FrameStreams[stream].Entities.GetIDs());
            }
            else
            if(TimeStampStreams.ContainsKey(stream))
            {
                ids = new List<int>(TimeStampStreams[stream].Entities.GetIDs());
            }
            else
            if(EventStreams.ContainsKey(stream))
            {
                ids = new List<int>(EventStreams[stream].Entities.GetIDs());
            }
            else
            if(SegmentStreams.ContainsKey(stream))
            {
                ids = new List<int>(SegmentStreams[stream].Entities.GetIDs());
            }

            return ids;
        }
        /// <summary>
        /// Returns false for a Guid that is not a registered stream. Otherwise it defers to
        /// Contains on that stream's entity list, checking kinds in the same order as GetEntityIDs.
        /// </summary>
        internal bool CheckEntityID(Guid stream, int id)
        {
            if(AnalogStreams.ContainsKey(stream))
            {
                return AnalogStreams[stream].Entities.Contains(id);
            }
            else
            if(FrameStreams.ContainsKey(stream))
            {
                return FrameStreams[stream].Entities.Contains(id);
            }
            else
            if(TimeStampStreams.ContainsKey(stream))
            {
                return TimeStampStreams[stream].Entities.Contains(id);
            }
            else
            if(EventStreams.ContainsKey(stream))
            {
                return EventStreams[stream].Entities.Contains(id);
            }
            else
            if(SegmentStreams.ContainsKey(stream))
            {
                return SegmentStreams[stream].Entities.Contains(id);
            }

            return false;
        }
        /// <summary>
        /// Returns RawDataBytes, the byte length recorded for the entity's chunk. The analog
        /// channel is read through its InfoBaseAnalog view, and a segment uses its first source
        /// channel, as in GetSampleInterval. Time stamp and event streams, unknown entities and
        /// segments without sources give -1.
        /// </summary>
        internal int GetChunkLength(Guid stream, int id)
        {
            if(AnalogStreams.ContainsKey(stream))
            {
                InfoChannel channel = AnalogStreams[stream].Entities.GetItem(id);
                if(channel != null)
                {
                    return ((InfoBaseAnalog)channel).RawDataBytes;
                }
            }
            else
            if(FrameStreams.ContainsKey(stream))
            {
                InfoFrame frame = FrameStreams[stream].Entities.GetItem(id);
                if(frame != null)
                {
                    return frame.RawDataBytes;
                }
            }
            else
            if(SegmentStreams.ContainsKey(stream))
            {
                InfoSegment segment = SegmentStreams[stream].Entities.GetItem(id);
                if(segment != null)
                {
                    List<int> sourceIDs = new List<int>(segment.SourceChannels.Keys);
                    if(sourceIDs.Count > 0)
                    {
                        return segment.SourceChannels[sourceIDs[0]].RawDataBytes;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 when no first-chunk position has been recorded for the key, the same sentinel
        /// the constructor uses for the other file positions.
        /// </summary>
        internal long GetFirstEntityChunk(int entityKey)
        {
            long fpos = -1;
            if(FPosFirstEntityChunk.ContainsKey(entityKey))
            fpos = FPosFirstEntityChunk[entityKey];

            return fpos;
        }
    }
}
