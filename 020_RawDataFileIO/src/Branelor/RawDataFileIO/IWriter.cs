/*
 * Declares the writing side of a raw data file. Open and Close bracket the file, and the header
 * methods write file and recording headers. The Write methods add data for a stream Guid and id at
 * a time stamp. FinishRecording takes the recording's duration.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Writes recordings (header, then data of the streams) to a raw data file.
    /// </summary>
    public interface IWriter
    {
        void Open(string fileName);
        void Close();
        void WriteFileHdr(FileHeader hdr);
        void WriteRecordingHdr(RecordingHeader hdr);
        void FinishRecording(long duration);
        void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;
        void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;
        /// <summary>
        /// Segment data is a dictionary of arrays keyed by int, plus a tag.
        /// </summary>
        void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize, int tag) where T : struct;
        void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct;
        /// <summary>
        /// Takes a from and to range and an array of TimeStamp, instead of the single timeStamp the
        /// other Write methods take.
        /// </summary>
        void WriteTimeStamp(Guid stream, int id, long from, long to, TimeStamp[] data);
    }
}
