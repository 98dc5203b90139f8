/*
 * Implements IWriter by having each method pass only its own label to Log, ignoring headers,
 * stream ids, timestamps and data arrays; FinishRecording alone adds its duration as a format
 * argument. Open, header writes and Close can be called in any order, since no state is kept.
 */
using System;
using Branelor.DataStream;
using System.Collections.Generic;

namespace Branelor.RawDataFileIO {
    public class DebugWriter : DataIO, IWriter {
        public void Open(string fileName) {
            Log("Open: " + fileName);
        }

        public void Close() {
            Log("Close");
        }

        public void WriteFileHdr(FileHeader hdr) {
            Log("WriteFileHdr");
        }

        public void WriteRecordingHdr(RecordingHeader hdr) {
            Log("WriteRecordingHdr");
        }

        public void FinishRecording(long duration) {
            Log("FinishRecording {0}", duration);
        }

        /// <summary>
        /// Labels itself WriteData, not WriteAnalog, in the log message.
        /// </summary>
        public void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct {
            Log("WriteData");
        }

        public void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T: struct {
            Log("WriteFrame");
        }

        public void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize, int tag) where T: struct {
            Log("WriteSegment");
        }

        public void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct {
            Log("WriteEvent");
        }

        public void WriteTimeStamp(Guid stream, int id, long from, long to, TimeStamp[] data) {
            Log("WriteTimeStamp");
        }

        /// <summary>
        /// The params array is empty, not null, when no extra arguments are given, so the null
        /// check holds for every call here.
        /// </summary>
        void Log(string message, params object[] args) {
            if (args != null) {
                string.Format("DebugWriter: " + message, args);
            }
        }
    }
}
