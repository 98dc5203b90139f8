/*
 * Holds the descriptive header of an MEA layout (version, file date, identifiers, array type and
 * serial number) plus runtime flags that YAXLib skips when serializing. A header comes from one of
 * three routes. CreateStandardHeader builds a generated one, ReadXml fills one from the Header
 * element of a layout document, and Copy duplicates an existing one. IsGenerated, IsValid and
 * UsageLabel have private setters, so only those routes set them, and their values record how the
 * header was produced.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MeaLayoutHeader
    {
        public int Version { get; set; }
        public string FileDate { get; set; }
        public string MeaID { get; set; }
        public string MeaName { get; set; }
        public string ArrayTypeName { get; set; }
        public string SerialNumber { get; set; }

        [YAXDontSerialize]
        public bool IsGenerated { get; private set; }

        [YAXDontSerialize]
        public bool IsValid { get; private set; }

        [YAXDontSerialize]
        public bool CorrespondsToConnectedHardware { get; set; }

        [YAXDontSerialize]
        public string UsageLabel { get; private set; }

        public MeaLayoutHeader()
        {
            // Version starts at 1 for every new header, and ReadXml and Copy overwrite it.
            this.Version = 1;
        }

        internal static MeaLayoutHeader CreateStandardHeader(string meaName, string usageLabel, string arrayTypeName, string meaID)
        {
            MeaLayoutHeader header = new MeaLayoutHeader();
            header.ArrayTypeName = arrayTypeName;
            // Formatting with the invariant culture makes the stamp independent of the machine's
            // locale settings.
            header.FileDate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            header.MeaID = meaID;
            header.MeaName = meaName;
            header.SerialNumber = string.Empty;
            header.IsGenerated = true;
            header.IsValid = true;
            header.CorrespondsToConnectedHardware = false;
            header.UsageLabel = usageLabel;

            return header;
        }

        /// <summary>
        /// Overrides IsValid after the standard build, so callers can mark a generated header as
        /// invalid.
        /// </summary>
        internal static MeaLayoutHeader CreateStandardHeader(bool isValid, string meaName, string usageLabel, string arrayTypeName, string meaID)
        {
            MeaLayoutHeader header = CreateStandardHeader(meaName, usageLabel, arrayTypeName, meaID);
            header.IsValid = isValid;
            return header;
        }

        public MeaLayoutHeader Copy()
        {
            MeaLayoutHeader header = new MeaLayoutHeader();
            header.Version = this.Version;
            header.ArrayTypeName = this.ArrayTypeName;
            header.SerialNumber = this.SerialNumber;
            header.FileDate = this.FileDate;
            header.MeaID = this.MeaID;
            header.MeaName = this.MeaName;
            header.IsGenerated = this.IsGenerated;
            header.IsValid = this.IsValid;
            header.CorrespondsToConnectedHardware = this.CorrespondsToConnectedHardware;
            header.UsageLabel = this.UsageLabel;
            return header;
        }

        public void ReadXml(XDocument xDoc)
        {
            // Version, FileDate and MeaID are read into locals first, so a missing element or
            // unparsable version there throws before any property changes, whereas a missing
            // ArrayTypeName throws after MeaName is already overwritten.
            int version = int.Parse(xDoc.Root.Element("Header").Element("Version").Value);
            string fileDate = xDoc.Root.Element("Header").Element("FileDate").Value;
            string meaID=xDoc.Root.Element("Header").Element("MeaID").Value;
            MeaName = xDoc.Root.Element("Header").Element("MeaName").Value;
            ArrayTypeName = xDoc.Root.Element("Header").Element("ArrayTypeName").Value;
            // SerialNumber and UsageLabel are not read from the document but reset to empty, and
            // IsGenerated false marks the header as loaded rather than built.
            SerialNumber = string.Empty;
            IsGenerated = false;
            IsValid = true;
            MeaID = meaID;
            FileDate = fileDate;
            Version = version;
            CorrespondsToConnectedHardware = false;
            UsageLabel = string.Empty;
        }
    }
}
