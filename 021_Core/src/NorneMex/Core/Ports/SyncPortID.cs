/*
 * Identifies a sync port by name, owning instrument, port type and channel type. The owning
 * instrument is excluded from YAXLib serialization and can only be set through the full
 * constructor.
 */
using NorneMex.Core.Instruments.Contracts;
using YAXLib;

namespace NorneMex.Core.Ports
{
    public class SyncPortID
    {
        public string Name { get; set; }

        [YAXDontSerialize]
        public ISolnenorSuiteInstrument ParentInstrument { get; private set; }

        public SyncPort.EnSyncPortType SyncPortType { get; set; }
        public SyncPort.EnSyncChannelType SyncChannelType { get; set; }

        /// <summary>
        /// Leaves ParentInstrument null and both types at their zero values, VideoCommand and
        /// Unknown.
        /// </summary>
        public SyncPortID() { }
        public SyncPortID(ISolnenorSuiteInstrument instr, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            ParentInstrument = instr;
            SyncChannelType = syncChannelType;
            SyncPortType = syncPortType;
        }
    }
}
