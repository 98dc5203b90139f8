/*
 * Holds a stream of InfoSpike entries that can be deep-copied and saved to or loaded from XML. The
 * constructor connects the entity collection's EvtState event to SendEvtEntities, so the stream
 * reacts to that collection. Copy rebuilds the entity set from per-entity copies in one AddRange
 * call. Write emits the stream fields and an Items element whose Count attribute tells Read how
 * many InfoSpike elements to parse back.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class InfoStreamSpike : InfoStreamBase
    {
        public enSpikeSubType DataSubType { get; set; }
        public StreamItems<InfoSpike> Entities { get; private set; }

        public InfoStreamSpike()
        {
            name = "InfoStreamSpike";
            writeVersion = 1;
            Entities = new StreamItems<InfoSpike>();
            // Entities is assigned only here and has a private setter, so this one subscription
            // lasts for the object's whole lifetime.
            Entities.EvtState += () => { SendEvtEntities(); };
        }

        /// <summary>
        /// Hides an inherited Copy member. base.Copy copies the shared stream fields first, then
        /// each entity is replaced by the result of its own Copy().
        /// </summary>
        new public void Copy(InfoStreamSpike info)
        {
            base.Copy(info);
            this.DataSubType = info.DataSubType;
            // Clearing first makes Copy replace the entities rather than append to them.
            this.Entities.Clear();
            // The copies are gathered first and added with a single AddRange call, instead of one
            // add per entity.
            List<InfoSpike> entities = new List<InfoSpike>();
            foreach (InfoSpike entity in info.Entities.GetItems().Values)
            {
                entities.Add(entity.Copy());
            }
            this.Entities.AddRange(entities);
        }

        /// <summary>
        /// Creates a new instance and fills it through the typed Copy above, so callers holding an
        /// InfoStreamBase get a separate InfoStreamSpike.
        /// </summary>
        public override InfoStreamBase Copy()
        {
            InfoStreamSpike info = new InfoStreamSpike();
            info.Copy(this);
            return info;
        }

        public override void Read(System.Xml.XmlReader reader)
        {
            // Reading into an object that is already in use replaces its entities instead of
            // adding to them.
            Entities.Clear();

            reader.Read();
            // The return value is discarded, but the call still moves the reader past whitespace
            // or comments onto content before the name check below.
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

            // Only non-empty elements are handled. An empty element, such as a blank Label or an
            // Items element with no children, leaves that field as it is, and unknown element
            // names are skipped.
            while (reader.Read())
            {
                // The name test is needed because nested items have their own end tags, and only
                // this stream's closing tag should end the loop.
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
                        DataSubType = (enSpikeSubType)Enum.Parse(typeof(enSpikeSubType), reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Items" == reader.Name)
                    {
                        // Count is written by Write. Each InfoSpike.Read call advances the reader
                        // through one item element. If the attribute is missing, int.Parse
                        // receives null and throws.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        List<InfoSpike> list = new List<InfoSpike>();
                        for (int i = 0; i < count; i++)
                        {
                            InfoSpike item = new InfoSpike();
                            item.Read(reader);
                            list.Add(item);
                        }
                        // The items are added only after all count items have been parsed, in one
                        // AddRange.
                        Entities.AddRange(list);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the layout Read expects: a Version attribute, the stream fields as child
        /// elements, then Items with a Count attribute followed by each entity's own element.
        /// </summary>
        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            writer.WriteElementString("Label", Label.ToString());

            writer.WriteStartElement("Items");
            Dictionary<int, InfoSpike> entities = Entities.GetItems();
            // With zero entities, Items has no children and is written as an empty element. Read
            // skips that element, so Entities stays empty after its Clear.
            writer.WriteAttributeString("Count", entities.Count.ToString());
            foreach (InfoSpike entity in entities.Values)
            {
                entity.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
