/*
 * Holds the sync port that owns a sync channel; SetOwnPort sets it, and YAXLib serialization skips
 * it.
 */
namespace NorneMex.Core.Streams
{
    using Ports;

    using YAXLib;

    public class SyncChannelSettings
    {
        [YAXDontSerialize]
        public SyncPort OwnPort { get; private set; }

        public void SetOwnPort(SyncPort getSyncOutPort)
        {
            this.OwnPort = getSyncOutPort;
        }
    }
}
