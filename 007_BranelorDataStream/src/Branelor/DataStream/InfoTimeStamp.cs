/*
 * Describes one time-stamp entry: a label, a unit that defaults to type s with exponent -6, and
 * source channels keyed by ID. Copy gives the target its own Unit and InfoChannel instances built
 * from the source. Write and Read use an element named after name with a Version attribute, scalar
 * child elements, and a SourceChannels element whose Count says how many InfoChannel elements
 * follow. Read stops on its own end tag, which lets a caller such as InfoStreamTimeStamp.Read call
 * it repeatedly for consecutive items.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class InfoTimeStamp : InfoBase
    {
        public Unit Unit { get; set; }

        /// <summary>
        /// Read keys each channel by its ID, so two channels with the same ID make Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        
        public InfoTimeStamp()
        {
            this.writeVersion = 1;
            this.name = "InfoTimeStamp";
            this.Label = "";
            // Read sets Exponent and Type on this existing Unit instead of creating one, so the
            // Unit must exist before Read runs.
            this.Unit = new Unit(enUnit.s, -6);
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }

        /// <summary>
        /// Casts the argument, so any InfoBase that is not an InfoTimeStamp causes an
        /// InvalidCastException.
        /// </summary>
        override public void Copy(InfoBase info)
        {
            InfoTimeStamp stamp = (InfoTimeStamp)info;
            base.Copy(stamp);
            this.Label = stamp.Label;
            // A new Unit is created, so changing one copy's unit later does not affect the other.
            this.Unit = new Unit(stamp.Unit.Type, stamp.Unit.Exponent);
            this.SourceChannels.Clear();
            foreach (int id in stamp.SourceChannels.Keys)
            {
                // Each channel gets its own instance, filled through InfoChannel.Copy, under the
                // same key.
                InfoChannel channel = new InfoChannel();
                channel.Copy(stamp.SourceChannels[id]);
                this.SourceChannels.Add(id, channel);
            }
        }

        /// <summary>
        /// Parameterless overload that returns a new entry filled through Copy(InfoBase).
        /// InfoStreamTimeStamp.Copy uses it for each entity.
        /// </summary>
        public InfoTimeStamp Copy()
        {
            InfoTimeStamp info = new InfoTimeStamp();
            info.Copy(this);
            return info;
        }

        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            // Read matches child elements by name, so the order of UnitExponent and UnitType here
            // does not matter when loading.
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteStartElement("SourceChannels");
            // Read uses Count to decide how many InfoChannel elements to consume.
            writer.WriteAttributeString("Count", this.SourceChannels.Count.ToString());
            foreach (InfoChannel channel in this.SourceChannels.Values)
            {
                channel.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(System.Xml.XmlReader reader)
        {
            reader.Read();
            // The return value is unused; the call skips whitespace onto the next content node,
            // which matters when this is called for several items in a row.
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string temp = reader.GetAttribute("Version");
                if (null != temp)
                {
                    int version = int.Parse(temp);
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            while (reader.Read())
            {
                // Leaving the reader on this end tag means the caller's next Read call starts
                // after this item.
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                    {
                        this.ID = int.Parse(reader.ReadString());
                    }
                    else if ("GroupID" == reader.Name)
                    {
                        this.GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        this.Label = reader.ReadString();
                    }
                    else if ("UnitExponent" == reader.Name)
                    {
                        // The values are written into the existing Unit object.
                        this.Unit.Exponent = int.Parse(reader.ReadString());
                    }
                    else if ("UnitType" == reader.Name)
                    {
                        this.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    }
                    else if ("SourceChannels" == reader.Name)
                    {
                        // Channels are cleared only here. A SourceChannels element written with
                        // Count 0 is empty and skipped by the IsEmptyElement test, so channels
                        // already in this object remain.
                        this.SourceChannels.Clear();
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            InfoChannel channel = new InfoChannel();
                            channel.Read(reader);
                            // A duplicate channel ID throws ArgumentException from Dictionary.Add.
                            this.SourceChannels.Add(channel.ID, channel);
                        }
                    }
                }
            }
        }
    }
}
