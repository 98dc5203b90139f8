/*
 * Holds the fixed identity of one analog stream to explore: the Reader, data file path, stream
 * guid and recording header number, all set once by the constructor and exposed read-only. Derived
 * caches move the From/To window through its protected setters and must assign ChannelToEntityMap,
 * which MapChannelIdToEntityId reads to translate channel IDs.
 */
namespace ExplorerPlugins.Common.ExplorationCache {

    using System.Collections.Generic;
    using System.Diagnostics.Contracts;

    using Branelor.RawDataFileIO;

    using ExplorerPlugins.Common;
    using Branelor.DataStream;

    /// <summary>
    /// <see cref="ExplorationCache"/> base
    /// </summary>
    abstract public class ExplorationCache : IExplorationCache {
        // used to query recording time of the current data of all channels
        private long from;
        /// <summary>
        /// From and To both start at zero until a derived class sets them.
        /// </summary>
        private long to;

        private int recodingHeaderNumber;

        private System.Guid streamGuid;

        private Reader reader;

        private string dataFile;

        /// <summary>
        /// Maps channel ID to entity ID; it stays null until a derived constructor assigns it.
        /// </summary>
        protected Dictionary<int, int> ChannelToEntityMap;

        public long From {
            get { return this.from; }
            protected set { this.from = value; }
        }

        public long To {
            get { return this.to; }
            protected set { this.to = value; }
        }

        public int RecordingHeaderNumber {
            get { return this.recodingHeaderNumber; }
        }

        public System.Guid StreamGuid {
            get { return this.streamGuid; }
        }

        public Reader Reader {
            get { return this.reader; }
        }

        public string DataFile {
            get { return this.dataFile; }
        }

        /// <summary>
        /// Returns null rather than throwing for a channel ID the map lacks.
        /// </summary>
        public int? MapChannelIdToEntityId(int channelID) {
            return ChannelToEntityMap.ContainsKey(channelID) ? ChannelToEntityMap[channelID] : (int?)null;
        }

        public ExplorationCache(Reader reader, string dataFile, System.Guid streamGuid, int recordingHeaderNumber) {
            this.reader = reader;
            this.dataFile = dataFile;
            this.streamGuid = streamGuid;
            this.recodingHeaderNumber = recordingHeaderNumber;
        }
    }
   
}
