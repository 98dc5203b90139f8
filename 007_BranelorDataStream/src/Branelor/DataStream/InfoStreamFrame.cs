/*
 * Describes a stream whose items are InfoFrame objects, with a frame DataSubType on top of the
 * base header, and converts it to and from XML. Write emits the header fields, then an Items
 * element carrying a Count attribute and each frame's own XML. Read clears the items, insists on
 * an InfoStreamFrame root, assigns properties by child tag and reads Count frames in sequence.
 * State changes in the item set surface as EvtEntities via ListEvtState.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoStreamFrame : InfoStreamBase
    {
        public enFrameSubType			DataSubType { get; set; }
        public StreamItems<InfoFrame> Entities { get; private set; }

        public InfoStreamFrame()
        {
            name = "InfoStreamFrame";
            writeVersion = 1;
            Entities = new StreamItems<InfoFrame>();
            // This subscription is the only link between the item set and EvtEntities in this
            // class.
            Entities.EvtState += ListEvtState;
        }

        private void ListEvtState()
        {
            SendEvtEntities();
        }

        public void Copy(InfoStreamFrame info)
        {
            base.Copy(info);
            DataSubType = info.DataSubType;			
            // Clearing first makes Copy a replacement, not a merge: a target that held 5 frames
            // and copies a source with 2 ends with 2.
            Entities.Clear();
            var list = new List<InfoFrame>();
            foreach (var item in info.Entities.GetItems().Values)
            {
                list.Add(item.Copy());
            }
            Entities.AddRange(list);
        }

        public override InfoStreamBase Copy()
        {
            var newItem = new InfoStreamFrame();
            newItem.Copy(this);
            return newItem;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("Stream",			Stream.ToString());
            writer.WriteElementString("StreamType",		StreamType.ToString());
            writer.WriteElementString("SourceStream",	SourceStream.ToString());
            writer.WriteElementString("DataSubType",	DataSubType.ToString());
            writer.WriteElementString("Label", Label.ToString());
            writer.WriteStartElement("Items");
            var items = Entities.GetItems();
            // Count is written before the children because Read needs it up front to know how many
            // frames to parse.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (var kvp in items)
            {
                kvp.Value.Write(writer);
            }
            writer.WriteEndElement();						// Items
            writer.WriteEndElement();						// InfoStreamFrame
        }

        public override void Read(XmlReader reader)
        {
            var entities = Entities;
            entities.Clear();
            reader.Read();
            reader.IsStartElement();
            // A root tag other than InfoStreamFrame throws FieldAccessException before any
            // property is assigned, though Entities is already empty by then.
            if (name == reader.Name)
            {
                var version = reader.GetAttribute("Version");
                if (version != null)
                    int.Parse(version);
            }
            else
                throw new System.FieldAccessException("Cannot read " + name);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                // Text, whitespace, end tags and empty elements fall through here, so a
                // self-closing child leaves its property unchanged.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;
                if ("Stream" == reader.Name) Stream = new Guid(reader.ReadString());
                else if ("StreamType" == reader.Name) StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                else if ("SourceStream" == reader.Name) SourceStream = new Guid(reader.ReadString());
                else if ("DataSubType" == reader.Name) DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), reader.ReadString());
                else if ("Label" == reader.Name) Label = reader.ReadString();
                else if ("Items" == reader.Name)
                {
                    // For Count="3", three new InfoFrame objects read from the reader one after
                    // another and are added with one AddRange call.
                    var count = int.Parse(reader.GetAttribute("Count"));
                    var list = new List<InfoFrame>();
                    for (int i = 0; i < count; i++)
                    {
                        var item = new InfoFrame();
                        item.Read(reader);
                        list.Add(item);
                    }
                    Entities.AddRange(list);
                }
            }
        }
    }
}
