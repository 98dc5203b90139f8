using System;
using System.Xml.Serialization;
using YAXLib;

namespace Branelor.DataInterface
{
    public class ReRecordingInfo
    {
        public string ExplorerName { get; set; }

        public string ExplorerDisplayName { get; set; }

        public string OriginalFileName { get; set; }

        /// <summary>
        /// Format "O" is the round-trip pattern, which keeps full tick precision and the time zone
        /// designator when the value is written out and read back.
        /// </summary>
        [YAXFormat("O")]
        public DateTime OriginalStartTime { get; set; }

        // Indicates if the recorded signals are spreaded over several files (one for each selected buffer) or they are all written to a single data file.
        public bool AllInOneFile { get; set; }

        // The Start time of the Data Recorder file
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStart { get; set; }
        // The Stop time of the Data Recorder file
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStop { get; set; }
        // The timestamp of the first sample stored in the data file(s).
        public long FirstTimeStamp { get; set; }

        public long TimeOffsetFirstRecordedData { get; set; }
        public long ExplorerStartTime { get; set; }
        public long ExplorerStopTime { get; set; }
        public long TriggerStart { get; set; }
        public long TriggerStop { get; set; }
        public long TimeOffsetLastRecordedData { get; set; }
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Copies member by member. All members are value types or strings, so the copy shares
        /// nothing that could be mutated. A property added to the class must also be added here, or
        /// the copy gets that property's default value.
        /// </summary>
        public ReRecordingInfo Copy()
        {
            ReRecordingInfo copy = new ReRecordingInfo
            {
                AllInOneFile = AllInOneFile,
                ExplorerName = this.ExplorerName,
                ExplorerDisplayName = this.ExplorerDisplayName,
                OriginalFileName = this.OriginalFileName,
                OriginalStartTime = this.OriginalStartTime,
                DateTimeRecorderStart = this.DateTimeRecorderStart,
                DateTimeRecorderStop = this.DateTimeRecorderStop,
                FirstTimeStamp = this.FirstTimeStamp,
                TimeOffsetFirstRecordedData = this.TimeOffsetFirstRecordedData,
                ExplorerStartTime = this.ExplorerStartTime,
                ExplorerStopTime = this.ExplorerStopTime,
                TriggerStart = this.TriggerStart,
                TriggerStop = this.TriggerStop,
                TimeOffsetLastRecordedData = this.TimeOffsetLastRecordedData,
                SoftwareVersion = this.SoftwareVersion
            };
            return copy;
        }
    }
}
