/*
 * Holds a stream of InfoTimeStamp entries with a subtype, supporting deep copy and XML save and
 * load. Changes signalled by the entity collection's EvtState event are passed on through
 * SendEvtEntities. Write and Read share one layout: the stream fields as child elements, then an
 * Items element whose Count attribute gives the number of InfoTimeStamp elements that follow. Read
 * hands the reader to InfoTimeStamp.Read once per counted item, and each call consumes that item's
 * element up to its end tag.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class InfoStreamTimeStamp : InfoStreamBase
    {
        public enTimeStampSubType DataSubType { get; set; }
        public StreamItems<InfoTimeStamp> Entities { get; private set; }

        public InfoStreamTimeStamp()
        {
            name = "InfoStreamTimeStamp";
            writeVersion = 1;
            Entities = new StreamItems<InfoTimeStamp>();
            // The handler is attached once; Entities can only be set inside this class and is
            // assigned only here, so the subscription is never lost.
            Entities.EvtState += () => { SendEvtEntities(); };
        }

        /// <summary>
        /// Hides an inherited Copy member. After the base stream fields are copied, existing
        /// entities are dropped and replaced by copies made with InfoTimeStamp.Copy(), which build
        /// new Unit and channel objects.
        /// </summary>
        new public void Copy(InfoStreamTimeStamp info)
        {
            base.Copy(info);
            this.DataSubType = info.DataSubType;
            this.Entities.Clear();
            List<InfoTimeStamp> entities = new List<InfoTimeStamp>();
            foreach (InfoTimeStamp entity in info.Entities.GetItems().Values)
            {
                entities.Add(entity.Copy());
            }
            // All the copies are added together in one AddRange call after the loop.
            this.Entities.AddRange(entities);
        }

        /// <summary>
        /// Callers typed as InfoStreamBase get a new, filled InfoStreamTimeStamp through the typed
        /// Copy above.
        /// </summary>
        public override InfoStreamBase Copy()
        {
            InfoStreamTimeStamp info = new InfoStreamTimeStamp();
            info.Copy(this);
            return info;
        }

        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            // A Label that is an empty string becomes an empty element. Read skips empty elements,
            // so a reader keeps the Label it already had.
            writer.WriteElementString("Label", Label.ToString());

            writer.WriteStartElement("Items");
            Dictionary<int, InfoTimeStamp> entities = Entities.GetItems();
            // Read uses this count to know how many InfoTimeStamp elements to parse. For zero,
            // Items is written empty and is skipped on reading.
            writer.WriteAttributeString("Count", entities.Count.ToString());
            foreach (InfoTimeStamp entity in entities.Values)
            {
                entity.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public override void Read(System.Xml.XmlReader reader)
        {
            // Existing entities are dropped so the loaded items replace them.
            Entities.Clear();

            reader.Read();
            // The return value is ignored; the call moves the reader onto content so that the name
            // check sees the element and not whitespace.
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
                // The reader must sit just before an element named after this stream, or loading
                // stops with FieldAccessException.
                throw new System.FieldAccessException("Cannot read " + name);
            }

            while (reader.Read())
            {
                // Item elements inside Items close with their own tags, so only this stream's end
                // tag stops the loop.
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Stream" == reader.Name)
                    {
                        Stream = new Guid(reader.ReadString());
                    }
                    else if ("StreamType" == reader.Name)
                    {
                        StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                    }
                    else if ("SourceStream" == reader.Name)
                    {
                        SourceStream = new Guid(reader.ReadString());
                    }
                    else if ("DataSubType" == reader.Name)
                    {
                        DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Items" == reader.Name)
                    {
                        // A missing Count attribute passes null to int.Parse, which throws.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        List<InfoTimeStamp> list = new List<InfoTimeStamp>();
                        for (int i = 0; i < count; i++)
                        {
                            InfoTimeStamp item = new InfoTimeStamp();
                            item.Read(reader);
                            list.Add(item);
                        }
                        // Entities receives the parsed items only once the whole count has been
                        // read.
                        Entities.AddRange(list);
                    }
                }
            }
        }
    }
}
