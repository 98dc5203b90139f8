/*
 * Holds eight free-text lab book fields of an experiment, each starting as an empty string, and
 * copies them or saves and restores them as XML. Write emits one child element per field in a
 * fixed order; Read accepts them in any order and leaves a field unchanged when its element is
 * missing or empty. DeepCopy and CopyUserConfigFrom share one path.
 */
namespace BetaScreen
{
    using System;
    using System.Xml;

    public partial class PropertyLabBook
    {
        private const int cVersion = 1;
        private const string cXMLTag = "PropertyLabBook";
        
        public string Project { get; set; }

        public string Experiment { get; set; }

        public string Institution { get; set; }

        public string Director { get; set; }

        public string Assistant { get; set; }

        public string Compound { get; set; }

        public string Medium { get; set; }

        public string Notes { get; set; }

        public PropertyLabBook()
        {
            this.Project = string.Empty;
            this.Experiment = string.Empty;
            this.Institution = string.Empty;
            this.Director = string.Empty;
            this.Assistant = string.Empty;
            this.Compound = string.Empty;
            this.Medium = string.Empty;
            this.Notes = string.Empty;
        }

        /// <summary>
        /// Copies all eight string references; strings are immutable, so this gives a full copy.
        /// </summary>
        public void CopyUserConfigFrom(PropertyLabBook source)
        {
            this.Project = source.Project;
            this.Experiment = source.Experiment;
            this.Institution = source.Institution;
            this.Director = source.Director;
            this.Assistant = source.Assistant;
            this.Compound = source.Compound;
            this.Medium = source.Medium;
            this.Notes = source.Notes;
        }

        public void DeepCopy(PropertyLabBook other)
        {
            this.CopyUserConfigFrom(other);
        }

        /// <summary>
        /// Every field is written, even when empty, each as its own child of this type's element,
        /// which carries the version attribute.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(cXMLTag);
            writer.WriteAttributeString(cVersionAttributeTag, cVersion.ToString());
            writer.WriteElementString(cXmlTagProject,            this.Project);
            writer.WriteElementString(cXmlTagLabBookExperiment, this.Experiment);
            writer.WriteElementString(cXMLTagLabBookInstitution, this.Institution);
            writer.WriteElementString(cXMLTagLabBookDirector,    this.Director);
            writer.WriteElementString(cXMLTagLabBookAssistant,   this.Assistant);
            writer.WriteElementString(cXMLTagLabBookCompound,    this.Compound);
            writer.WriteElementString(cXMLTagLabBookMedium,      this.Medium);
            writer.WriteElementString(cXMLTagLabBookNotes,       this.Notes);
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Moves to the next node; IsStartElement then skips to content so the tag check sees
            // the lab book element itself.
            reader.Read();
            reader.IsStartElement();
            if (cXMLTag != reader.Name)
            {
                throw new FieldAccessException("Upexpected XML tag!");
            }

            int xmlVersion = int.Parse(reader.GetAttribute(cVersionAttributeTag));
            // True when the last step already moved the reader, as ReadElementContentAsString does
            // by leaving it on the node after the element; the loop then skips its Read so that
            // node is not passed over.
            bool consumed = false;
            while (consumed || reader.Read())
            {
                consumed = false;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXMLTag)
                {
                    break;
                }

                // Empty elements and other node kinds fall through and the loop reads on, so a
                // field whose element is empty keeps its previous value.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Set before the branches so every matched tag counts as consumed; the last
                    // branch clears it for unknown tags.
                    consumed = true;
                    if (cXmlTagProject      == reader.Name)
                    {
                        this.Project     = reader.ReadElementContentAsString();
                    }
                    else if (cXmlTagLabBookExperiment == reader.Name)
                    {
                        this.Experiment  =  reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookInstitution == reader.Name)
                    {
                        this.Institution = reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookDirector    == reader.Name)
                    {
                        this.Director    = reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookAssistant   == reader.Name)
                    {
                        this.Assistant   = reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookCompound    == reader.Name)
                    {
                        this.Compound    = reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookMedium      == reader.Name)
                    {
                        this.Medium      = reader.ReadElementContentAsString();
                    }
                    else if (cXMLTagLabBookNotes       == reader.Name)
                    {
                        this.Notes       = reader.ReadElementContentAsString();
                    }
                    else
                    {
                        // The loop's Read then steps into the unknown element, and its children
                        // are visited and ignored until the loop moves past it.
                        consumed = false;
                    }
                }
            }
        }
    }
}
