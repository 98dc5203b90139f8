/*
 * Event data for a message from a sync port; the constructor sets only the source port and action,
 * and the name, file name and time fields are filled in by assignment.
 */
using System;

namespace NorneMex.Core.Ports
{
    public class SyncMessageEventArgs : EventArgs
    {
        public SyncPort SourcePort { get; set; }

        public EnSyncMessageAction SyncMessageAction { get; set; }

        public string MessageName { get; set; }

        public string Filename { get; set; }

        public long TimeRelative { get; set; }

        public int TimeCode { get; set; }

        public SyncMessageEventArgs(SyncPort sourcePort, EnSyncMessageAction syncMessageAction)
        {
            SourcePort = sourcePort;
            SyncMessageAction = syncMessageAction;
        }
    }
}
