/*
 * Holds one test compound entry and round-trips it through XML. Write emits a versioned
 * PropertyCompound element with one child per field. Read expects the reader to sit just before
 * that element, checks its name, then fills fields from child elements until the matching end tag.
 * The DeepCopy overloads copy field by field, and the parameterless one builds a new instance and
 * fills it through the other.
 */
namespace BetaScreen
{
    using System;
    using System.Xml;

    /// <summary>
    /// One test substance of a series: the cycle it is applied in, the compound, its dose and notes.
    /// </summary>
    public class PropertyCompound
    {
        /// <summary>
        /// Written as the Version attribute by Write.
        /// </summary>
        private const int cVersion = 1;
        private const string cXmlTag = "PropertyCompound";
        private const string cXmlTagIndex = "CompoundIndex";
        private const string cXmlTagCompound = "Compound";
        private const string cXmlTagDose = "Dose";
        private const string cXmlTagNotes = "Notes";

        public int Index { get; set; }

        public string Compound { get; set; }

        /// <summary>
        /// Gets or sets the dose (in the unit CaldaNor.Convert.Dose formats).
        /// </summary>
        public long Dose { get; set; }

        public string Notes { get; set; }

        public PropertyCompound()
        {
            // Index starts at -1 and the strings start empty rather than null, so a freshly built
            // compound has defined values for Write.
            this.Index = -1;
            this.Compound = string.Empty;
            this.Dose = 0;
            this.Notes = string.Empty;
        }

        public PropertyCompound DeepCopy()
        {
            var copy = new PropertyCompound();
            copy.DeepCopy(this);
            return copy;
        }

        public void DeepCopy(PropertyCompound other)
        {
            this.Index = other.Index;
            this.Compound = other.Compound;
            this.Dose = other.Dose;
            this.Notes = other.Notes;
        }

        /// <summary>
        /// Child order is not needed by Read, which matches children by element name.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(cXmlTag);
            writer.WriteAttributeString(WellKnown.Xml.A_VER, cVersion.ToString());
            writer.WriteElementString(cXmlTagIndex, this.Index.ToString());
            writer.WriteElementString(cXmlTagCompound, this.Compound);
            writer.WriteElementString(cXmlTagDose, this.Dose.ToString());
            writer.WriteElementString(cXmlTagNotes, this.Notes);
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Advances one node; if the reader is not just before the PropertyCompound start tag,
            // the name check below throws.
            reader.Read();
            // IsStartElement moves to content, skipping whitespace or comments, so Name refers to
            // the element.
            reader.IsStartElement();
            if (cXmlTag != reader.Name)
            {
                throw new FieldAccessException(WellKnown.Exceptions.EX_BAD_IMPLEMENTATION);
            }

            int.Parse(reader.GetAttribute(WellKnown.Xml.A_VER));
            // Stops on this element's own end tag; text, whitespace and other end tags are passed
            // over.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXmlTag)
                {
                    break;
                }

                // Empty elements such as <Notes /> are skipped, so the field keeps its earlier
                // value, e.g. the constructor's empty string.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (cXmlTagIndex == reader.Name)
                    {
                        // ReadElementContentAsInt consumes the whole element; text that is not an
                        // integer throws.
                        this.Index = reader.ReadElementContentAsInt();
                    }
                    else if (cXmlTagCompound == reader.Name)
                    {
                        this.Compound = reader.ReadElementContentAsString();
                    }
                    else if (cXmlTagDose == reader.Name)
                    {
                        // Dose is read as a long, matching how Write formats it.
                        this.Dose = reader.ReadElementContentAsLong();
                    }
                    else if (cXmlTagNotes == reader.Name)
                    {
                        this.Notes = reader.ReadElementContentAsString();
                    }
                }
            }
        }
    }
}
