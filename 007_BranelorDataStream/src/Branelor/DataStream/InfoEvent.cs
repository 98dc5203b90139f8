/*
 * Holds the description of an event stream, meaning its raw sample type and the channels it draws
 * from, and supports deep copying and XML round-tripping. Write emits ID, GroupID, Label,
 * RawDataType and a SourceChannels block. That block's Count attribute tells Read how many nested
 * channel records to hand to InfoChannel.Read. Read moves through the reader until it reaches this
 * object's end element, filling each field when a matching child element appears, so the order of
 * child elements does not matter.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoEvent : InfoBase
    {
        private enRawDataType rawDataType;
        /// <summary>
        /// Setting the type also recomputes RawDataBytes through GetTypeSize, which keeps the byte
        /// width in step with the type. Assigning the private field directly would skip that
        /// update.
        /// </summary>
        public enRawDataType RawDataType { get { return rawDataType; } set { rawDataType = value; RawDataBytes = GetTypeSize(rawDataType); } }
        public int RawDataBytes { get; private set; }
        /// <summary>
        /// After Read, entries are keyed by each channel's ID; Copy instead keeps whatever keys the
        /// source dictionary used.
        /// </summary>
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }

        public InfoEvent() : base()
        {
            name = "InfoEvent";
            RawDataType = enRawDataType.Undefined;
            SourceChannels = new Dictionary<int, InfoChannel>();
        }

        /// <summary>
        /// The cast throws InvalidCastException for anything other than an InfoEvent. Channels are
        /// rebuilt as new InfoChannel objects, so later edits to the source's channel objects do
        /// not reach this instance.
        /// </summary>
        public override void Copy(InfoBase info)
        {
            InfoEvent data = (InfoEvent)info;
            base.Copy(data);
            RawDataType = data.RawDataType;
            SourceChannels.Clear();
            foreach (int key in data.SourceChannels.Keys)
            {
                InfoChannel IC = new InfoChannel();
                IC.Copy(data.SourceChannels[key]);
                SourceChannels.Add(key, IC);
            }
        }
        public InfoEvent Copy()
        {
            InfoEvent info = new InfoEvent();
            info.Copy(this);
            return info;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("RawDataType", RawDataType.ToString());
            writer.WriteStartElement("SourceChannels");
            // Only the channel values are written, not the dictionary keys; the Count attribute is
            // what Read relies on to know how many channel elements to parse.
            writer.WriteAttributeString("Count", SourceChannels.Count.ToString());
            foreach (InfoChannel IC in SourceChannels.Values)
            {
                IC.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // One Read step is expected to land on this object's start element, so the reader must
            // sit just before it when this is called.
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read " + name);
            }
            string v = reader.GetAttribute("Version");
            if (v != null)
            {
                int version = int.Parse(v);
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                // Self-closing child elements are skipped, so an empty element leaves the current
                // value as it was.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name) ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                    {
                        GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("RawDataType" == reader.Name)
                    {
                        RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    }
                    else if ("SourceChannels" == reader.Name)
                    {
                        // Existing channels are discarded before reading. Two channels carrying
                        // the same ID make Dictionary.Add throw ArgumentException.
                        SourceChannels.Clear();
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int c = 0; c < count; c++)
                        {
                            InfoChannel IC = new InfoChannel();
                            IC.Read(reader);
                            SourceChannels.Add(IC.ID, IC);
                        }
                    }
                }
            }
        }
    }
}
