using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// This is a class for reading data from a recording file.
    /// </summary>
    public class Reader : DataIO, IRawDataReader
    {
        /// <summary>
        /// Binary reader for accessing the data
        /// </summary>
        private BinaryReader file;
        /// <summary>
        /// Gets the file header.
        /// </summary>
        /// <value>
        /// The file header.
        /// </value>
        public FileHeader FileHdr { get; private set; }
        /// <summary>
        /// Gets the recording header.
        /// </summary>
        /// <value>
        /// The recording header.
        /// </value>
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }
        /// <summary>
        /// Gets the list of all recording identifiers.
        /// </summary>
        /// <value>
        /// The recordings.
        /// </value>
        public List<int> Recordings
        {
            // Returns a new list on every call, so changing it does not alter RecordingHdr. The
            // order follows the key enumeration of RecordingHdr.
            get { return new List<int>(RecordingHdr.Keys); }
        }
        /// <summary>
        /// Gets a value indicating whether a file is open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if a file is open; otherwise, <c>false</c>.
        /// </value>
        public bool IsFileOpen { get; private set; }
        /// <summary>
        /// ID of the current recording to read from. (e.g. for 0_analog.raw the ID would be 0)
        /// </summary>
        private int currentRecordingID = -1;
        /// <summary>
        /// Position in recording header region 
        /// </summary>
        private long fPosNextRecordingHdr = -1;
        /// <summary>
        /// Data position for previous chunk
        /// </summary>
        private long fPosPrev = -1;
        /// <summary>
        /// Data position for next chunk
        /// </summary>
        private long fPosNext = -1;
        /// <summary>
        /// Data position for previous chunk per data stream ID
        /// </summary>
        private Dictionary<int, long> fPosPrevID = new Dictionary<int, long>();
        /// <summary>
        /// Data position for next chunk per data stream ID
        /// </summary>
        private Dictionary<int, long> fPosNextID = new Dictionary<int, long>();
        /// <summary>
        /// The culture used for parsing numbers
        /// </summary>
        private readonly CultureInfo culture = new CultureInfo("en-US");

        /// <summary>
        /// Initializes a new instance of the <see cref="Reader"/> class.
        /// </summary>
        public Reader()
        {
            // FileHdr stays null until FileOpen. Anything that reads FileHdr.FileVersion before
            // then throws NullReferenceException.
            FileHdr = null;
            RecordingHdr = new Dictionary<int, RecordingHeader>();
        }

        /// <summary>
        /// Opens the raw data file.
        /// </summary>
        /// <param name="fileName">Name of the raw data file.</param>
        /// <exception cref="ExcFileIO">File: + fileName +  does not exist.</exception>
        public void FileOpen(string fileName)
        {
            // FileClose clears IsFileOpen, so this loop runs at most once.
            while (IsFileOpen)
            {
                FileClose();
            }

            // The existence check comes before InitFields. A missing file throws while the headers
            // of the previously opened file are still in place.
            if (!File.Exists(fileName))
            {
                throw new ExcFileIO("File: " + fileName + " does not exist.");
            }

            InitFields();
            file = new BinaryReader(File.OpenRead(fileName));

            // The file header must be read first, because the layout of every recording header
            // depends on FileHdr.FileVersion.
            FileHdr = ReadFileHeader();
            fPosNextRecordingHdr = FileHdr.FPosFirstRecordingHdr;
            // Recording headers form a chain through FPosNextRecordingHdr, and -1 ends it. A chain
            // whose first position is -1 yields no recordings.
            while (fPosNextRecordingHdr != -1)
            {
                RecordingHeader tempRecHdr = ReadRecordingHeader(fPosNextRecordingHdr);

                // A recording ID that appears twice makes Add throw ArgumentException and aborts
                // the open.
                RecordingHdr.Add(tempRecHdr.RecordingID, tempRecHdr);

                fPosNextRecordingHdr = tempRecHdr.FPosNextRecordingHdr;
            }
            // IsFileOpen is set only after every header has parsed. Until then the usability
            // checks reject every request.
            IsFileOpen = true;
        }

        /// <summary>
        /// Closes the raw data file.
        /// </summary>
        public void FileClose()
        {
            // The headers stay in FileHdr and RecordingHdr until the next FileOpen clears them
            // through InitFields.
            IsFileOpen = false;
            file.Close();
        }

        /// <summary>
        /// Reads the file information (File:ID, File:Version)
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// Returns file information
        /// </returns>
        public InfoFile GetFileInfo(string fileName)
        {
            // This default is returned when the file does not exist.
            InfoFile info = new InfoFile("", -1);
            if (File.Exists(fileName))
            {
                // The Read*Field helpers always read from the field file. The current reader is
                // therefore swapped out here and restored in finally, even when parsing throws, so
                // an open file is not lost.
                BinaryReader openFile = file;
                try
                {
                    using (file = new BinaryReader(File.OpenRead(fileName)))
                    {
                        // Only the labelled FileID field and the FileVersion field are read; the
                        // rest of the header is skipped.
                        string fileID = ReadStringField("FileID", 50);
                        int fileVersion = ReadIntField("FileVersion", 50);

                        // Strips eol and the trailing spaces and line breaks that pad the
                        // fixed-width field.
                        info = new InfoFile(fileID.Replace(eol, "").TrimEnd(new char[] { ' ', '\r', '\n' }), fileVersion);
                    }
                }
                finally
                {
                    file = openFile;
                }
            }

            return info;
        }

        #region Set Reader Methods

        #region SetReaderPosition(recording, stream, id)
        /// <summary>
        /// Set reading position to the start of the recording.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            // Returns false without touching any stored position when the recording, stream or id
            // is unknown or no file is open.
            if (!StreamAndEntityUsable(recording, stream, id))
            {
                return false;
            }

            currentRecordingID = recording;
            // EntityMap translates the per-stream id into the file-wide entity ID. All chunk
            // positions are keyed by that entity ID.
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][id];

            // False when the entity has no first chunk (-1).
            return SetReaderPositionToFirstChunk(recording, entityID);
        }
        #endregion

        #region SetReaderPosition(recording, stream)
        /// <summary>
        /// Set reading position to the start of listed channels in recording.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream)
        {
            bool retVal = true;
            if (!RecordingAndStreamUsable(recording, stream))
            {
                return false;
            }

            currentRecordingID = recording;

            // A copy of the entity IDs, taken before positioning begins.
            List<int> entityIDList = new List<int>(RecordingHdr[recording].EntityMap[stream].Values);
            // Every entity is positioned even after a failure. The result is false if any single
            // entity has no first chunk.
            foreach (int combinedID in entityIDList)
            {
                if (!SetReaderPositionToFirstChunk(recording, combinedID))
                {
                    retVal = false;
                }
            }
            return retVal;
        }
        #endregion

        #region SetReaderPosition(recording, stream, id, timeStamp)
        /// <summary>
        /// Set the reading position to a specific time stamp (microseconds from the start of MEA recording).
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="timeStamp">Time stamp (microseconds from the start of MEA recording).</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            if (!StreamAndEntityUsable(recording, stream, id))
            {
                return false;
            }

            currentRecordingID = recording;

            int entityID = RecordingHdr[recording].EntityMap[stream][id];
            // sampleInterval and chunkLength are used only by the segment and event searches.
            long sampleInterval = RecordingHdr[recording].GetSampleInterval(stream, id);
            int chunkLength = RecordingHdr[recording].GetChunkLength(stream, id);

            // Frame streams use the analog search, which takes the first chunk starting at or
            // after timeStamp. Each frame chunk is one point in time.
            if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.Frame)
            {
                return SetReaderPositionForAnalog(recording, entityID, timeStamp, chunkLength);
            }
            if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.TimeStamp)
            {
                return SetReaderPositionForTimeStamp(recording, entityID, timeStamp);
            }
            if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.Segment)
            {
                // forward = true and raw = false: on a miss the entity is parked at the end (-1),
                // so the next ReadNext call returns null.
                return SetReaderPositionForSegment(recording, entityID, timeStamp, sampleInterval, chunkLength, true, false);
            }
            // Analog and event streams both end here. A chunk matches when it covers timeStamp or
            // starts after it, so a time inside an analog chunk lands on that chunk.
            return SetReaderPositionForEvent(recording, entityID, timeStamp, sampleInterval, chunkLength);
        }
        #endregion

        #region SetReaderPosition(recording, stream, id, timeStamp, forward)
        /// <summary>
        /// Set the reading position to a specific time stamp (microseconds from the start of MEA recording) searching forward or backward.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="timeStamp">Time stamp (microseconds from the start of MEA recording).</param>
        /// <param name="forward">if set to <c>true</c> search is forward, otherwise search is backward.</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            // This overload serves only segment streams; every other stream type returns false and
            // leaves positions unchanged.
            if (!StreamAndEntityUsable(recording, stream, id))
            {
                return false;
            }

            if (RecordingHdr[recording].GetStreamType(stream) != enStreamType.Segment)
            {
                return false;
            }

            int entityID = RecordingHdr[recording].EntityMap[stream][id];
            long sampleInterval = RecordingHdr[recording].GetSampleInterval(stream, id);
            int chunkLength = RecordingHdr[recording].GetChunkLength(stream, id);
            // raw = true: on a miss the entity stays at the last chunk examined instead of being
            // parked at -1.
            return SetReaderPositionForSegment(recording, entityID, timeStamp, sampleInterval, chunkLength, forward, true);
        }
        #endregion

        #region SetReaderPosition(recording, stream, timeStamp)
        /// <summary>
        /// Set the reading position of all entities of a stream to a specific time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="timeStamp">Time stamp (microseconds from the start of MEA recording).</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            // There is no usability check here, so the recording must exist in RecordingHdr or the
            // lookup throws KeyNotFoundException. Each returned ID is passed on as a per-stream id
            // and mapped through EntityMap again.
            List<int> entityIDList = RecordingHdr[recording].GetEntityIDs(stream);
            bool retVal = true;
            //For all channels set reader position
            foreach (int channel in entityIDList)
            {
                // A failing channel makes the result false but does not stop the others from being
                // positioned.
                if (!SetReaderPosition(recording, stream, channel, timeStamp))
                {
                    retVal = false;
                    continue;
                }
            }
            return retVal;
        }
        #endregion

        #region SetReaderPosition(recording, stream, channelIDs, timeStamp)
        /// <summary>
        /// Set the reading position of all specified entities of a stream to a specific time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="channelIDs">List of channel IDs to set.</param>
        /// <param name="timeStamp">Time stamp (microseconds from the start of MEA recording).</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            bool retVal = true;
            //For all channels set reader position
            foreach (int channel in channelIDs)
            {
                // IDs unknown to the stream are skipped and make the result false. The remaining
                // channels are still positioned.
                if (!RecordingHdr[recording].CheckEntityID(stream, channel))
                {
                    retVal = false;
                    continue;
                }

                if (!SetReaderPosition(recording, stream, channel, timeStamp))
                {
                    retVal = false;
                }
            }
            return retVal;
        }
        #endregion

        #endregion

        #region Reading from File

        /// <summary>
        /// Reads data of analog data stream with raw data type specified by type parameter from current position.
        /// </summary>
        /// <typeparam name="T">.Net data type e.g. short etc.</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="typeSize">Size of the requested data type e.g. sizeof(short)</param>
        /// <returns>
        /// Data chunk of type DataChunk and null if there is no more data left
        /// </returns>
        /// <exception cref="ExcFileIO">Error while reading data from entity + entityID</exception>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // The entity is looked up in the recording chosen by the last SetReaderPosition call.
            // An id missing from EntityMap, or an entity that was never positioned, throws
            // KeyNotFoundException.
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][id];
            DataChunk<T> myData = null;
            // -1 means the entity is past its last chunk, so the method returns null.
            if (fPosNextID[entityID] != -1)
            {
                // Each read seeks to an absolute position, so reads of different entities can be
                // interleaved without disturbing each other.
                _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                // Chunk header layout: entity ID, previous chunk (any entity), previous chunk of
                // this entity, next chunk (any entity), next chunk of this entity, time stamp,
                // byte count, then the raw bytes. A foreign entity ID means the stored position
                // does not point at this entity's chunk.
                if (entityID == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entityID] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entityID] = ReadLongField(50);
                    long time = ReadLongField(50);
                    // CheckSize rejects negative counts and counts beyond the end of the file
                    // before ReadBytes allocates.
                    int nBytes = CheckSize(ReadIntField(50), 1);

                    byte[] tmp = file.ReadBytes(nBytes);
                    // T must be a primitive type for Buffer.BlockCopy. nBytes must be a multiple
                    // of typeSize: 4000 bytes with typeSize 2 gives 2000 shorts, but 10 bytes with
                    // typeSize 4 gives a 2-element array that cannot take 10 bytes, and BlockCopy
                    // throws ArgumentException.
                    T[] tmp2 = new T[nBytes / typeSize];
                    Buffer.BlockCopy(tmp, 0, tmp2, 0, nBytes);

                    // Last is true when this chunk's next link for the entity is -1.
                    myData = new DataChunk<T>(id, time, fPosNextID[entityID] == -1, tmp2);
                }
                else
                {
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                }
            }
            return myData;
        }

        /// <summary>
        /// Reads data of analog data stream with raw data type specified by type parameter from current position 
        /// as long as the data chunks belong to the same channel.
        /// </summary>
        /// <typeparam name="T">.Net data type e.g. short etc.</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="typeSize">Size of the requested data type e.g. sizeof(short)</param>
        /// <returns>
        /// Data chunk of type DataChunk and null if there is no more data left
        /// </returns>
        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Identical to ReadNextAnalog; each call returns exactly one chunk of the entity.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }
        /// <summary>
        /// Reads data of analog data stream with raw data type specified by type parameter from current position. This function is same as ReadNextAnalog.
        /// </summary>
        /// <typeparam name="T">.Net data type e.g. short etc.</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="typeSize">Size of the requested data type e.g. sizeof(short)</param>
        /// <returns>
        /// Data chunk of type DataChunk and null if there is no more data left
        /// </returns>
        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Frame chunks share the analog chunk layout, so the analog reader is reused.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        /// <summary>
        /// Reads the next average.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="averageID">ID of the average to read.</param>
        /// <param name="typeSize">Data type</param>
        /// <returns>
        /// Returns DataAverage or null if there is no more data.
        /// </returns>
        /// <exception cref="ExcFileIO">Error while reading data from entity + entityID</exception>
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
            DataAverage<T> myData = null;
            // Runs at most once, because every path either breaks or throws.
            while (fPosNextID[entityID] != -1)
            {
                _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                if (entityID == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entityID] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entityID] = ReadLongField(50);
                    // After the five links come an unused long, the frame time stamp, the first
                    // sample, the fragment index and a discarded string field, followed by the
                    // average bytes. Then another discarded string field precedes the data bytes.
                    _ = ReadLongField(50);
                    long frameTimestamp = ReadLongField(50);
                    long firstSample = ReadLongField(50);
                    int fragmentIndex = ReadIntField(50);
                    _ = ReadStringField(50);
                    int nBytes = CheckSize(ReadIntField(50), 1);
                    byte[] tmpAvg = file.ReadBytes(nBytes);
                    T[] dataAvg = new T[nBytes / typeSize];
                    Buffer.BlockCopy(tmpAvg, 0, dataAvg, 0, nBytes);
                    _ = ReadStringField(50);
                    nBytes = CheckSize(ReadIntField(50), 1);
                    byte[] tmp = file.ReadBytes(nBytes);

                    T[] data = new T[nBytes / typeSize];
                    Buffer.BlockCopy(tmp, 0, data, 0, nBytes);
                    myData = new DataAverage<T>(averageID, frameTimestamp, firstSample, fPosNextID[entityID] == -1, dataAvg, data, fragmentIndex);
                    break;
                }
                else
                {
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                }
            }
            return myData;
        }

        /// <summary>
        /// Reads the next segment.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="segmentID">ID of the segment to read.</param>
        /// <param name="typeSize">Data type</param>
        /// <returns>
        /// Returns DataSegment or null if there is no more data.
        /// </returns>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            DataSegment<T> myData = null;
            while (fPosNextID[entityID] != -1)
            {
                _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                if (entityID == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entityID] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entityID] = ReadLongField(50);

                    long time = ReadLongField(50);
                    int nBytes = CheckSize(ReadIntField(50), 1);
                    // Here nBytes is the size of one recorded channel's block, not of the whole
                    // chunk. With nBytes 200 and rcdChannels 3, the loop reads 3 blocks, each an
                    // int ID followed by 200 bytes.
                    int rcdChannels = ReadIntField(50);
                    int thresholdCrossing = 0;
                    Dictionary<int, T[]> data = new Dictionary<int, T[]>();
                    for (int i = 0; i < rcdChannels; i++)
                    {
                        int rcdID = ReadIntField(50);
                        byte[] tmp = file.ReadBytes(nBytes);
                        T[] tmpArray = new T[nBytes / typeSize];
                        Buffer.BlockCopy(tmp, 0, tmpArray, 0, nBytes);
                        // A recorded channel ID that appears twice in one chunk makes Add throw
                        // ArgumentException.
                        data.Add(rcdID, tmpArray);
                    }

                    // The threshold crossing field exists only from file version 15; older files
                    // report 0.
                    if (FileHdr.FileVersion >= 15)
                    {
                        thresholdCrossing = ReadIntField(50);
                    }

                    myData = new DataSegment<T>(segmentID, time, fPosNextID[entityID] == -1, data, thresholdCrossing);
                    break;
                }
                else
                {
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                }
            }
            return myData;
        }

        /// <summary>
        /// Reads specified number of segments from current position. 
        /// Direction of search can be set by forward.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="segmentID">ID of the segment to read.</param>
        /// <param name="typeSize">Data type</param>
        /// <param name="numberOfSegments">Number of segments to read.</param>
        /// <param name="forward">if set to <c>true</c> search is forward, otherwise search is backward.</param>
        /// <returns>
        /// Returns list of segments
        /// </returns>
        /// <exception cref="ExcFileIO">Error while reading data from entity + entityID</exception>
        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            // Forward reads follow the next links of the entity; backward reads follow the
            // previous links. A numberOfSegments of 0 or less returns an empty list.
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            List<DataSegment<T>> myData = new List<DataSegment<T>>();
            if (forward)
            {
                int i = 0;
                while (fPosNextID[entityID] != -1 && i < numberOfSegments)
                {
                    _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                    if (entityID == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entityID] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entityID] = ReadLongField(50);

                        long time = ReadLongField(50);
                        int nBytes = CheckSize(ReadIntField(50), 1);
                        int rcdChannels = ReadIntField(50);

                        Dictionary<int, T[]> data = new Dictionary<int, T[]>();
                        for (int chIndex = 0; chIndex < rcdChannels; chIndex++)
                        {
                            int rcdID = ReadIntField(50);
                            byte[] tmp = file.ReadBytes(nBytes);
                            T[] tmpArray = new T[nBytes / typeSize];
                            Buffer.BlockCopy(tmp, 0, tmpArray, 0, nBytes);
                            data.Add(rcdID, tmpArray);
                        }

                        int thresholdCrossing = 0;
                        if (FileHdr.FileVersion >= 15)
                        {
                            thresholdCrossing = ReadIntField(50);
                        }

                        myData.Add(new DataSegment<T>(segmentID, time, fPosNextID[entityID] == -1, data, thresholdCrossing));
                        i++;
                    }
                    else
                    {
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                    }
                }
            }
            else
            {
                int i = 0;
                // Each backward read overwrites fPosPrevID with the read chunk's own previous
                // link, so the loop walks toward the start of the recording.
                while (fPosPrevID[entityID] != -1 && i < numberOfSegments)
                {
                    _ = file.BaseStream.Seek(fPosPrevID[entityID], SeekOrigin.Begin);

                    if (entityID == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entityID] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entityID] = ReadLongField(50);

                        long time = ReadLongField(50);
                        int nBytes = CheckSize(ReadIntField(50), 1);
                        int rcdChannels = ReadIntField(50);

                        Dictionary<int, T[]> data = new Dictionary<int, T[]>();
                        for (int chIndex = 0; chIndex < rcdChannels; chIndex++)
                        {
                            int rcdID = ReadIntField(50);
                            byte[] tmp = file.ReadBytes(nBytes);
                            T[] tmpArray = new T[nBytes / typeSize];
                            Buffer.BlockCopy(tmp, 0, tmpArray, 0, nBytes);
                            data.Add(rcdID, tmpArray);
                        }

                        int thresholdCrossing = 0;
                        if (FileHdr.FileVersion >= 15)
                        {
                            thresholdCrossing = ReadIntField(50);
                        }

                        // After a backward read, fPosNextID points at the chunk following the one
                        // just read, so a forward read continues from there.
                        myData.Add(new DataSegment<T>(segmentID, time, fPosNextID[entityID] == -1, data, thresholdCrossing));
                        i++;
                    }
                    else
                    {
                        throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                    }
                }
                // Chunks are collected newest first, so the list is reversed into file order.
                myData.Reverse();
            }
            return myData;
        }

        /// <summary>
        /// Reads data of event stream with raw data type specified by type parameter from current position.
        /// </summary>
        /// <typeparam name="T">.Net data type e.g. short etc.</typeparam>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="eventID">ID of the event to read from.</param>
        /// <param name="typeSize">Size of the requested data type e.g. sizeof(short)</param>
        /// <returns>
        /// Data chunk of type DataChunk and null if there is no more data left
        /// </returns>
        /// <exception cref="ExcFileIO">Error while reading data from entity + entityID</exception>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][eventID];
            DataEvent<T> myData = null;
            if (fPosNextID[entityID] != -1)
            {
                _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                if (entityID == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entityID] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entityID] = ReadLongField(50);
                    long time = ReadLongField(50);
                    // Event chunks carry a counter between the time stamp and the byte count.
                    long counter = ReadLongField(50);
                    int nBytes = CheckSize(ReadIntField(50), 1);
                    byte[] tmp = file.ReadBytes(nBytes);
                    T[] tmp2 = new T[nBytes / typeSize];
                    Buffer.BlockCopy(tmp, 0, tmp2, 0, nBytes);
                    myData = new DataEvent<T>(eventID, time, counter, fPosNextID[entityID] == -1, tmp2);
                }
                else
                {
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                }
            }
            return myData;
        }

        /// <summary>
        /// Reads the next time stamps from chunk.
        /// </summary>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="timeStampID">ID of the time stamp to read from.</param>
        /// <returns>
        /// Returns data time stamp or null if there is no more data
        /// </returns>
        /// <exception cref="ExcFileIO">Error while reading data from entity + entityID</exception>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            int entityID = RecordingHdr[currentRecordingID].EntityMap[stream][timeStampID];
            DataTimeStamp myData = null;
            if (fPosNextID[entityID] != -1)
            {
                _ = file.BaseStream.Seek(fPosNextID[entityID], SeekOrigin.Begin);

                if (entityID == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entityID] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entityID] = ReadLongField(50);
                    long time = ReadLongField(50);
                    long duration = ReadLongField(50);
                    if (FileHdr.FileVersion >= 15)
                    {
                        // From version 15 each stamp is a long and an int read raw, 12 bytes per
                        // entry. A count of 100 therefore needs 1200 bytes left in the file.
                        int sampleCount = CheckSize(ReadIntField(50), sizeof(long) + sizeof(int));
                        TimeStamp[] tmp3 = new TimeStamp[sampleCount];

                        for (int i = 0; i < sampleCount; i++)
                        {
                            // BinaryReader reads these values little-endian.
                            tmp3[i] = new TimeStamp(file.ReadInt64(), file.ReadInt32());
                        }
                        myData = new DataTimeStamp(timeStampID, time, duration, fPosNextID[entityID] == -1, tmp3);
                    }
                    else
                    {
                        // Before version 15 the chunk holds only 8-byte longs, and the int part of
                        // each stamp is set to 0. nBytes must be a multiple of 8 for the BlockCopy
                        // that follows.
                        int nBytes = CheckSize(ReadIntField(50), 1);
                        byte[] tmpTimeStamps = file.ReadBytes(nBytes);
                        long[] timestampsLong = new long[nBytes / 8];
                        Buffer.BlockCopy(tmpTimeStamps, 0, timestampsLong, 0, nBytes);
                        TimeStamp[] tmp3 = new TimeStamp[nBytes / 8];

                        for (int i = 0; i < nBytes / 8; i++)
                        {
                            tmp3[i] = new TimeStamp(timestampsLong[i], 0);
                        }
                        myData = new DataTimeStamp(timeStampID, time, duration, fPosNextID[entityID] == -1, tmp3);
                    }
                }
                else
                {
                    throw new ExcFileIO("Error while reading data from entity " + entityID.ToString());
                }
            }
            return myData;
        }

        #endregion

        #region Get methods

        /// <summary>
        /// Gets events from recording.
        /// </summary>
        /// <typeparam name="T">Raw data type of the specified event stream</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="eventID">ID of the event to read from.</param>
        /// <returns>
        /// Returns list of events
        /// </returns>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            List<DataEvent<T>> events = new List<DataEvent<T>>();

            // The window 0..Duration only confirms that the entity exists; the time bounds pass
            // for any non-negative Duration.
            if (!StreamAndEntityUsable(recording, stream, eventID, 0, RecordingHdr[recording].Duration))
            {
                return events;
            }
            else if (!RecordingHdr[recording].EventStreams.ContainsKey(stream))
            {
                // Only event streams are read here; other stream types give an empty list.
                return events;
            }

            // The element size comes from the entity's RawDataBytes, not from sizeof(T). The two
            // must agree for the BlockCopy in ReadNextEvent.
            int typeSize = RecordingHdr[recording].EventStreams[stream].Entities.GetItem(eventID).RawDataBytes;

            // The result is ignored. If the entity has no chunk, its position is -1, ReadNextEvent
            // returns null and the list stays empty.
            _ = SetReaderPosition(recording, stream, eventID);

            DataEvent<T> myData = null;

            // Stops on a null read or on the chunk marked Last.
            do
            {
                myData = ReadNextEvent<T>(stream, eventID, typeSize);
                if (myData == null)
                {
                    break;
                }
                events.Add(myData);
            } while (!myData.Last);

            return events;
        }

        /// <summary>
        /// Return time stamps on the specified stream and entity.
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the time stamp stream.</param>
        /// <param name="timeStampID">ID of the time stamp stream.</param>
        /// <returns>
        /// List with time stamps from specified stream and entity
        /// </returns>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            List<TimeStamp> tmc = new List<TimeStamp>();

            if (!StreamAndEntityUsable(recording, stream, timeStampID))
            {
                return tmc.ToArray();
            }
            else if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
            {
                return tmc.ToArray();
            }

            // The whole entity is read from its first chunk; the stamps are concatenated in chain
            // order.
            if (!SetReaderPosition(recording, stream, timeStampID))
            {
                return tmc.ToArray();
            }

            DataTimeStamp myData = null;
            do
            {
                myData = ReadNextTimeStamp(stream, timeStampID);
                if (myData == null)
                {
                    break;
                }
                tmc.AddRange(myData.TimeStamps);
            } while (!myData.Last);

            return tmc.ToArray();
        }

        /// <summary>
        /// Return time stamps in the specified time window on the specified stream and entity.
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the time stamp stream.</param>
        /// <param name="timeStampID">ID of the time stamp stream.</param>
        /// <param name="from">Start time of the window</param>
        /// <param name="to">End time of the window</param>
        /// <returns>
        /// List with time stamps from specified time window from specified stream and entity
        /// </returns>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            List<TimeStamp> tmc = new List<TimeStamp>();

            // This check bounds from, not to: from must lie before Duration, while to may extend
            // past the recording end.
            if (!StreamAndEntityUsable(recording, stream, timeStampID, from, to, true))
            {
                return tmc.ToArray();
            }
            else if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
            {
                return tmc.ToArray();
            }

            // Positions at the chunk that covers from or, in a gap, the first chunk after it.
            if (!SetReaderPosition(recording, stream, timeStampID, from))
            {
                return tmc.ToArray();
            }

            DataTimeStamp myData = null;
            do
            {
                myData = ReadNextTimeStamp(stream, timeStampID);
                if (myData == null)
                {
                    break;
                }
                // The chunk whose To reaches to is the last one needed and is filtered to the
                // half-open window [from, to). Earlier chunks are filtered on from only. With from
                // 100 and to 200, stamps 100 to 199 are kept and 200 is not.
                if (myData.To >= to)
                {
                    tmc.AddRange(myData.TimeStamps.Where(x => x.Timestamp >= from && x.Timestamp < to));
                    break;
                }
                else
                {
                    tmc.AddRange(myData.TimeStamps.Where(x => x.Timestamp >= from));
                }
            } while (!myData.Last);

            return tmc.ToArray();
        }

        /// <summary>
        /// Gets the data time stamp in the specified time window
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the time stamp stream.</param>
        /// <param name="timeStampID">ID of the time stamp stream.</param>
        /// <param name="from">The start time stamp</param>
        /// <param name="to">The end time stamp</param>
        /// <returns></returns>
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to)
        {
            // Only the stream type is checked here: the recording must exist in RecordingHdr and a
            // file must be open.
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
            {
                return null;
            }

            DataTimeStamp myData = null;
            List<TimeStamp> lstTSs = new List<TimeStamp>();
            List<TimeStamp> lstTSsTmp = new List<TimeStamp>();

            if (!SetReaderPosition(recording, stream, timeStampID, from))
            {
                return null;
            }

            do
            {
                myData = ReadNextTimeStamp(stream, timeStampID);

                if (myData == null)
                {
                    break;
                }

                // Same half-open window [from, to) as GetTimeStamps.
                if (myData.To >= to)
                {
                    lstTSs.AddRange(myData.TimeStamps.Where(x => x.Timestamp >= from && x.Timestamp < to));
                    break;
                }

                lstTSsTmp.Clear();
                foreach (TimeStamp ts in myData.TimeStamps)
                {
                    if (ts.Timestamp >= from)
                    {
                        lstTSsTmp.Add(ts);
                    }
                }
                if (lstTSsTmp.Count > 0)
                {
                    lstTSs.AddRange(lstTSsTmp.ToArray());
                }
            } while (!myData.Last);

            // A null read means the chain ran out before reaching to. Whatever was collected is
            // then reported as Last, ending at Duration.
            if (myData == null)
            {
                if (lstTSs.Count > 0)
                {
                    return new DataTimeStamp(timeStampID, from, RecordingHdr[recording].Duration, true, lstTSs.ToArray());
                }
                return null;
            }

            bool lastTS = false;

            // lastTS is set only when the final collected stamp equals the last stamp of the final
            // chunk and that chunk is the entity's last. An empty result returns a DataTimeStamp
            // with no stamps rather than null.
            if (lstTSs.Any())
            {
                if (lstTSs.Last() == myData.TimeStamps.Last())
                {
                    lastTS = myData.Last;
                }
            }

            // The end time is Duration when the result reaches the end of the recording, and to
            // otherwise.
            return new DataTimeStamp(timeStampID, from, (lastTS) ? RecordingHdr[recording].Duration : to, lastTS, lstTSs.ToArray());
        }

        /// <summary>
        /// Gets the data segment of the specified segment entity.
        /// </summary>
        /// <param name="recording">ID of the recording.</param>
        /// <param name="stream">stream GUID of the data segment stream.</param>
        /// <param name="segmentID">The ID of the segment.</param>
        /// <param name="from">The start time.</param>
        /// <param name="to">The end time.</param>
        /// <param name="segmentWithTimestampLargerThanToExits">Indicator whether segments are present with a timestamp larger than the end time.</param>
        /// <returns>Returns the requested data segments. Null if stream is not available, no segment could be read at the start time or no segment is within the specified time window.</returns>
        public List<DataSegment<int>> GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, out bool segmentWithTimestampLargerThanToExits)
        {
            // Set first so that every return path, including the early ones, assigns the out
            // parameter.
            segmentWithTimestampLargerThanToExits = false;

            // Only the stream type is checked; the recording must exist in RecordingHdr.
            if (!RecordingHdr[recording].SegmentStreams.ContainsKey(stream))
            {
                return null;
            }

            List<DataSegment<int>> theSegments = new List<DataSegment<int>>();
            // Uses the forward, non-raw search. When no segment starts at or after from, the
            // method returns null.
            if (!SetReaderPosition(recording, stream, segmentID, from))
            {
                return null;
            }

            DataSegment<int> mySegment = null;
            do
            {
                // Segments are always read as int with 4-byte elements.
                mySegment = ReadNextSegment<int>(stream, segmentID, sizeof(int));

                if (!(mySegment == null))
                {
                    // The window is half-open: a segment stamped exactly at to is excluded and
                    // sets the out flag.
                    if (mySegment.TimeStamp < to)
                    {
                        theSegments.Add(mySegment);
                    }
                    else
                    {
                        segmentWithTimestampLargerThanToExits = true; 
                        break; 
                    }
                }
            } while (!(mySegment == null) && !mySegment.Last);

            // Returns null rather than an empty list when no segment falls in the window.
            if (theSegments.Count > 0)
            {
                return theSegments;
            }
            else
            {
                return null;
            }            
        }

        /// <summary>
        /// Read data of the specified channels from file in time window defined by "from" and "to".
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the analog stream.</param>
        /// <param name="channelIDs">IDs of channels to read.</param>
        /// <param name="from">time stamp of the start of the time window to read</param>
        /// <param name="to">time stamp of the end of the time window to read</param>
        /// <returns>
        /// Dictionary with timestamps as key and data as value
        /// </returns>
        public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct
        {
            Dictionary<int, Dictionary<long, T[]>> dicData = new Dictionary<int, Dictionary<long, T[]>>();
            // The IDs are materialized once, so the enumerable is not enumerated again by the
            // checks and loops below.
            IEnumerable<int> channelIDList = channelIDs as int[] ?? channelIDs.ToArray();

            // One unusable channel leaves the result empty for all channels.
            if (channelIDList.Any(x => !StreamAndEntityUsable(recording, stream, x, from, to, true)))
            {
                return dicData;
            }
            else if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
            {
                return dicData;
            }

            Dictionary<int, List<T>> dicValues = new Dictionary<int, List<T>>();
            Dictionary<int, InfoChannel> dicInfoCh = new Dictionary<int, InfoChannel>();
            Dictionary<int, int> startIndex = new Dictionary<int, int>();
            Dictionary<int, int> endIndex = new Dictionary<int, int>();

            Dictionary<int, long> nextTime = new Dictionary<int, long>();
            Dictionary<int, long> endTime = new Dictionary<int, long>();
            Dictionary<int, long> prevEndTime = new Dictionary<int, long>();
            Dictionary<int, long> readTime = new Dictionary<int, long>();

            Dictionary<int, DataChunk<T>> prevChunk = new Dictionary<int, DataChunk<T>>();

            HashSet<int> lstRemChIdx = new HashSet<int>();
            HashSet<int> lstRemChIdxTmp = new HashSet<int>();
            HashSet<int> lstChIdx = new HashSet<int>();

            // Per-channel state. prevEndTime holds the key, meaning the start time, of the run
            // being collected for that channel.
            foreach (int ch in channelIDList)
            {
                dicData[ch] = new Dictionary<long, T[]>();
                dicValues[ch] = new List<T>();
                dicInfoCh[ch] = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(ch);
                startIndex[ch] = 0;
                endIndex[ch] = 0;
                nextTime[ch] = 0;
                endTime[ch] = 0;
                prevEndTime[ch] = 0;
                readTime[ch] = 0;
                prevChunk[ch] = null;
            }

            foreach (int ch in channelIDList)
            {
                lstChIdx.Add(ch);
            }

            // Positions every entity of the stream, not just the requested ones. The result is
            // ignored: entities that cannot be positioned yield null reads below.
            _ = SetReaderPosition(recording, stream, from);

            // Phase one reads chunks until each channel holds the first chunk that ends after
            // from. A channel that runs out of chunks first is recorded in lstRemChIdx.
            do
            {
                foreach (int ch in lstChIdx)
                {
                    InfoChannel chInfo = dicInfoCh[ch];
                    prevChunk[ch] = ReadNextAnalog<T>(stream, ch, chInfo.RawDataBytes);

                    if (prevChunk[ch] == null)
                    {
                        lstRemChIdx.Add(ch);
                        lstRemChIdxTmp.Add(ch);
                        continue;
                    }

                    readTime[ch] = prevChunk[ch].TimeStamp;
                    // Example: a chunk stamped 1000 with 500 samples and Tick 20 ends at 11000.
                    endTime[ch] = prevChunk[ch].TimeStamp + prevChunk[ch].Data.Length * chInfo.Tick;
                    prevEndTime[ch] = readTime[ch];

                    if (from < endTime[ch])
                    {
                        lstRemChIdxTmp.Add(ch);
                    }
                }

                if (lstRemChIdxTmp.Count > 0)
                {
                    // Channels are removed after the foreach, because modifying lstChIdx while
                    // enumerating it throws InvalidOperationException.
                    lstChIdx.ExceptWith(lstRemChIdxTmp);
                    lstRemChIdxTmp.Clear();
                }
            }
            while (lstChIdx.Count > 0);

            // lstChIdx is refilled with every requested channel for phase two.
            foreach (int ch in channelIDList)
            {
                lstChIdx.Add(ch);
            }

            // Channels that ran out in phase one get no entries and keep an empty dictionary.
            lstChIdx.ExceptWith(lstRemChIdx);

            do
            {
                foreach (int ch in lstChIdx)
                {
                    InfoChannel chInfo = dicInfoCh[ch];

                    // When from lies inside the chunk, the start index is truncated to the sample
                    // at or before from, and that sample's time becomes the key. Example: readTime
                    // 1000, Tick 20, from 1050 gives startIndex 2 and key 1040.
                    if (from > readTime[ch] && from < endTime[ch])
                    {
                        startIndex[ch] = (int)((from - readTime[ch]) / chInfo.Tick);
                        prevEndTime[ch] = readTime[ch] + startIndex[ch] * chInfo.Tick;
                    }
                    else
                    {
                        startIndex[ch] = 0;
                    }

                    // The window ends before this chunk, so nothing is added for the channel.
                    if (to < readTime[ch])
                    {
                        lstRemChIdxTmp.Add(ch);
                        continue;
                    }
                    else if (to > readTime[ch] && to < endTime[ch])
                    {
                        // endIndex is exclusive, so only samples earlier than to are taken.
                        // Example: readTime 1000, Tick 20, to 1100 gives endIndex 5, covering
                        // samples 1000 to 1080.
                        endIndex[ch] = (int)((to - prevChunk[ch].TimeStamp) / chInfo.Tick);
                    }
                    else
                    {
                        endIndex[ch] = prevChunk[ch].Data.Length;
                    }

                    for (int i = startIndex[ch]; i < endIndex[ch]; i++)
                    {
                        dicValues[ch].Add(prevChunk[ch].Data[i]);
                    }

                    // The last chunk of the entity flushes the collected run under its start key.
                    if (prevChunk[ch].Last)
                    {
                        dicData[ch].Add(prevEndTime[ch], dicValues[ch].ToArray());
                        dicValues[ch].Clear();
                        lstRemChIdxTmp.Add(ch);
                        continue;
                    }

                    // If the file is contiguous, the next chunk must start exactly here.
                    nextTime[ch] = endTime[ch];
                    prevChunk[ch] = ReadNextAnalog<T>(stream, ch, chInfo.RawDataBytes);

                    if (prevChunk[ch] == null)
                    {
                        dicData[ch].Add(prevEndTime[ch], dicValues[ch].ToArray());
                        dicValues[ch].Clear();
                        lstRemChIdxTmp.Add(ch);
                        continue;
                    }

                    readTime[ch] = prevChunk[ch].TimeStamp;
                    endTime[ch] = prevChunk[ch].TimeStamp + prevChunk[ch].Data.Length * chInfo.Tick;

                    // The next chunk starts at or after to, so the run ends with what has been
                    // collected.
                    if (to <= readTime[ch])
                    {
                        dicData[ch].Add(prevEndTime[ch], dicValues[ch].ToArray());
                        dicValues[ch].Clear();
                        lstRemChIdxTmp.Add(ch);
                        continue;
                    }
                    else if (nextTime[ch] != readTime[ch])// fill data
                    {
                        // A gap closes the current run and starts a new one keyed at the new
                        // chunk's time. Chunks ending at 11000 and 12000 apart thus give two
                        // entries, one per contiguous run.
                        dicData[ch].Add(prevEndTime[ch], dicValues[ch].ToArray());
                        dicValues[ch].Clear();
                        prevEndTime[ch] = readTime[ch];
                    }
                }

                if (lstRemChIdxTmp.Count > 0)
                {
                    lstChIdx.ExceptWith(lstRemChIdxTmp);
                    lstRemChIdxTmp.Clear();
                }
            } while (lstChIdx.Count > 0);

            return dicData;
        }

        /// <summary>
        /// Read channel data defined by ID in time window defined by "from" and "to".
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the analog stream.</param>
        /// <param name="channelID">ID of the channel.</param>
        /// <param name="from">time stamp of the start of the time window to read</param>
        /// <param name="to">time stamp of the end of the time window to read</param>
        /// <returns>
        /// Dictionary with timestamps as key and data as value
        /// </returns>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            Dictionary<long, T[]> dicData = new Dictionary<long, T[]>();
            // This check bounds from only: from must lie before Duration, while to may extend past
            // it.
            if (!StreamAndEntityUsable(recording, stream, channelID, from, to, true))
            {
                return dicData;
            }
            else if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
            {
                return dicData;
            }

            List<T> listData = new List<T>();
            InfoChannel chInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);

            int startIndex = 0;
            int endIndex = 0;

            long time = 0;
            long endTime = 0;
            long nextTime = 0;
            long readTime = 0;
            DataChunk<T> prevChunk = null;

            // An empty result when no chunk covers from or follows it.
            if (!SetReaderPosition(recording, stream, channelID, from))
            {
                return dicData;
            }

            // Skips chunks that end before from.
            do
            {
                prevChunk = ReadNextAnalog<T>(stream, channelID, chInfo.RawDataBytes);

                if (prevChunk == null)
                {
                    return dicData;
                }

                readTime = prevChunk.TimeStamp;
                // End time of this chunk, for example 1000 + 500 × 20 = 11000.
                endTime = prevChunk.TimeStamp + prevChunk.Data.Length * chInfo.Tick;
                time = readTime;

            } while (from > endTime);

            do
            {
                if (from > readTime && from < endTime)
                {
                    // Truncates to the sample at or before from, as in the multi-channel overload,
                    // and keys the run at that sample's time.
                    startIndex = (int)((from - readTime) / chInfo.Tick);
                    time = readTime + startIndex * chInfo.Tick;
                }
                else
                {
                    startIndex = 0;
                }

                if (to < readTime)
                {
                    break;
                }
                else if (to > readTime && to < endTime)
                {
                    // Exclusive end index: samples earlier than to only.
                    endIndex = (int)((to - prevChunk.TimeStamp) / chInfo.Tick);
                }
                else
                {
                    endIndex = prevChunk.Data.Length;
                }

                for (int i = startIndex; i < endIndex; i++)
                {
                    listData.Add(prevChunk.Data[i]);
                }

                if (prevChunk.Last)
                {
                    dicData.Add(time, listData.ToArray());
                    break;
                }

                nextTime = endTime;
                prevChunk = ReadNextAnalog<T>(stream, channelID, chInfo.RawDataBytes);

                if (prevChunk == null)
                {
                    dicData.Add(time, listData.ToArray());
                    break;
                }

                readTime = prevChunk.TimeStamp;
                endTime = prevChunk.TimeStamp + prevChunk.Data.Length * chInfo.Tick;

                // The next chunk starts at or after to, so the collected run is final.
                if (to <= readTime)
                {
                    dicData.Add(time, listData.ToArray());
                    break;
                }
                else if (nextTime != readTime)// fill data
                {
                    // A gap between chunks starts a new entry keyed at the next chunk's time.
                    dicData.Add(time, listData.ToArray());
                    listData = new List<T>();
                    time = readTime;
                }

            } while (true);

            return dicData;
        }

        /// <summary>
        /// Read data of the specified channels from file in time window defined by the whole time window.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the frame stream.</param>
        /// <param name="channelID">The ID of the channel.</param>
        /// <returns>
        /// Dictionary with timestamps as key and data as value
        /// </returns>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            Dictionary<long, T[]> dicData = new Dictionary<long, T[]>();
            if (!StreamAndEntityUsable(recording, stream, channelID))
            {
                return dicData;
            }
            else if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
            {
                return dicData;
            }

            List<T> listData = new List<T>();
            InfoChannel chInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);

            long time;
            long endTime = 0;
            long readTime = 0;
            DataChunk<T> prevChunk = null;

            // Reads the entity from its first chunk to its last, with no time window.
            if (!SetReaderPosition(recording, stream, channelID))
            {
                return dicData;
            }

            prevChunk = ReadNextAnalog<T>(stream, channelID, chInfo.RawDataBytes);
            if (prevChunk == null)
            {
                return dicData;
            }

            readTime = prevChunk.TimeStamp;
            endTime = prevChunk.TimeStamp + prevChunk.Data.Length * chInfo.Tick;
            time = readTime;

            do
            {
                listData.AddRange(prevChunk.Data);

                if (prevChunk.Last)
                {
                    dicData.Add(time, listData.ToArray());
                    break;
                }

                long nextTime = endTime;
                prevChunk = ReadNextAnalog<T>(stream, channelID, chInfo.RawDataBytes);

                if (prevChunk == null)
                {
                    dicData.Add(time, listData.ToArray());
                    break;
                }

                readTime = prevChunk.TimeStamp;
                endTime = prevChunk.TimeStamp + prevChunk.Data.Length * chInfo.Tick;

                // One dictionary entry per contiguous run. A chunk that does not start where the
                // previous one ended opens a new entry.
                if (nextTime != readTime)// fill data
                {
                    dicData.Add(time, listData.ToArray());
                    listData.Clear();
                    time = readTime;
                }
            } while (true);

            return dicData;
        }

        /// <summary>
        /// Read a frame of a specified frame data stream defined by frame ID and whole recording duration.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the frame stream.</param>
        /// <param name="frameID">ID of the frame.</param>
        /// <returns>
        /// RawDataPacket of specified raw data type with information of start and end time and data of all channel in specified time window
        /// </returns>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            // The full window is 0..Duration.
            return GetFrameData<T>(recording, stream, frameID, 0, RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// Read a frame of a specified frame data stream defined by frame ID and a time window.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the frame stream.</param>
        /// <param name="frameID">ID of the frame.</param>
        /// <param name="from">time stamp of the start of the time window to read</param>
        /// <param name="to">time stamp of the end of the time window to read</param>
        /// <returns>
        /// RawDataPacket of specified raw data type with information of start and end time and data of all channel in specified time window
        /// </returns>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            Dictionary<int, DataChunk<T>> baseData = new Dictionary<int, DataChunk<T>>();
            RawDataPacket<T> frame = new RawDataPacket<T>(0, 0, baseData);

            // Here to must not exceed Duration. This is the five-argument check, unlike the
            // from-only bound used by GetChannelData.
            if (!StreamAndEntityUsable(recording, stream, frameID, from, to))
            {
                return frame;
            }
            else if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
            {
                return frame;
            }

            InfoFrame infoFrame = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
            // Each frame chunk is one time point, so this count caps the number of chunks read.
            // Example: from 0, to 1000000, Tick 50 reads at most 20000 chunks.
            long entityTotalSampleCount = (to - from) / infoFrame.Tick;

            DataChunk<T> chunk = new DataChunk<T>();
            if (SetReaderPosition(recording, stream, frameID, from))
            {
                int i = 0;
                for (i = 0; i < entityTotalSampleCount; i++)
                {
                    DataChunk<T> nextChunk = ReadNextAnalog<T>(stream, frameID, infoFrame.RawDataBytes);
                    if (nextChunk == null)
                    {
                        break;
                    }
                    chunk = nextChunk;
                    // Chunks are keyed by their sequence number, starting at 0, not by time.
                    baseData.Add(i, chunk);
                }
                // The packet runs from from to the time stamp of the last chunk read. When
                // positioning fails, the empty packet (0, 0) is returned.
                frame = new RawDataPacket<T>(from, chunk.TimeStamp, baseData);
            }
            return frame;
        }

        /// <summary>
        /// Read a specific channel of a frame of a specified frame data stream defined by frame ID and
        /// a channel index for the a whole recording duration.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the frame stream.</param>
        /// <param name="frameID">ID of the frame.</param>
        /// <param name="frameChannelIndex">Index of the channel in a frame of the frame data stream</param>
        /// <returns>
        /// RawDataPacket of specified raw data type with information of start and end time and data of all channel in specified time window
        /// </returns>
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            return GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, 0, RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// Read a specific channel of a frame of a specified frame data stream defined by frame ID and
        /// a channel index for the specified time window.
        /// </summary>
        /// <typeparam name="T">Raw data type</typeparam>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the frame stream.</param>
        /// <param name="frameID">ID of the frame.</param>
        /// <param name="frameChannelIndex">Index of the channel in a frame of the frame data stream</param>
        /// <param name="from">time stamp of the start of the time window to read</param>
        /// <param name="to">time stamp of the end of the time window to read</param>
        /// <returns>
        /// RawDataPacket of specified raw data type with information of start and end time and data of all channel in specified time window
        /// </returns>
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            Dictionary<long, T[]> dicChannelData = new Dictionary<long, T[]>();
            if (!StreamAndEntityUsable(recording, stream, frameID, from, to))
            {
                return dicChannelData;
            }
            else if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
            {
                return dicChannelData;
            }

            List<T> dataValues = new List<T>();

            InfoFrame infoFrame = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);

            // The result is ignored. If positioning fails, the read below returns null or starts
            // from wherever the index put the entity.
            _ = SetReaderPosition(recording, stream, frameID, from);
            DataChunk<T> chunk = ReadNextAnalog<T>(stream, frameID, infoFrame.RawDataBytes);
            if (chunk == null)
            {
                return dicChannelData;
            }
            long endTime = chunk.TimeStamp;
            long time = chunk.TimeStamp;

            do
            {
                // frameChannelIndex must lie within the chunk's data, otherwise
                // IndexOutOfRangeException is thrown.
                dataValues.Add(chunk.Data[frameChannelIndex]);
                // Each frame chunk covers one Tick, so a contiguous next frame starts exactly one
                // Tick later.
                endTime = chunk.TimeStamp + infoFrame.Tick;

                chunk = ReadNextAnalog<T>(stream, frameID, infoFrame.RawDataBytes);

                if (chunk == null)
                {
                    dicChannelData.Add(time, dataValues.ToArray());
                    break;
                }

                // A missing frame closes the current run; the next run is keyed at the new frame's
                // time.
                if (endTime != chunk.TimeStamp)
                {
                    dicChannelData.Add(time, dataValues.ToArray());
                    dataValues = new List<T>();
                    time = chunk.TimeStamp;
                }
            } while (chunk.TimeStamp < to);

            return dicChannelData;
        }

        #endregion

        #region DataIO Methods
        /// <summary>
        /// Checks if specified recording and stream correspond to a valid entity
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <returns>
        /// returns true if specified recording and stream correspond to a valid entity
        /// </returns>
        private bool RecordingAndStreamUsable(int recording, Guid stream)
        {
            // Checks only that the file is open and that the recording and stream exist; entity
            // IDs are not examined.
            if (!IsFileOpen)
            {
                return false;
            }
            if (!RecordingHdr.ContainsKey(recording))
            {
                return false;
            }
            else
            {
                if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if specified recording, stream and entity correspond to a valid entity
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <returns>
        /// returns true if specified recording, stream and entity correspond to a valid entity
        /// </returns>
        private bool StreamAndEntityUsable(int recording, Guid stream, int id)
        {
            if (!IsFileOpen)
            {
                return false;
            }

            if (!RecordingHdr.ContainsKey(recording))
            {
                return false;
            }
            else
            {
                if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                {
                    return false;
                }
                else
                {
                    if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if specified recording, stream and entity correspond to a valid entity in the specified time window.
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="from">The start time.</param>
        /// <param name="to">The end time.</param>
        /// <returns>
        /// returns true if specified recording, stream and entity correspond to a valid entity in the specified time window
        /// </returns>
        private bool StreamAndEntityUsable(int recording, Guid stream, int id, long from, long to)
        {
            // Time bounds: from must not be negative, from must not exceed to, and to must not
            // pass Duration.
            if (!IsFileOpen)
            {
                return false;
            }

            if (!RecordingHdr.ContainsKey(recording))
            {
                return false;
            }
            else
            {
                if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                {
                    return false;
                }
                else
                {
                    if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                    {
                        return false;
                    }

                    if (from < 0)
                    {
                        return false;
                    }

                    if (from > to)
                    {
                        return false;
                    }

                    if (RecordingHdr[recording].Duration < to)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if specified recording, stream and entity correspond to a valid entity and the start time lies within the recording.
        /// Duration must be greater than 'from'.
        /// </summary>
        /// <param name="recording">ID of the recording</param>
        /// <param name="stream">stream GUID of the data stream (channel, event stream) to read.</param>
        /// <param name="id">ID of the data stream or entity.</param>
        /// <param name="from">The start time.</param>
        /// <param name="to">The end time.</param>
        /// <param name="durationGreaterThan">Selects the check against the start time.</param>
        /// <returns>
        /// returns true if specified recording, stream and entity correspond to a valid entity and the start time lies within the recording
        /// </returns>
        private bool StreamAndEntityUsable(int recording, Guid stream, int id, long from, long to, bool durationGreaterThan)
        {
            // The bound here is on from rather than to: Duration must be greater than from. With
            // Duration 10000, from 9000 and to 20000 pass this check but fail the five-argument
            // one.
            if (!IsFileOpen)
            {
                return false;
            }

            if (!RecordingHdr.ContainsKey(recording))
            {
                return false;
            }
            else
            {
                if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                {
                    return false;
                }
                else
                {
                    if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                    {
                        return false;
                    }

                    if (from < 0)
                    {
                        return false;
                    }

                    if (from > to)
                    {
                        return false;
                    }

                    if (RecordingHdr[recording].Duration <= from)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resets all fields responsible for data position
        /// </summary>
        private void InitFields()
        {
            // Positions from a previous file must not leak into the next one, so every stored
            // position is cleared before opening.
            fPosNextRecordingHdr = -1;
            fPosPrev = -1;
            fPosNext = -1;
            fPosPrevID.Clear();
            fPosNextID.Clear();
            FileHdr = null;
            RecordingHdr.Clear();
        }

        /// <summary>
        /// Sets the reader position to first chunk.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        private bool SetReaderPositionToFirstChunk(int recording, int entityID)
        {
            currentRecordingID = recording;

            // Only this entity's next position and the shared fPosNext are set; its previous link
            // is left as it was.
            fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            fPosNext = fPosNextID[entityID];

            // False when the entity has no chunk.
            return fPosNext != -1;
        }

        /// <summary>
        /// Sets the file position of the next chunk of a frame chunk.
        /// Search for the first chunk whose time stamp is not smaller than the specified time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="chunkLength">The length of a chunk</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        private bool SetReaderPositionForAnalog(int recording, int entityID, long timeStamp, int chunkLength)
        {
            bool timeStampExists = false;

            // Index holds rows of (time stamp, file position) per entity in ascending time. The
            // search jumps to the last indexed chunk stamped at or before timeStamp and then walks
            // the chain from there. Example: rows (0, p0), (1000, p1), (2000, p2) and timeStamp
            // 1500 start the walk at p1.
            if (RecordingHdr[recording].Index.ContainsKey(entityID))
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                long tsHeader = RecordingHdr[recording].Index[entityID][0, 0];

                // A timeStamp before the first indexed time starts the walk at the first chunk.
                if (tsHeader > timeStamp)
                {
                    fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                }
                else
                {
                    for (int row = 0; row < RecordingHdr[recording].Index[entityID].GetLength(0); row++)
                    {
                        tsHeader = RecordingHdr[recording].Index[entityID][row, 0];
                        if (tsHeader > timeStamp)
                        {
                            break;
                        }
                        fPosNextID[entityID] = RecordingHdr[recording].Index[entityID][row, 1];
                    }
                }
            }
            else
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            }

            long tmpFPosNextID = -1;
            long tmpFPosPrev = -1;
            long tmpFPosPrevID = -1;
            long tmpFPosNext = -1;
            long tmpFPosNextID2 = fPosNextID[entityID];
            long tmpFPosPrev2 = -1;
            long tmpFPosPrevID2 = -1;
            long tmpFPosNext2 = -1;

            // Each step reads the links of the chunk at tmpFPosNextID into the *2 variables. On a
            // match, tmpFPosNextID is the matching chunk, while the other tmp values hold the
            // links of the chunk before it. Only fPosNextID decides the next read, because the
            // read overwrites the other links from the chunk header. The walk ends at the entity's
            // last chunk or at the end of the whole chain.
            do
            {
                tmpFPosPrev = tmpFPosPrev2;
                tmpFPosPrevID = tmpFPosPrevID2;
                tmpFPosNext = tmpFPosNext2;
                tmpFPosNextID = tmpFPosNextID2;

                _ = file.BaseStream.Seek(tmpFPosNextID, SeekOrigin.Begin);
                _ = ReadIntField(50);
                tmpFPosPrev2 = ReadLongField(50);
                tmpFPosPrevID2 = ReadLongField(50);
                tmpFPosNext2 = ReadLongField(50);
                tmpFPosNextID2 = ReadLongField(50);
                long timeStampFromFile = ReadLongField(50);
                // The analog search takes the first chunk starting at or after timeStamp. A chunk
                // that merely contains timeStamp is passed over unless it starts exactly there.
                if (timeStamp <= timeStampFromFile)
                {
                    timeStampExists = true;
                }

            } while ((tmpFPosNextID2 != -1) && (tmpFPosNext2 != -1) && (timeStampExists == false));

            if (timeStampExists)
            {
                fPosPrev = tmpFPosPrev;
                fPosPrevID[entityID] = tmpFPosPrevID;
                fPosNext = tmpFPosNext;
                fPosNextID[entityID] = tmpFPosNextID;
                currentRecordingID = recording;
                return true;
            }

            // On a miss, the previous and next fields are unchanged, and fPosNextID[entityID]
            // keeps the start position taken from the index.
            return false;
        }

        /// <summary>
        /// Sets the file position of the next chunk of a segment chunk.
        /// Search for the first chunk whose time stamp is not smaller than the specified time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="chunkLength">The length of a chunk</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        private bool SetReaderPositionForSegment(int recording, int entityID, long timeStamp, long sampleInterval, int chunkLength, bool forward, bool raw)
        {
            bool timeStampExists = false;

            if (RecordingHdr[recording].Index.ContainsKey(entityID))
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                long tsHeader = RecordingHdr[recording].Index[entityID][0, 0];

                if (tsHeader > timeStamp)
                {
                    fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                }
                else
                {
                    for (int row = 0; row < RecordingHdr[recording].Index[entityID].GetLength(0); row++)
                    {
                        tsHeader = RecordingHdr[recording].Index[entityID][row, 0];
                        if (tsHeader > timeStamp)
                        {
                            break;
                        }
                        fPosNextID[entityID] = RecordingHdr[recording].Index[entityID][row, 1];
                    }
                }
            }
            else
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            }

            // An entity without chunks returns false with every position unchanged.
            if (fPosNextID[entityID] == -1)
            {
                return false;
            }

            long tmpFPosNextID = -1;
            long tmpFPosPrev = -1;
            long tmpFPosPrevID = -1;
            long tmpFPosNext = -1;
            long tmpFPosNextID2 = fPosNextID[entityID];
            long tmpFPosPrev2 = -1;
            long tmpFPosPrevID2 = -1;
            long tmpFPosNext2 = -1;

            do
            {
                tmpFPosPrev = tmpFPosPrev2;
                tmpFPosPrevID = tmpFPosPrevID2;
                tmpFPosNext = tmpFPosNext2;
                tmpFPosNextID = tmpFPosNextID2;

                _ = file.BaseStream.Seek(tmpFPosNextID, SeekOrigin.Begin);
                _ = ReadIntField(50);
                tmpFPosPrev2 = ReadLongField(50);
                tmpFPosPrevID2 = ReadLongField(50);
                tmpFPosNext2 = ReadLongField(50);
                tmpFPosNextID2 = ReadLongField(50);
                long timeStampFromFile = ReadLongField(50);
                int length = ReadIntField(50);
                length /= chunkLength;

                // The first segment stamped at or after timeStamp is a match.
                if (timeStamp <= timeStampFromFile)
                {
                    timeStampExists = true;
                }
            } while ((tmpFPosNextID2 != -1) && (tmpFPosNext2 != -1) && (timeStampExists == false));

            if (timeStampExists)
            {
                // Forward places the next read on the matching segment. Backward uses the match's
                // own links instead, so a backward read returns the segment before the match and a
                // forward read the one after it.
                if (forward)
                {
                    fPosPrev = tmpFPosPrev;
                    fPosPrevID[entityID] = tmpFPosPrevID;
                    fPosNext = tmpFPosNext;
                    fPosNextID[entityID] = tmpFPosNextID;
                }
                else
                {
                    fPosPrev = tmpFPosPrev2;
                    fPosPrevID[entityID] = tmpFPosPrevID2;
                    fPosNext = tmpFPosNext2;
                    fPosNextID[entityID] = tmpFPosNextID2;
                }
                currentRecordingID = recording;
                return true;
            }

            // Raw miss: both links point at the last chunk examined, so a forward read returns
            // that chunk again. The result is still false.
            if (raw)
            {
                fPosPrev = tmpFPosNext;
                fPosPrevID[entityID] = tmpFPosNextID;
                fPosNext = tmpFPosNext;
                fPosNextID[entityID] = tmpFPosNextID;
                currentRecordingID = recording;
                return false;
            }

            // Non-raw miss: next is -1, so ReadNext* returns null, while backward reads start from
            // the last chunk examined.
            fPosPrev = tmpFPosNext;
            fPosPrevID[entityID] = tmpFPosNextID;
            fPosNext = -1;
            fPosNextID[entityID] = -1;
            currentRecordingID = recording;

            return false;
        }

        /// <summary>
        /// Sets the file position of the next chunk of an event chunk.
        /// Search for the chunk in which the time stamp can be found larger than the specified time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="chunkLength">The length of a chunk</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        private bool SetReaderPositionForEvent(int recording, int entityID, long timeStamp, long sampleInterval, int chunkLength)
        {
            bool timeStampExists = false;

            if (RecordingHdr[recording].Index.ContainsKey(entityID))
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                long tsHeader = RecordingHdr[recording].Index[entityID][0, 0];

                if (tsHeader > timeStamp)
                {
                    fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                }
                else
                {
                    for (int row = 0; row < RecordingHdr[recording].Index[entityID].GetLength(0); row++)
                    {
                        tsHeader = RecordingHdr[recording].Index[entityID][row, 0];
                        if (tsHeader > timeStamp)
                        {
                            break;
                        }
                        fPosNextID[entityID] = RecordingHdr[recording].Index[entityID][row, 1];
                    }
                }
            }
            else
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            }

            if (fPosNextID[entityID] == -1)
            {
                return false;
            }

            long tmpFPosNextID = -1;

            long tmpFPosPrev = -1;
            long tmpFPosPrevID = -1;
            long tmpFPosNext = -1;

            long tmpFPosNextID2 = fPosNextID[entityID];
            long tmpFPosPrev2 = -1;
            long tmpFPosPrevID2 = -1;
            long tmpFPosNext2 = -1;

            do
            {
                tmpFPosPrev = tmpFPosPrev2;
                tmpFPosPrevID = tmpFPosPrevID2;
                tmpFPosNext = tmpFPosNext2;
                tmpFPosNextID = tmpFPosNextID2;

                _ = file.BaseStream.Seek(tmpFPosNextID, SeekOrigin.Begin);
                _ = ReadIntField(50);
                tmpFPosPrev2 = ReadLongField(50);
                tmpFPosPrevID2 = ReadLongField(50);
                tmpFPosNext2 = ReadLongField(50);
                tmpFPosNextID2 = ReadLongField(50);
                long timeStampFromFile = ReadLongField(50);
                int length = ReadIntField(50);
                length /= chunkLength;
                // The chunk covers byteCount / chunkLength samples spaced sampleInterval apart.
                // Example: 4000 bytes, chunkLength 2 and sampleInterval 50 cover start .. start +
                // 100000. A chunkLength of 0 throws DivideByZeroException.
                long upperTimeStamp = timeStampFromFile + (length * sampleInterval);
                // A match is a chunk covering timeStamp in [start, upper), or the first chunk
                // after a gap that contains timeStamp.
                if ((timeStampFromFile <= timeStamp) && (timeStamp < upperTimeStamp))
                {
                    timeStampExists = true;
                }
                else if (timeStamp < timeStampFromFile)
                {
                    timeStampExists = true;
                }
            } while ((tmpFPosNextID2 != -1) && (tmpFPosNext2 != -1) && (timeStampExists == false));

            if (timeStampExists)
            {
                fPosPrev = tmpFPosPrev;
                fPosPrevID[entityID] = tmpFPosPrevID;
                fPosNext = tmpFPosNext;
                fPosNextID[entityID] = tmpFPosNextID;
                currentRecordingID = recording;
                return true;
            }

            // A miss parks the entity at the end, so reads return null and the previous link
            // points at the last chunk examined.
            fPosPrev = tmpFPosNext;
            fPosPrevID[entityID] = tmpFPosNextID;
            fPosNext = -1;
            fPosNextID[entityID] = -1;
            currentRecordingID = recording;

            return false;
        }

        /// <summary>
        /// Sets the file position of the next chunk of a time stamp chunk.
        /// Search for the chunk in which the time stamp can be found larger than the specified time stamp.
        /// </summary>
        /// <param name="recording">ID of the recording to read from. (e.g. for 0_analog.raw the ID would be 0)</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns>
        /// true if position could be set
        /// </returns>
        private bool SetReaderPositionForTimeStamp(int recording, int entityID, long timeStamp)
        {
            bool timeStampExists = false;

            if (RecordingHdr[recording].Index.ContainsKey(entityID))
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                long tsHeader = RecordingHdr[recording].Index[entityID][0, 0];

                if (tsHeader > timeStamp)
                {
                    fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
                }
                else
                {
                    for (int row = 0; row < RecordingHdr[recording].Index[entityID].GetLength(0); row++)
                    {
                        tsHeader = RecordingHdr[recording].Index[entityID][row, 0];
                        if (tsHeader > timeStamp)
                        {
                            break;
                        }
                        fPosNextID[entityID] = RecordingHdr[recording].Index[entityID][row, 1];
                    }
                }
            }
            else
            {
                fPosNextID[entityID] = RecordingHdr[recording].GetFirstEntityChunk(entityID);
            }

            if (fPosNextID[entityID] == -1)
            {
                return false;
            }

            long tmpFPosNextID = -1;

            long tmpFPosPrev = -1;
            long tmpFPosPrevID = -1;
            long tmpFPosNext = -1;

            long tmpFPosNextID2 = fPosNextID[entityID];
            long tmpFPosPrev2 = -1;
            long tmpFPosPrevID2 = -1;
            long tmpFPosNext2 = -1;

            do
            {
                tmpFPosPrev = tmpFPosPrev2;
                tmpFPosPrevID = tmpFPosPrevID2;
                tmpFPosNext = tmpFPosNext2;
                tmpFPosNextID = tmpFPosNextID2;

                _ = file.BaseStream.Seek(tmpFPosNextID, SeekOrigin.Begin);
                _ = ReadIntField(50);
                tmpFPosPrev2 = ReadLongField(50);
                tmpFPosPrevID2 = ReadLongField(50);
                tmpFPosNext2 = ReadLongField(50);
                tmpFPosNextID2 = ReadLongField(50);
                long timeStampFromFile = ReadLongField(50);
                // The long after the chunk time stamp serves as the chunk's end, so no sample
                // interval is needed.
                long upperTimeStamp = ReadLongField(50);
                if ((timeStampFromFile <= timeStamp) && (timeStamp < upperTimeStamp))
                {
                    timeStampExists = true;
                }
                else if (timeStamp < timeStampFromFile)
                {
                    timeStampExists = true;
                }
            } while ((tmpFPosNextID2 != -1) && (tmpFPosNext2 != -1) && (timeStampExists == false));

            if (timeStampExists)
            {
                fPosPrev = tmpFPosPrev;
                fPosPrevID[entityID] = tmpFPosPrevID;
                fPosNext = tmpFPosNext;
                fPosNextID[entityID] = tmpFPosNextID;
                currentRecordingID = recording;
                return true;
            }

            // On a miss, the previous and next fields are unchanged, and fPosNextID[entityID]
            // keeps the start position taken from the index.
            return false;
        }
        #endregion

        #region Read File Header

        /// <summary>
        /// Reads the file header.
        /// </summary>
        /// <returns>
        /// Returns file header information
        /// </returns>
        private FileHeader ReadFileHeader()
        {
            // C# evaluates object initializers in textual order, so these three fields are read in
            // file order. Only the FileID label is verified; the unlabelled reads rely on field
            // order alone.
            FileHeader fHdr = new FileHeader
            {
                Magic = ReadStringField("FileID", 50),
                FileVersion = ReadIntField(50),
                FPosFirstRecordingHdr = ReadLongField(50)
            };

            // Versions above 13 widen the MEA name and layout fields to 100 characters. Field
            // sizes count characters, not bytes.
            if (fHdr.FileVersion > 13)
            {
                fHdr.MeaName = ReadStringField(100);
            }
            else
            {
                fHdr.MeaName = ReadStringField(50);
            }

            if (fHdr.FileVersion >= 10)
            {
                fHdr.MeaSN = ReadStringField(50);
                if (fHdr.FileVersion > 13)
                {
                    fHdr.MeaLayout = ReadStringField(100);
                }
                else
                {
                    fHdr.MeaLayout = ReadStringField(50);
                }
            }
            else
            {
                // Before version 10, a single int field stands in place of serial number and
                // layout; it is discarded.
                _ = ReadIntField(50);
            }

            // The string field before DateTicks is skipped. Date keeps the MinValue set in the
            // constructor.
            _ = ReadStringField(50);
            fHdr.DateTicks = ReadLongField(50);
            fHdr.ProgramName = ReadStringField(50);
            fHdr.ProgramVersion = ReadStringField(50);
            // The field must hold a parseable GUID; otherwise FormatException aborts FileOpen.
            fHdr.Guid = new Guid(ReadStringField(50));

            // Before version 13 there is no tick unit field, and TickUnit keeps its default of
            // 10^-6 s.
            if (fHdr.FileVersion >= 13)
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for an unknown unit
                // name.
                enUnit tickUnit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int tickUnitExponent = ReadIntField(50);
                fHdr.TickUnit = new Unit(tickUnit, tickUnitExponent);
            }

            // The comment field uses fieldCommentSize from DataIO, not the 50-character width.
            fHdr.Comment = ReadStringField(fieldCommentSize);

            fHdr.CheckSum = ReadLongField(50);
            return fHdr;
        }
        #endregion

        #region Read Recording Header

        /// <summary>
        /// Reads the recording header.
        /// </summary>
        /// <param name="pos">Starting position of recording header.</param>
        /// <returns>
        /// Returns the recording header
        /// </returns>
        private RecordingHeader ReadRecordingHeader(long pos)
        {
            // Recording headers are reached by absolute position, and each one starts with the
            // labelled RecordingID.
            _ = file.BaseStream.Seek(pos, SeekOrigin.Begin);

            RecordingHeader rHdr = new RecordingHeader
            {
                RecordingID = ReadIntField("RecordingID", 50),
                FPosFirstChunk = ReadLongField(50),
                FPosNextRecordingHdr = ReadLongField(50)
            };

            // From version 10 the entity size table lies elsewhere in the file. ReadEntitiySizes
            // seeks there and returns, so parsing continues right after this field.
            if (FileHdr.FileVersion >= 10)
            {
                rHdr.FPosEntitiySizes = ReadLongField(50);
                ReadEntitiySizes(rHdr, rHdr.FPosEntitiySizes);
            }

            rHdr.RecordingType = ReadStringField(50);
            rHdr.TimeStamp = ReadLongField(50);
            rHdr.Duration = ReadLongField(50);
            if (FileHdr.FileVersion > 13)
            {
                rHdr.Label = ReadStringField(200);
            }
            else
            {
                rHdr.Label = ReadStringField(50);
            }
            // There are three layouts: before 7 a fixed frame/channel/event/segment list, exactly
            // 7 typed lists per kind, and from 8 one list of streams each tagged with its type.
            if (FileHdr.FileVersion < 7)
            {
                ReadLegacyHeader(rHdr);
            }
            else if (FileHdr.FileVersion == 7)
            {
                ReadFutureHeader(rHdr);
            }
            else
            {
                int numStreams = ReadIntField("Streams", 50);

                for (int i = 0; i < numStreams; i++)
                {
                    Guid stream = new Guid(ReadStringField("Stream", 50));
                    // Each branch consumes all of its stream's fields, so the next stream starts
                    // directly after.
                    enStreamType streamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
                    if (streamType == enStreamType.Frame)
                    {
                        ReadFrameStream(rHdr, stream);
                    }
                    else if (streamType == enStreamType.Analog)
                    {
                        ReadAnalogStream(rHdr, stream);
                    }
                    else if (streamType == enStreamType.Event)
                    {
                        ReadEventStream(rHdr, stream);
                    }
                    else if (streamType == enStreamType.Segment)
                    {
                        ReadSegmentStream(rHdr, stream);
                    }
                    else if (streamType == enStreamType.TimeStamp)
                    {
                        ReadTimeStampStream(rHdr, stream);
                    }
                }
            }

            rHdr.Comment = ReadStringField(fieldCommentSize);
            return rHdr;
        }

        /// <summary>
        /// Reads the recordingHeader fields for files which have recordingHeaders with version smaller than 7.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        private void ReadLegacyHeader(RecordingHeader recordingHdr)
        {
            int numberOfFrames = ReadIntField("Frames", 50);

            if (numberOfFrames > 0)
            {
                // Legacy files carry no stream GUIDs, so a new GUID is made on every open. Stream
                // GUIDs of these files therefore differ between opens of the same file.
                InfoStreamFrame frameStream = new InfoStreamFrame
                {
                    Stream = Guid.NewGuid(),
                    StreamType = enStreamType.Frame,
                    DataSubType = enFrameSubType.Raw,
                    SourceStream = Guid.Empty,
                };

                if (!recordingHdr.FrameStreams.ContainsKey(frameStream.Stream))
                {
                    recordingHdr.FrameStreams.Add(frameStream.Stream, frameStream);
                    recordingHdr.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());

                    for (int i = 0; i < numberOfFrames; i++)
                    {
                        int frameEntityID = ReadEntity(recordingHdr);
                        InfoFrame infoFrame = ReadFrame(recordingHdr);
                        recordingHdr.FrameStreams[frameStream.Stream].Entities.Add(infoFrame);
                        recordingHdr.EntityMap[frameStream.Stream].Add(infoFrame.ID, frameEntityID);
                        // Files before version 7 have no entity size table (it is read only from
                        // version 10), so the size is derived as Duration / Tick. Example:
                        // Duration 60000000 and Tick 100 give 600000. A Tick of 0 throws
                        // DivideByZeroException.
                        recordingHdr.EntitySizes.Add(frameEntityID, (recordingHdr.Duration / infoFrame.Tick));
                    }
                }
            }

            int numberOfChannels = ReadIntField("Channels", 50);

            if (numberOfChannels > 0)
            {
                InfoStreamAnalog analogStream = new InfoStreamAnalog
                {
                    Stream = Guid.NewGuid(),
                    StreamType = enStreamType.Analog,
                    DataSubType = default(enAnalogSubType),
                    SourceStream = Guid.Empty,
                };

                if (!recordingHdr.AnalogStreams.ContainsKey(analogStream.Stream))
                {
                    recordingHdr.AnalogStreams.Add(analogStream.Stream, analogStream);
                    recordingHdr.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());

                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        int channelEntityID = ReadEntity(recordingHdr);
                        InfoChannel infoChannel = ReadChannel(recordingHdr);
                        recordingHdr.AnalogStreams[analogStream.Stream].Entities.Add(infoChannel);
                        recordingHdr.EntityMap[analogStream.Stream].Add(infoChannel.ID, channelEntityID);
                        recordingHdr.EntitySizes.Add(channelEntityID, (recordingHdr.Duration / infoChannel.Tick));
                    }
                }
            }

            // The event count is read only to move past it; legacy files list no event entities
            // here.
            _ = ReadIntField("Events", 50);
            int numberOfSegments = ReadIntField("Segments", 50);

            if (numberOfSegments > 0)
            {
                InfoStreamSegment segStream = new InfoStreamSegment
                {
                    Stream = Guid.NewGuid(),
                    StreamType = enStreamType.Segment,
                    DataSubType = enSegmentSubType.Spike,
                    SourceStream = Guid.Empty,
                };

                if (!recordingHdr.SegmentStreams.ContainsKey(segStream.Stream))
                {
                    recordingHdr.SegmentStreams.Add(segStream.Stream, segStream);
                    recordingHdr.EntityMap.Add(segStream.Stream, new Dictionary<int, int>());

                    for (int i = 0; i < numberOfSegments; i++)
                    {
                        int segmentEntityID = ReadEntity(recordingHdr);
                        InfoSegment infoSegment = ReadSegment(recordingHdr);
                        recordingHdr.SegmentStreams[segStream.Stream].Entities.Add(infoSegment);
                        recordingHdr.EntityMap[segStream.Stream].Add(infoSegment.ID, segmentEntityID);
                        // Every legacy segment entity gets a size of 1.
                        recordingHdr.EntitySizes.Add(segmentEntityID, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the recordingHeader fields for files which have recordingHeaders with version equal to 7..
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        private void ReadFutureHeader(RecordingHeader recordingHdr)
        {
            // The version 7 layout lists frame streams, analog streams, an event stream count,
            // then segment streams. Each stream carries a GUID, a type and a subtype.
            int numberOfFrameStreams = ReadIntField("FrameStreams", 50);

            for (int j = 0; j < numberOfFrameStreams; j++)
            {
                InfoStreamFrame frameStream = new InfoStreamFrame
                {
                    Stream = new Guid(ReadStringField("Stream", 50)),
                    StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50)),
                    DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50)),
                    SourceStream = Guid.Empty,
                };

                if (!recordingHdr.FrameStreams.ContainsKey(frameStream.Stream))
                {
                    recordingHdr.FrameStreams.Add(frameStream.Stream, frameStream);
                    recordingHdr.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());

                    int numberOfChannels = ReadIntField("Entities", 50);

                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        int channelEntityID = ReadEntity(recordingHdr);
                        InfoFrame infoFrame = ReadFrame(recordingHdr);
                        recordingHdr.FrameStreams[frameStream.Stream].Entities.Add(infoFrame);
                        recordingHdr.EntityMap[frameStream.Stream].Add(infoFrame.ID, channelEntityID);
                        // Version 7 has no entity size table, so sizes are derived from Duration /
                        // Tick as in the legacy layout.
                        recordingHdr.EntitySizes.Add(channelEntityID, (recordingHdr.Duration / infoFrame.Tick));
                    }
                }
            }

            int numberOfAnalogStreams = ReadIntField("AnalogStreams", 50);

            for (int j = 0; j < numberOfAnalogStreams; j++)
            {
                InfoStreamAnalog analogStream = new InfoStreamAnalog
                {
                    Stream = new Guid(ReadStringField("Stream", 50)),
                    StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50)),
                    DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50)),
                    SourceStream = Guid.Empty,
                };

                if (!recordingHdr.AnalogStreams.ContainsKey(analogStream.Stream))
                {
                    recordingHdr.AnalogStreams.Add(analogStream.Stream, analogStream);
                    recordingHdr.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());

                    int numberOfChannels = ReadIntField("Entities", 50);

                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        int channelEntityID = ReadEntity(recordingHdr);
                        InfoChannel infoChannel = ReadChannel(recordingHdr);
                        recordingHdr.AnalogStreams[analogStream.Stream].Entities.Add(infoChannel);
                        recordingHdr.EntityMap[analogStream.Stream].Add(infoChannel.ID, channelEntityID);
                        recordingHdr.EntitySizes.Add(channelEntityID, (recordingHdr.Duration / infoChannel.Tick));
                    }
                }
            }

            _ = ReadIntField("EventStreams", 50);

            int numberOfSegmentStreams = ReadIntField("SegmentStreams", 50);

            for (int j = 0; j < numberOfSegmentStreams; j++)
            {
                InfoStreamSegment segStream = new InfoStreamSegment
                {
                    Stream = new Guid(ReadStringField("Stream", 50)),
                    StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50)),
                    DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50)),
                    SourceStream = Guid.Empty,
                };
                if (!recordingHdr.SegmentStreams.ContainsKey(segStream.Stream))
                {
                    recordingHdr.SegmentStreams.Add(segStream.Stream, segStream);
                    recordingHdr.EntityMap.Add(segStream.Stream, new Dictionary<int, int>());

                    int numberOfEntities = ReadIntField("Entities", 50);

                    for (int j2 = 0; j2 < numberOfEntities; j2++)
                    {
                        int segmentEntityID = ReadEntity(recordingHdr);
                        InfoSegment infoSegment = ReadSegment(recordingHdr);
                        recordingHdr.SegmentStreams[segStream.Stream].Entities.Add(infoSegment);
                        recordingHdr.EntityMap[segStream.Stream].Add(infoSegment.ID, segmentEntityID);
                        recordingHdr.EntitySizes.Add(segmentEntityID, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the time stamp stream.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <param name="stream">The stream.</param>
        private void ReadTimeStampStream(RecordingHeader recordingHdr, Guid stream)
        {
            InfoStreamTimeStamp tstampStream = new InfoStreamTimeStamp
            {
                Stream = stream,
                StreamType = enStreamType.TimeStamp,
                DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), ReadStringField(50)),
            };

            if (FileHdr.FileVersion > 13)
            {
                tstampStream.Label = ReadStringField(200);
            }
            else
            {
                tstampStream.Label = ReadStringField(50);
            }

            // The source stream field is 100 characters wide and must parse as a GUID.
            tstampStream.SourceStream = new Guid(ReadStringField(100));
            if (!recordingHdr.TimeStampStreams.ContainsKey(tstampStream.Stream))
            {
                recordingHdr.TimeStampStreams.Add(tstampStream.Stream, tstampStream);
                recordingHdr.EntityMap.Add(tstampStream.Stream, new Dictionary<int, int>());

                int numberOfChannels = ReadIntField("Entities", 50);

                for (int i = 0; i < numberOfChannels; i++)
                {
                    int channelEntityID = ReadEntity(recordingHdr);
                    InfoTimeStamp infoTimeStamp = ReadTimeStamp(recordingHdr);
                    recordingHdr.TimeStampStreams[tstampStream.Stream].Entities.Add(infoTimeStamp);
                    // EntityMap maps the per-stream ID to the file-wide entity ID. A duplicate ID
                    // within the stream throws ArgumentException.
                    recordingHdr.EntityMap[tstampStream.Stream].Add(infoTimeStamp.ID, channelEntityID);
                }
            }
        }

        /// <summary>
        /// Reads the segment stream.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <param name="stream">The stream.</param>
        private void ReadSegmentStream(RecordingHeader recordingHdr, Guid stream)
        {
            InfoStreamSegment segStream = new InfoStreamSegment
            {
                Stream = stream,
                StreamType = enStreamType.Segment,
                DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50)),
            };

            // Segment streams carry a label only from version 10.
            if (FileHdr.FileVersion > 9)
            {
                if (FileHdr.FileVersion > 13)
                {
                    segStream.Label = ReadStringField(200);
                }
                else
                {
                    segStream.Label = ReadStringField(50);
                }
            }

            segStream.SourceStream = new Guid(ReadStringField(100));

            if (!recordingHdr.SegmentStreams.ContainsKey(segStream.Stream))
            {
                recordingHdr.SegmentStreams.Add(segStream.Stream, segStream);
                recordingHdr.EntityMap.Add(segStream.Stream, new Dictionary<int, int>());


                int numberOfEntities = ReadIntField("Entities", 50);

                for (int j = 0; j < numberOfEntities; j++)
                {
                    int segmentEntityID = ReadEntity(recordingHdr);
                    InfoSegment infoSegment = ReadSegment(recordingHdr);
                    recordingHdr.SegmentStreams[segStream.Stream].Entities.Add(infoSegment);
                    recordingHdr.EntityMap[segStream.Stream].Add(infoSegment.ID, segmentEntityID);
                }
            }
        }

        /// <summary>
        /// Reads the event stream.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <param name="stream">The stream.</param>
        private void ReadEventStream(RecordingHeader recordingHdr, Guid stream)
        {
            InfoStreamEvent evtStream = new InfoStreamEvent
            {
                Stream = stream,
                StreamType = enStreamType.Event,
                DataSubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), ReadStringField(50)),
            };

            if (FileHdr.FileVersion > 13)
            {
                evtStream.Label = ReadStringField(200);
            }
            else
            {
                evtStream.Label = ReadStringField(50);
            }

            evtStream.SourceStream = new Guid(ReadStringField(100));
            if (!recordingHdr.EventStreams.ContainsKey(evtStream.Stream))
            {
                recordingHdr.EventStreams.Add(evtStream.Stream, evtStream);
                recordingHdr.EntityMap.Add(evtStream.Stream, new Dictionary<int, int>());

                int numberOfChannels = ReadIntField("Entities", 50);

                for (int i = 0; i < numberOfChannels; i++)
                {
                    int channelEntityID = ReadEntity(recordingHdr);
                    InfoEvent infoEvent = ReadEvent(recordingHdr);
                    recordingHdr.EventStreams[evtStream.Stream].Entities.Add(infoEvent);
                    recordingHdr.EntityMap[evtStream.Stream].Add(infoEvent.ID, channelEntityID);
                }
            }
        }

        /// <summary>
        /// Reads the analog stream.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <param name="stream">The stream.</param>
        private void ReadAnalogStream(RecordingHeader recordingHdr, Guid stream)
        {
            InfoStreamAnalog analogStream = new InfoStreamAnalog
            {
                Stream = stream,
                StreamType = enStreamType.Analog,
                DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50)),
            };

            // Analog streams carry a label only from version 10.
            if (FileHdr.FileVersion >= 10)
            {
                if (FileHdr.FileVersion > 13)
                {
                    analogStream.Label = ReadStringField(200);
                }
                else
                {
                    analogStream.Label = ReadStringField(50);
                }
            }

            analogStream.SourceStream = new Guid(ReadStringField(100));
            if (!recordingHdr.AnalogStreams.ContainsKey(analogStream.Stream))
            {
                recordingHdr.AnalogStreams.Add(analogStream.Stream, analogStream);
                recordingHdr.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());

                int numberOfChannels = ReadIntField("Entities", 50);

                for (int i = 0; i < numberOfChannels; i++)
                {
                    int channelEntityID = ReadEntity(recordingHdr);
                    InfoChannel infoChannel = ReadChannel(recordingHdr);
                    recordingHdr.AnalogStreams[analogStream.Stream].Entities.Add(infoChannel);
                    recordingHdr.EntityMap[analogStream.Stream].Add(infoChannel.ID, channelEntityID);
                }
            }
        }

        /// <summary>
        /// Reads the frame stream.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <param name="stream">The stream.</param>
        private void ReadFrameStream(RecordingHeader recordingHdr, Guid stream)
        {
            InfoStreamFrame frameStream = new InfoStreamFrame
            {
                Stream = stream,
                StreamType = enStreamType.Frame,
                DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50)),
            };


            if (FileHdr.FileVersion > 13)
            {
                frameStream.Label = ReadStringField(200);
            }
            else
            {
                frameStream.Label = ReadStringField(50);
            }

            frameStream.SourceStream = new Guid(ReadStringField(100));
            if (!recordingHdr.FrameStreams.ContainsKey(frameStream.Stream))
            {
                recordingHdr.FrameStreams.Add(frameStream.Stream, frameStream);
                recordingHdr.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());

                int numberOfChannels = ReadIntField("Entities", 50);

                for (int i = 0; i < numberOfChannels; i++)
                {
                    int channelEntityID = ReadEntity(recordingHdr);
                    InfoFrame infoFrame = ReadFrame(recordingHdr);
                    recordingHdr.FrameStreams[frameStream.Stream].Entities.Add(infoFrame);
                    recordingHdr.EntityMap[frameStream.Stream].Add(infoFrame.ID, channelEntityID);
                }
            }
        }

        /// <summary>
        /// Reads the frame stream entity.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>Returns the frame stream entitiy</returns>
        private InfoFrame ReadFrame(RecordingHeader recordingHdr)
        {
            InfoFrame channel = new InfoFrame();

            // The reference frame is read first; its Height maps the pre-11 conversion factors to
            // columns and rows below.
            int left = ReadIntField(50);
            int top = ReadIntField(50);
            int right = ReadIntField(50);
            int bottom = ReadIntField(50);
            channel.ReferenceFrame = new Frame(left, top, right, bottom);

            channel.ID = ReadIntField(50);

            if (FileHdr.FileVersion >= 8)
            {
                channel.GroupID = ReadIntField(50);
            }

            if (FileHdr.FileVersion > 13)
            {
                channel.Label = ReadStringField(200);
            }
            else
            {
                channel.Label = ReadStringField(50);
            }

            int frameLeft = ReadIntField(50);
            int frameTop = ReadIntField(50);
            int frameRight = ReadIntField(50);
            int frameBottom = ReadIntField(50);
            channel.Frame = new Frame(frameLeft, frameTop, frameRight, frameBottom);

            channel.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
            channel.ADZero = ReadIntField(50);
            if (FileHdr.FileVersion >= 12)
            {
                channel.ADCBits = ReadIntField(50);
            }

            if (FileHdr.FileVersion >= 7)
            {
                enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int exponent = ReadIntField(50);
                channel.Unit = new Unit(unit, exponent);
            }

            // The count field is present in every version but drives the loop only before version
            // 11.
            int sensorConversionFactorCount = ReadIntField("ConversionFactors", 50);
            if (FileHdr.FileVersion > 10)
            {
                // From version 11 all factors come as one length-prefixed string of
                // space-separated integers, one per sensor of Frame.
                string[] conversionFactors = ReadString().Split(' ');
                int j = 0;
                for (int i = channel.Frame.Left; i <= channel.Frame.Right; i++)
                {
                    for (int j2 = channel.Frame.Top; j2 <= channel.Frame.Bottom; j2++)
                    {
                        // Factors are assigned column by column, each column over all its rows,
                        // inclusive on both ends. Frame (1, 1, 2, 3) takes six values: (1,1),
                        // (1,2), (1,3), (2,1), (2,2), (2,3). Fewer values than sensors throws
                        // IndexOutOfRangeException.
                        channel.SetSensorConversionFactor(i, j2, long.Parse(conversionFactors[j]));
                        j++;
                    }
                }
            }
            else
            {
                // Before version 11 each factor is its own 20-character field; before version 7
                // two further fields precede each factor and are discarded.
                for (int i = 0; i < sensorConversionFactorCount; i++)
                {
                    if (FileHdr.FileVersion < 7)
                    {
                        _ = ReadIntField(20);
                        _ = ReadIntField(20);
                    }

                    long conversionFactor = ReadIntField(20);

                    // Entry i maps to 1-based column i / Height + 1 and row i % Height + 1. With
                    // Height 4, i = 6 gives column 2, row 3.
                    int column = i / channel.ReferenceFrame.Height;
                    int row = i % channel.ReferenceFrame.Height;

                    channel.SetSensorConversionFactor(column + 1, row + 1, conversionFactor);
                }
            }

            channel.Tick = ReadLongField(50);
            channel.HighPassFilterType = ReadStringField(50);
            channel.HighPassFilterOrder = ReadIntField(50);
            channel.HighPassFilterCutOffFrequency = ReadDecimalField(50);

            channel.LowPassFilterType = ReadStringField(50);
            channel.LowPassFilterOrder = ReadIntField(50);
            channel.LowPassFilterCutOffFrequency = ReadDecimalField(50);
            return channel;
        }

        /// <summary>
        /// Reads the channel.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>
        /// Returns channel
        /// </returns>
        private InfoChannel ReadChannel(RecordingHeader recordingHdr)
        {
            InfoChannel channel = new InfoChannel();

            channel.ID = ReadIntField(50);

            if (FileHdr.FileVersion >= 8)
            {
                channel.GroupID = ReadIntField(50);
            }

            if (FileHdr.FileVersion > 13)
            {
                channel.Label = ReadStringField(200);
            }
            else
            {
                channel.Label = ReadStringField(50);
            }

            channel.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
            channel.ADZero = ReadIntField(50);
            if (FileHdr.FileVersion >= 12)
            {
                channel.ADCBits = ReadIntField(50);
            }
            if (FileHdr.FileVersion >= 7)
            {
                enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int exponent = ReadIntField(50);
                channel.Unit = new Unit(unit, exponent);
            }

            channel.ConversionFactor = ReadLongField(50);
            // Channels carry an electrode group only above version 15.
            if (FileHdr.FileVersion > 15)
            {
                channel.ElectrodeGroup = ReadIntField(20);
            }
            channel.Tick = ReadLongField(50);
            channel.HighPassFilterType = ReadStringField(50);
            channel.HighPassFilterOrder = ReadIntField(50);
            channel.HighPassFilterCutOffFrequency = ReadDecimalField(50);

            channel.LowPassFilterType = ReadStringField(50);
            channel.LowPassFilterOrder = ReadIntField(50);
            channel.LowPassFilterCutOffFrequency = ReadDecimalField(50);
            return channel;
        }

        /// <summary>
        /// Reads the event.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>Returns the info event</returns>
        private InfoEvent ReadEvent(RecordingHeader recordingHdr)
        {
            InfoEvent evt = new InfoEvent
            {
                ID = ReadIntField(50),
                GroupID = ReadIntField(50)
            };

            if (FileHdr.FileVersion > 13)
            {
                evt.Label = ReadStringField(200);
            }
            else
            {
                evt.Label = ReadStringField(50);
            }

            evt.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));

            // Source channels use the full channel layout and are keyed by channel ID; a duplicate
            // ID throws ArgumentException.
            int numberOfSourceChannels = ReadIntField("SourceChannels", 50);

            for (int j = 0; j < numberOfSourceChannels; j++)
            {
                InfoChannel scr = ReadChannel(recordingHdr);
                evt.SourceChannels.Add(scr.ID, scr);
            }

            return evt;
        }

        /// <summary>
        /// Reads the time stamp.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>Returns the time stamp</returns>
        private InfoTimeStamp ReadTimeStamp(RecordingHeader recordingHdr)
        {
            InfoTimeStamp ts = new InfoTimeStamp
            {
                ID = ReadIntField(50),
                GroupID = ReadIntField(50)
            };

            if (FileHdr.FileVersion > 13)
            {
                ts.Label = ReadStringField(200);
            }
            else
            {
                ts.Label = ReadStringField(50);
            }

            ts.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
            ts.Unit.Exponent = ReadIntField(50);

            int numberOfSourceChannels = ReadIntField("SourceChannels", 50);

            for (int j = 0; j < numberOfSourceChannels; j++)
            {
                InfoChannel scr = ReadChannel(recordingHdr);
                ts.SourceChannels.Add(scr.ID, scr);
            }

            return ts;
        }

        /// <summary>
        /// Reads the segment.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>Returns the info segment information</returns>
        private InfoSegment ReadSegment(RecordingHeader recordingHdr)
        {
            InfoSegment segment = new InfoSegment();
            // Segment IDs are stored only from version 7, and group IDs only above version 7.
            if (FileHdr.FileVersion >= 7)
            {
                segment.ID = ReadIntField(50);
            }


            if (FileHdr.FileVersion > 7)
            {
                segment.GroupID = ReadIntField(50);
            }

            segment.SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), ReadStringField(50));
            if (FileHdr.FileVersion > 13)
            {
                segment.Label = ReadStringField(200);
            }
            else
            {
                segment.Label = ReadStringField(50);
            }

            segment.PreInterval = ReadIntField(50);
            segment.PostInterval = ReadIntField(50);

            int numberOfSourceChannels = ReadIntField("SourceChannels", 50);

            for (int j = 0; j < numberOfSourceChannels; j++)
            {
                InfoChannel scr = ReadChannel(recordingHdr);
                segment.SourceChannels.Add(scr.ID, scr);
            }

            if (FileHdr.FileVersion < 7)
            {
                List<int> channelIDList = new List<int>(segment.SourceChannels.Keys);
                // Before version 7 the segment takes the ID of the first key in SourceChannels. At
                // least one source channel is required, otherwise ArgumentOutOfRangeException is
                // thrown.
                segment.ID = segment.SourceChannels[channelIDList[0]].ID;
            }

            return segment;
        }

        /// <summary>
        /// Reads the file entity sizes.
        /// </summary>
        /// <param name="recHdr">The recording header.</param>
        /// <param name="pos">Position of entity sizes in the file.</param>
        private void ReadEntitiySizes(RecordingHeader recHdr, long pos)
        {
            // -1 means the recording has no entity size table.
            if (pos == -1)
            {
                return;
            }
            // Called in the middle of a recording header, so the position is saved and restored
            // for the header to continue.
            long current = file.BaseStream.Position;

            _ = file.BaseStream.Seek(pos, SeekOrigin.Begin);

            int numberEntities = ReadIntField("EntitySizes", 50);

            for (int i = 0; i < numberEntities; i++)
            {
                int id = ReadIntField("Entity", 50);
                long size = ReadLongField("Size", 50);
                // An entity listed twice throws ArgumentException.
                recHdr.EntitySizes.Add(id, size);
            }

            _ = file.BaseStream.Seek(current, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the file entities.
        /// </summary>
        /// <param name="recHdr">The recording header.</param>
        /// <param name="pos">Position of entity position in the file.</param>
        private void ReadEntitiesPositions(RecordingHeader recHdr, long pos)
        {
            if (pos == -1)
            {
                return;
            }

            long current = file.BaseStream.Position;
            _ = file.BaseStream.Seek(pos, SeekOrigin.Begin);

            int numberEntityIndices;

            // The index is labelled EntityIndex from version 7 and StreamIDIndex before.
            if (FileHdr.FileVersion > 6)
            {
                numberEntityIndices = ReadIntField("EntityIndex", 50);
            }
            else
            {
                numberEntityIndices = ReadIntField("StreamIDIndex", 50);
            }

            // The count is of longs, checked at 8 bytes each. Six longs need 48 bytes and give 3
            // rows.
            int numberOfTimestamps = CheckSize(ReadIntField(50), sizeof(long));

            if (numberOfTimestamps > 0)
            {
                int numberOfRawDataBytes = numberOfTimestamps * sizeof(long);
                byte[] tmpTimeStamps = file.ReadBytes(numberOfRawDataBytes);

                long[] indexData = new long[numberOfTimestamps];
                Buffer.BlockCopy(tmpTimeStamps, 0, indexData, 0, numberOfRawDataBytes);

                // The value read into numberEntityIndices is the Index key, one table per entity,
                // and a repeated key throws ArgumentException. The long count must be even: the
                // longs pair up as (time stamp, position) rows, so [0, p0, 1000, p1] becomes rows
                // (0, p0) and (1000, p1).
                recHdr.Index.Add(numberEntityIndices, new long[numberOfTimestamps / 2, 2]);
                int i1 = 0;
                int i2 = 0;

                recHdr.Index[numberEntityIndices][i1, i2] = indexData[0];

                // An even i starts a new row at column 0; an odd i fills column 1 of the current
                // row.
                for (int i = 1; i < indexData.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        i1++;
                        i2 = 0;
                    }
                    else
                    {
                        i2 = 1;
                    }

                    recHdr.Index[numberEntityIndices][i1, i2] = indexData[i];
                }
            }

            _ = file.BaseStream.Seek(current, SeekOrigin.Begin);
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Reads the entity.
        /// </summary>
        /// <param name="recordingHdr">The recording header.</param>
        /// <returns>Returns the entity</returns>
        private int ReadEntity(RecordingHeader recordingHdr)
        {
            int entityID = -1;
            // The entity field is labelled Entity from version 7 and StreamID before.
            if (FileHdr.FileVersion > 6)
            {
                entityID = ReadIntField("Entity", 50);
            }
            else
            {
                entityID = ReadIntField("StreamID", 50);
            }
            long fPosFirstEntityChunk = ReadLongField(50);
            // A duplicate entity ID throws ArgumentException.
            recordingHdr.FPosFirstEntityChunk.Add(entityID, fPosFirstEntityChunk);
            long fPosEntityIndex = ReadLongField(50);
            // Reading the index seeks away and back, so the caller continues right after this
            // field.
            ReadEntitiesPositions(recordingHdr, fPosEntityIndex);

            return entityID;
        }

        /// <summary>
        /// Reads the double from file.
        /// </summary>
        /// <param name="fieldSize">Size of the double field.</param>
        /// <returns>
        /// double value from file
        /// </returns>
        private double ReadDoubleField(int fieldSize)
        {
            // A field is "name=value" padded to a fixed width. Without '=' the default is
            // returned, and a value that itself contains '=' keeps only its first part.
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                // double.Parse uses the thread's current culture, whereas ReadDecimalField uses
                // en-US.
                return double.Parse(fields[1]);
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Reads the decimal from file.
        /// </summary>
        /// <param name="fieldSize">Size of the decimal field.</param>
        /// <returns>
        /// decimal value from file
        /// </returns>
        private decimal ReadDecimalField(int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                // The en-US culture makes '.' the decimal separator regardless of the machine's
                // culture.
                return decimal.Parse(fields[1], culture);
            }
            else
            {
                return 0;
            }
        }

        private string ReadString()
        {
            // This field is length-prefixed: a labelled FieldSize, then that many characters read
            // as-is without splitting at '='.
            int requestedSize = CheckSize(ReadIntField("FieldSize", 50), 1);
            return GetField(requestedSize);
        }

        /// <summary>
        /// Reads the string from file.
        /// </summary>
        /// <param name="fieldSize">Size of the string field.</param>
        /// <returns>
        /// string value from file
        /// </returns>
        private string ReadStringField(int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                return fields[1];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the integer from file.
        /// </summary>
        /// <param name="fieldSize">Size of the integer field.</param>
        /// <returns>
        /// integer value from file
        /// </returns>
        private int ReadIntField(int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                // A non-numeric value after '=' throws FormatException.
                return int.Parse(fields[1]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the 64-bit integer from file.
        /// </summary>
        /// <param name="fieldSize">Size of the long field.</param>
        /// <returns>
        /// 64-integer value from file
        /// </returns>
        private long ReadLongField(int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                return long.Parse(fields[1]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the double from file.
        /// </summary>
        /// <param name="fieldName">Name of double field with double value.</param>
        /// <param name="fieldSize">Size of the double field.</param>
        /// <returns>
        /// double value from file
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Can not find  + fieldName</exception>
        private double ReadDoubleField(string fieldName, int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                // The labelled readers consume the field even when the name does not match, then
                // throw ExcFileIO. The name is compared after removing eol.
                if (fields[0].Replace(eol, "") == fieldName)
                {
                    return double.Parse(fields[1]);
                }
            }
            throw new ExcFileIO("Wrong File Format. Can not find " + fieldName);
        }

        /// <summary>
        /// Reads the string from file.
        /// </summary>
        /// <param name="fieldName">Name of the string field with string value.</param>
        /// <param name="fieldSize">Size of the string field.</param>
        /// <returns>
        /// string value from file
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Can not find  + fieldName</exception>
        private string ReadStringField(string fieldName, int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                if (fields[0].Replace(eol, "") == fieldName)
                {
                    return fields[1];
                }
            }
            throw new ExcFileIO("Wrong File Format. Can not find " + fieldName);
        }

        /// <summary>
        /// Reads the integer from file.
        /// </summary>
        /// <param name="fieldName">Name of the integer field with integer value.</param>
        /// <param name="fieldSize">Size of the integer field.</param>
        /// <returns>
        /// integer value from file
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Can not find  + fieldName</exception>
        private int ReadIntField(string fieldName, int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                if (fields[0].Replace(eol, "") == fieldName)
                {
                    return int.Parse(fields[1]);
                }
            }
            throw new ExcFileIO("Wrong File Format. Can not find " + fieldName);
        }

        /// <summary>
        /// Reads the long integer from file.
        /// </summary>
        /// <param name="fieldName">Name of the long integer field with long integer value.</param>
        /// <param name="fieldSize">Size of the long field.</param>
        /// <returns>
        /// long integer value from file
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Can not find  + fieldName</exception>
        private long ReadLongField(string fieldName, int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                if (fields[0].Replace(eol, "") == fieldName)
                {
                    return long.Parse(fields[1]);
                }
            }
            throw new ExcFileIO("Wrong File Format. Can not find " + fieldName);
        }

        /// <summary>
        /// Reads the decimal from file.
        /// </summary>
        /// <param name="fieldName">Name of decimal field with decimal value.</param>
        /// <param name="fieldSize">Size of the decimal field.</param>
        /// <returns>
        /// decimal value from file
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Can not find  + fieldName</exception>
        private decimal ReadDecimalField(string fieldName, int fieldSize)
        {
            string[] fields = GetFields(fieldSize);
            if (fields.Length > 1)
            {
                if (fields[0].Replace(eol, "") == fieldName)
                {
                    return decimal.Parse(fields[1], culture);
                }
            }
            throw new ExcFileIO("Wrong File Format. Can not find " + fieldName);
        }

        /// <summary>
        /// Gets the fields from file and split it at '='.
        /// </summary>
        /// <param name="requestedSize">Size of the requested field.</param>
        /// <returns>
        /// a list of string containing field name and value as content.
        /// </returns>
        private string[] GetFields(int requestedSize)
        {
            // Fields have a fixed width in characters. Near the end of the file ReadChars returns
            // fewer characters.
            string stringReadFromFile = new string(file.ReadChars(requestedSize));
            return (from f in stringReadFromFile.Split('=') select f.Trim()).ToArray();
        }

        private string GetField(int requestedSize)
        {
            return new string(file.ReadChars(requestedSize));
        }

        /// <summary>
        /// Checks that a count read from file fits into the remaining part of the file.
        /// </summary>
        /// <param name="count">Number of elements read from file.</param>
        /// <param name="elementSize">Size of one element in bytes.</param>
        /// <returns>
        /// the count
        /// </returns>
        /// <exception cref="ExcFileIO">Wrong File Format. Invalid size + count</exception>
        private int CheckSize(int count, int elementSize)
        {
            long remaining = file.BaseStream.Length - file.BaseStream.Position;
            // The product is computed in long so that large counts cannot overflow int. A count of
            // 2000000000 with 12-byte elements still compares correctly.
            if (count < 0 || (long)count * elementSize > remaining)
            {
                throw new ExcFileIO("Wrong File Format. Invalid size " + count.ToString());
            }
            return count;
        }

        #endregion
    }
}
