/*
 * Declares the reading side of a raw data file. It covers opening and closing, header access,
 * positioning, sequential reads and whole-range queries. The ReadNext methods take no recording
 * argument, so they work from reader state rather than a recording parameter. The
 * SetReaderPosition overloads are the positioning members that take one. The Get methods take the
 * recording explicitly and return their results in one call.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Reads the recordings of a raw data file: headers, reading positions and the data of the streams.
    /// </summary>
    public interface IRawDataReader
    {
        FileHeader FileHdr { get; }
        Dictionary<int, RecordingHeader> RecordingHdr { get; }
        List<int> Recordings { get; }

        void FileOpen(string fileName);
        void FileClose();
        InfoFile GetFileInfo(string fileName);

        /// <summary>
        /// Four overloads cover each combination of an optional id and an optional time stamp. The
        /// bool result reports whether positioning succeeded.
        /// </summary>
        bool SetReaderPosition(int recording, Guid stream, int id);
        bool SetReaderPosition(int recording, Guid stream);
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp);
        bool SetReaderPosition(int recording, Guid stream, long timeStamp);

        /// <summary>
        /// Each ReadNext method names the item it wants by stream and id. The value type T is
        /// supplied together with an explicit typeSize rather than derived from T.
        /// </summary>
        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct;
        DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct;
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct;
        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;
        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);

        /// <summary>
        /// Each optional from and to pair narrows the query to a time range. Without the pair, the
        /// method covers the whole recording for that stream and id.
        /// </summary>
        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct;
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID);
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to);
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct;
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct;
        /// <summary>
        /// frameChannelIndex picks one channel inside the frame that frameID selects.
        /// </summary>
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct;
    }
}
