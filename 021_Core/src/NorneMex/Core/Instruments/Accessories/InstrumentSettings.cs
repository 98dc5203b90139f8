using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Settings common to all types of instruments, e.g. Name as given by user.
    /// </summary>
    public abstract class InstrumentSettings : Settings
    {
        /// <summary>
        /// MC_Rack allows the instrument to store whether it was opened or closed when user had closed Branelor Rack
        /// </summary>
        public bool IsInstrumentWindowOpen { get; set; }

        /// <summary>
        /// User's custom name which will be exported as part of epy file.
        /// </summary>
        public string UserDefinedName { get; set; }

        /// <summary>
        /// Writes whether the instrument window was open and the user defined name.
        /// </summary>
        /// <param name="writer">XML writer from the framework</param>
        public void WriteXml(XmlWriter writer)
        {
            // bool.ToString writes "True" or "False", which Boolean.TryParse in ReadXml accepts.
            // Keep this element before UserDefinedName, because ReadXml stops reading at
            // UserDefinedName.
            writer.WriteElementString(nameof(IsInstrumentWindowOpen), IsInstrumentWindowOpen.ToString());
            writer.WriteElementString(nameof(UserDefinedName), UserDefinedName);
        }

        /// <summary>
        /// Reads back whether the instrument window was open and the user defined name.
        /// </summary>
        /// <param name="reader">XML reader from the framework</param>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            while (reader.Read())
            {
                // Stopping at the closing tag of UserDefinedName keeps the reader from running on
                // into sibling content.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nameof(UserDefinedName))
                    break;

                if (reader.Name == nameof(IsInstrumentWindowOpen))
                {
                    // Text that does not parse sets false rather than keeping the current value.
                    if (Boolean.TryParse(reader.ReadString(), out var result))
                    {
                        IsInstrumentWindowOpen = result;
                    }
                    else
                    {
                        IsInstrumentWindowOpen = false;
                    }
                }

                if (reader.Name == nameof(UserDefinedName))
                {
                    UserDefinedName = reader.ReadString();
                    // Reading ends as soon as the name is taken, so any element after it is left
                    // to the caller.
                    break;
                }
            }
        }
    }
}
