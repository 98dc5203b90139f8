/*
 * Describes one analog channel of a data stream and serializes it to and from XML. It adds a
 * conversion factor and an electrode group to the sampling, AD and filter settings of
 * InfoBaseAnalog and the ID, group and label of InfoBase. Write emits one child element per
 * property under the element named by name. Read walks the children until the matching end tag and
 * sets each property it recognizes by its element name. Copy chains through the base Copy
 * overrides, so a copy carries the fields of every level.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Description of an analog channel: physical value = (raw - ADZero) * ConversionFactor * 10^Unit.Exponent.
    /// </summary>
    public class InfoChannel : InfoBaseAnalog
    {
        #region Properties

        /// <summary>
        /// Factor converting the raw samples (minus ADZero) into the unit.
        /// </summary>
        public long ConversionFactor { get; set; }

        /// <summary>
        /// Electrode group of the channel.
        /// </summary>
        public int ElectrodeGroup { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the element name and version that Write emits and Read checks against.
        /// </summary>
        public InfoChannel() : base()
        {
            writeVersion = 1;
            name = "InfoChannel";
            // A factor of 1 leaves raw counts unscaled; e.g. raw 1010, ADZero 1000, factor 5 and
            // exponent -6 give (1010 - 1000) * 5 = 50, i.e. 50 × 10^-6 in the unit.
            ConversionFactor = 1;
            ElectrodeGroup = 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Casts to InfoChannel, so passing another InfoBase type throws InvalidCastException;
        /// base.Copy fills the analog and identity fields, including a new Unit built from the
        /// source's.
        /// </summary>
        public override void Copy(InfoBase info)
        {
            InfoChannel data = (InfoChannel)info;
            base.Copy(data);
            ConversionFactor = data.ConversionFactor;
            ElectrodeGroup = data.ElectrodeGroup;
        }

        /// <summary>
        /// Returns a new InfoChannel filled through the override above.
        /// </summary>
        public InfoChannel Copy()
        {
            InfoChannel info = new InfoChannel();
            info.Copy(this);
            return info;
        }

        public override void Write(XmlWriter writer)
        {
            // The element name comes from name, so it must agree with what Read compares against.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("Tick", Tick.ToString());
            // Unit is split into exponent and type; Read sets both on the existing Unit object
            // instead of replacing it.
            writer.WriteElementString("UnitExponent", Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", Unit.Type.ToString());
            // Enum ToString writes the member name, which Read parses back with Enum.Parse, so
            // renaming an enRawDataType member breaks reading files written before.
            writer.WriteElementString("RawDataType", RawDataType.ToString());
            writer.WriteElementString("ADZero", ADZero.ToString());
            writer.WriteElementString("ADCBits", ADCBits.ToString());
            writer.WriteElementString("ConversionFactor", ConversionFactor.ToString());
            writer.WriteElementString("ElectrodeGroup", ElectrodeGroup.ToString());
            writer.WriteElementString("HighPassFilterType", HighPassFilterType);
            writer.WriteElementString("HighPassFilterOrder", HighPassFilterOrder.ToString());
            // The decimal cut-off frequencies use the invariant culture, so 0.1 is written with a
            // dot on every locale and parses back the same way.
            writer.WriteElementString("HighPassFilterCutOffFrequency", HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("LowPassFilterType", LowPassFilterType);
            writer.WriteElementString("LowPassFilterOrder", LowPassFilterOrder.ToString());
            writer.WriteElementString("LowPassFilterCutOffFrequency", LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Steps to the next node; the reader must sit just before the channel's start tag.
            reader.Read();
            // IsStartElement moves to content, skipping whitespace, so Name refers to the element.
            reader.IsStartElement();
            if (name != reader.Name)
            {
                // A different element name throws, naming the expected element.
                throw new FieldAccessException("Cannot read " + name);
            }
            // The Version attribute is optional; when it is missing, parsing is skipped.
            string v = reader.GetAttribute("Version");
            if (v != null)
            {
                int version = int.Parse(v);
            }
            while (reader.Read())
            {
                // Stops on this entity's own end tag; text, whitespace and other end tags are
                // passed over.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                // Empty elements such as <Label /> are skipped, so the property keeps its
                // constructor default.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Names matching no branch fall through and are ignored, so extra child
                    // elements do not stop the read.
                    if ("ID" == reader.Name)
                    {
                        // ReadString returns the element's text; a malformed number makes
                        // int.Parse throw FormatException.
                        ID = int.Parse(reader.ReadString());
                    }
                    else if ("GroupID" == reader.Name)
                    {
                        GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Tick" == reader.Name)
                    {
                        Tick = long.Parse(reader.ReadString());
                    }
                    else if ("UnitExponent" == reader.Name)
                    {
                        // Sets the Unit instance created by the InfoBaseAnalog constructor.
                        this.Unit.Exponent = int.Parse(reader.ReadString());
                    }
                    else if ("UnitType" == reader.Name)
                    {
                        this.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    }
                    else if ("RawDataType" == reader.Name)
                    {
                        // Going through the RawDataType setter also recomputes RawDataBytes, e.g.
                        // Short gives 2.
                        RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    }
                    else if ("ADZero" == reader.Name)
                    {
                        ADZero = int.Parse(reader.ReadString());
                    }
                    else if ("ADCBits" == reader.Name)
                    {
                        ADCBits = int.Parse(reader.ReadString());
                    }
                    else if ("ConversionFactor" == reader.Name)
                    {
                        ConversionFactor = long.Parse(reader.ReadString());
                    }
                    else if ("ElectrodeGroup" == reader.Name)
                    {
                        ElectrodeGroup = int.Parse(reader.ReadString());
                    }
                    else if ("HighPassFilterType" == reader.Name)
                    {
                        HighPassFilterType = reader.ReadString();
                    }
                    else if ("HighPassFilterOrder" == reader.Name)
                    {
                        HighPassFilterOrder = int.Parse(reader.ReadString());
                    }
                    else if ("HighPassFilterCutOffFrequency" == reader.Name)
                    {
                        HighPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("LowPassFilterType" == reader.Name)
                    {
                        LowPassFilterType = reader.ReadString();
                    }
                    else if ("LowPassFilterOrder" == reader.Name)
                    {
                        LowPassFilterOrder = int.Parse(reader.ReadString());
                    }
                    else if ("LowPassFilterCutOffFrequency" == reader.Name)
                    {
                        LowPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        #endregion
    }
}
