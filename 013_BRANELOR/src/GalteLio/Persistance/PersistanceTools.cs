/*
 * Builds the Experiment XML element that the save path writes and the loader reads back. It holds
 * a Version "1" attribute, the original file name, the description text, and Instruments,
 * Connections and SyncConnections containers filled with prebuilt elements. SerializationXmlData
 * carries those element lists and the connection version from the caller. The element is returned
 * as a string, which the caller parses back into an element before adding it to the document.
 */
using GalteLio.Parameter;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GalteLio.Persistance
{
    class PersistanceTools
    {
        public static string GetXmlStringForExperimentElement(string originalFileName, string description, SerializationXmlData xmlData)
        {
            // Version "1" is the only value LoadFromXmlFile accepts for this element.
            XElement experimentElement = new XElement("Experiment", new XAttribute("Version", "1"));

            XElement originalFileNameElement = new XElement("OriginalFileName");
            // Assigning Value stores the name as text content, so characters such as '<' are
            // escaped rather than read as markup.
            originalFileNameElement.Value = originalFileName;
            experimentElement.Add(originalFileNameElement);

            XElement descriptionElement = new XElement("Description");
            descriptionElement.Value = description;
            experimentElement.Add(descriptionElement);

            XElement instrumentsElement = new XElement("Instruments");
            experimentElement.Add(instrumentsElement);
            foreach (XElement instrumentElement in xmlData.InstrumentElements)
                instrumentsElement.Add(instrumentElement);

            XElement connectionsElement = new XElement("Connections");
            // The Version attribute is added before the children, so it sits on the container
            // element itself.
            XAttribute attr = new XAttribute("Version", xmlData.ConnectionVersion.ToString());
            connectionsElement.Add(attr);
            experimentElement.Add(connectionsElement);
            foreach (XElement connectionElement in xmlData.ConnectionElements)
                connectionsElement.Add(connectionElement);

            XElement syncConnectionsElement = new XElement("SyncConnections");
            // SyncConnections reuses the connection version, so both containers always carry the
            // same Version attribute.
            attr = new XAttribute("Version", xmlData.ConnectionVersion.ToString());
            syncConnectionsElement.Add(attr);
            experimentElement.Add(syncConnectionsElement);
            foreach (XElement syncConnectionElement in xmlData.SyncConnectionElements)
                syncConnectionsElement.Add(syncConnectionElement);

            return experimentElement.ToString();
        }
    }

    /// <summary>
    /// Carries what the save path collects from the instrument control. The lists are kept as
    /// passed in, not copied.
    /// </summary>
    public class SerializationXmlData
    {
        public int ConnectionVersion { get; private set; }
        public List<XElement> InstrumentElements { get; private set; }
        public List<XElement> ConnectionElements { get; private set; }
        public List<XElement> SyncConnectionElements { get; set; }

        public SerializationXmlData(int connectionVersion, List<XElement> instrumentXmlElements, List<XElement> connectionXmlElements, List<XElement> syncConnectionXmlElements)
        {
            ConnectionVersion = connectionVersion;
            InstrumentElements = instrumentXmlElements;
            ConnectionElements = connectionXmlElements;
            SyncConnectionElements = syncConnectionXmlElements;
        }
    }
}
