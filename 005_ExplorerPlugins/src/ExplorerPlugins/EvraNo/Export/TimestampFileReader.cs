using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Reads time stamps and segment time stamps of the first recording of an open file, entity by entity.
    /// </summary>
    internal class TimestampFileReader : ITimestampReader {
        private readonly Reader reader;
        private readonly int recording;

        public TimestampFileReader(Reader reader) {
            this.reader = reader;
            // Only the first recording of the file is read.
            recording = reader.RecordingHdr.Keys.First();
        }

        public void SetReaderToStart(StreamEntityID entity) {
            reader.SetReaderPosition(recording, entity.Stream, entity.ID);
        }

        /// <summary>
        /// Reads the next block of time stamps; none when the entity is read to the end.
        /// </summary>
        public ResultTuple TryReadNextTimeStamps(StreamEntityID entity, out IEnumerable<long> timestamps) {
            DataTimeStamp data = reader.ReadNextTimeStamp(entity.Stream, entity.ID);
            // A null block means the entity is exhausted. It is returned as no time stamps, which
            // TimeStampStreamJob treats as end of stream.
            timestamps = data == null ? Enumerable.Empty<long>() : data.TimeStamps.Select(x => x.Timestamp).ToList();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Reads the time stamp of the next segment; <see cref="ReaderJob.NoTimestamp"/> when the entity is read to the end.
        /// </summary>
        public ResultTuple TryReadNextSegmentTimestamp(StreamEntityID entity, out long timestamp) {
            DataSegment<int> segment = reader.ReadNextSegment<int>(entity.Stream, entity.ID, sizeof(int));
            // A null segment becomes the NoTimestamp sentinel. Only the segment's time stamp is
            // used.
            timestamp = segment == null ? ReaderJob.NoTimestamp : segment.TimeStamp;
            return ResultTuple.CreateOkTuple();
        }
    }
}
