/*
 * Event data for a change to a stream's settings: the new settings, the action taken and the out
 * port involved. ChannelChangedActionInfo is left unset by the constructor.
 */
using NorneMex.Core.Streams;
using System;

namespace NorneMex.Core.Ports
{
    public class StreamSettingsChangedEventArgs : EventArgs
    {
        public StreamSettings StreamSettings { get; private set; }

        public EnStreamSettingsChangedAction ChangedAction { get; private set; }

        public ChannelChangedActionInfo ChannelChangedActionInfo { get; set; }

        public DataOutPort SourcePort { get; set; }

        public StreamSettingsChangedEventArgs(StreamSettings settings, DataOutPort sourcePort, EnStreamSettingsChangedAction a)
        {
            this.StreamSettings = settings;
            this.ChangedAction = a;
            this.SourcePort = sourcePort;
        }

        /// <summary>
        /// Gets the stream settings and source port as a string for easier debugging
        /// </summary>
        /// <returns>Event data as string</returns>
        public string ToDebugString()
        {
            // Both StreamSettings and SourcePort are dereferenced, so this throws if either is
            // null; SourcePort can be reassigned after construction.
            return string.Format("Streamsettings: {0}, source port: {1}", this.StreamSettings.ToDebugString(), this.SourcePort.ID.ToDebugString());
        }
    }
}
