using Branelor.DataStream;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Holds the events read for one stream of a file.
    /// </summary>
    public class EventBundle
    {
        /// <summary>
        /// <see cref="InfoStreamEvent"/> of the EpyFile
        /// </summary>
        public InfoStreamEvent StreamInfo { get; }

        /// <summary>
        /// <see cref="InfoStreamEvent.RecordingID"/> of the EpyFile
        /// </summary>
        public int RecordingID { get; }

        /// <summary>
        /// List of <see cref="DataEvent{#}"/>(s) and <see cref="DataSweepEvent{#}"/> (s) grouped by Key(RecordingID);
        /// If a key is -1, this event does not belong to a recording
        /// </summary>
        public Dictionary<int, List<DataEvent<int>>> Events { get; }

        /// <summary>
        /// return structure for data from the file
        /// </summary>
        /// <param name="streamInfo"></param>
        /// <param name="recordingID"></param>
        /// <param name="events"></param>
        public EventBundle(InfoStreamEvent streamInfo, int recordingID, Dictionary<int, List<DataEvent<int>>> events)
        {
            // Events is stored as passed, so later changes by the caller show through this bundle.
            StreamInfo = streamInfo;
            RecordingID = recordingID;
            Events = events;
        }
    }
    
}
