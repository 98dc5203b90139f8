/*
 * Holds a channel's numeric ID and text label, both serialized by YAXLib as attributes of a
 * Channel element; a fresh instance without arguments has ID -1 and an empty label.
 */
using CyriVan.ChannelSelectControl;

using System;

using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    public class ChannelIdentifier : IChannelIdentifier
    {
        [YAXAttributeFor("Channel")]
        public int ID { get; private set; }

        [YAXAttributeFor("Channel")]
        public string Label { get; private set; }

        public ChannelIdentifier()
        {
            this.ID = -1;
            this.Label = String.Empty;
        }

        public ChannelIdentifier(int id, string label)
        {
            this.ID = id;
            this.Label = label;
        }
    }
}
