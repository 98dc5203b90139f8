/*
 * Holds a stream description made of the shared base header, a DataSubType and a keyed set of
 * InfoChannel items, and turns it into XML and back. Write nests the header fields and a counted
 * Items block inside one element named after the class. Read checks that tag, fills properties by
 * child name and rebuilds the items. State changes in the item set are re-raised as EvtEntities.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoStreamAnalog : InfoStreamBase
    {
        public enAnalogSubType			DataSubType { get; set; }
        public StreamItems<InfoChannel> Entities { get; private set; }

        public InfoStreamAnalog()
        {
            name = "InfoStreamAnalog";
            writeVersion = 1;
            Entities = new StreamItems<InfoChannel>();
            // Forwards each state change of the item set to EvtEntities subscribers, tagged with
            // this description's current StreamType and Stream id.
            Entities.EvtState += ListEvtState;
        }

        private void ListEvtState()
        {
            SendEvtEntities();
        }

        public void Copy(InfoStreamAnalog info)
        {
            base.Copy(info);
            DataSubType = info.DataSubType;
            // The target's old items are dropped, and the set is refilled with item.Copy() results
            // rather than the source's own item objects.
            Entities.Clear();
            var list = new List<InfoChannel>();
            foreach (var item in info.Entities.GetItems().Values)
            {
                list.Add(item.Copy());
            }
            Entities.AddRange(list);
        }

        public override InfoStreamBase Copy()
        {
            var newItem = new InfoStreamAnalog();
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
            // With no items the Items element gets only this attribute, and WriteEndElement closes
            // it as <Items Count="0" />.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach(var kvp in items)
            {
                kvp.Value.Write(writer);
            }
            writer.WriteEndElement();                       // Items
            writer.WriteEndElement();                       // InfoStreamAnalog
        }

        public override void Read(XmlReader reader)
        {
            var entities = Entities;
            entities.Clear();
            reader.Read();
            // Called for its side effect: it moves the reader past whitespace or a declaration to
            // the next content node, so reader.Name is a tag name.
            reader.IsStartElement();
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
                // Empty elements are skipped, so <Items Count="0" /> leaves Entities empty after
                // the Clear above.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;
                if ("Stream" == reader.Name) Stream = new Guid(reader.ReadString());
                else if ("StreamType" == reader.Name) StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                else if ("SourceStream" == reader.Name) SourceStream = new Guid(reader.ReadString());
                else if ("DataSubType" == reader.Name) DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), reader.ReadString());
                else if ("Label" == reader.Name) Label = reader.ReadString();
                else if ("Items" == reader.Name)
                {
                    // A missing Count attribute makes int.Parse throw. Otherwise exactly Count new
                    // InfoChannel objects read from the reader in turn and are added together.
                    var count = int.Parse(reader.GetAttribute("Count"));
                    var list = new List<InfoChannel>();
                    for (int i = 0; i < count; i++)
                    {
                        var item = new InfoChannel();
                        item.Read(reader);
                        list.Add(item);
                    }
                    Entities.AddRange(list);
                }
            }
        }
    }
}
