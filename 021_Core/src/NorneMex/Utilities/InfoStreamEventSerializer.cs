/*
 * Lets YAXLib store an InfoStreamEvent as a child element by handing the work to the event's own
 * Write and Read; the attribute and value forms write nothing useful and read back an empty event.
 */
using Branelor.DataStream;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using YAXLib;

namespace NorneMex.Utilities
{
    /// <summary>
    /// YAXLib Custom Serializer for the <see cref="InfoStreamEvent"/> to manage the xml instructions for the serialization.
    /// </summary>
    public class InfoStreamEventSerializer : ICustomSerializer<InfoStreamEvent>
    {
        public void SerializeToAttribute(InfoStreamEvent objectToSerialize, XAttribute attrToFill)
        {
        }

        public void SerializeToElement(InfoStreamEvent objectToSerialize, XElement elemToFill)
        {
            // A null event leaves the element empty, which DeserializeFromElement turns into an
            // empty event rather than null.
            if (objectToSerialize != null)
            {
                var sb = new StringBuilder();
                var xmlSettings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8
                };
                // Disposing the writer flushes it, so the text is read only after the using block;
                // Write must emit exactly one root element or XElement.Parse throws.
                using (var writer = XmlWriter.Create(sb, xmlSettings))
                {
                    objectToSerialize.Write(writer);
                }

                XElement el = XElement.Parse(sb.ToString());
                elemToFill.Add(el);
            }
        }

        public string SerializeToValue(InfoStreamEvent objectToSerialize)
        {
            return "SerializeToValue: InfoStreamEvent";
        }

        public InfoStreamEvent DeserializeFromAttribute(XAttribute attribute)
        {
            return new InfoStreamEvent();
        }

        public InfoStreamEvent DeserializeFromElement(XElement element)
        {
            InfoStreamEvent retInfoStreamEvent = new InfoStreamEvent();

            // in case of an empty InnerXML we leave retInfoStreamEvent empty
            if (element.InnerXML() != string.Empty)
            {
                // Read gets a reader over the inner markup only, without the wrapping element's
                // tags.
                using (var reader = XmlReader.Create(new StringReader(element.InnerXML())))
                {
                    retInfoStreamEvent.Read(reader);
                }
            }

            return retInfoStreamEvent;
        }

        public InfoStreamEvent DeserializeFromValue(string value)
        {
            return new InfoStreamEvent();
        }

    }
}
