/*
 * Describes one electrode of an MEA layout: its IDs, array index, display grid cell, position,
 * diameter, group and type. It also reads and writes the electrode as an Electrode XML element.
 * ReadXml parses element text through SetData, which resets HardwareID to -1; the hardware ID is
 * assigned afterwards through SetHardwareID, and GetXml does not write it back. A flag set by
 * SetMe2100ReferenceElectrode overrides what Name and ElectrodeType return without changing the
 * stored values.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MeaElectrode
    {
        public enum EnElectrodeType { Unknown = 0, Recording = 1, Reference = 2, Stimulation = 3, RecordingStimulation = 4, RecordingReference = 5, Void = 6, RefElectrode = Reference /* the name CyriVan's MultiwellLayoutSettings asks for */, STG = 7 /* strain gauge channel (Beta-Screen demo layout) */ };

        /// <summary>
        /// When true, Name reads as ExtRef and ElectrodeType as Reference. The backing fields name
        /// and electrodeType keep their own values and come back once the flag is cleared.
        /// </summary>
        private bool isMe2100ExternalReference = false;

        private string name;
        private EnElectrodeType electrodeType;

        #region Serialized variables
        
        public int GridRow { get; private set; }
        public int GridColumn { get; private set; }
        public int ID { get; private set; }
        public int HardwareID { get; private set; }

        /// <summary>
        /// If ArrayIndex is missing during YAXLib deserialization, the problem is reported at
        /// warning level rather than as an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public int ArrayIndex { get; private set; }

        /// <summary>
        /// All 60/120 channel amplifiers have the same hardware id for the same electrode, but we would like to have them in different rows when table view is loaded: (0+hardwareIDOffset)%60
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int HardwareIDOffset { get; set; }

        public string Name
        {
            get
            {
                if(isMe2100ExternalReference)
                    return "ExtRef";
                return name;
            }
            private set { this.name = value; }
        }
        public int PosX { get; private set; }
        public int PosY { get; private set; }
        public int PosZ { get; private set; }
        public EnElectrodeType ElectrodeType
        {
            get
            {
                if (isMe2100ExternalReference)
                    return EnElectrodeType.Reference;
                return electrodeType;
            }
            private set { this.electrodeType = value; }
        }
        public int Group { get; private set; }
        public int Diameter { get; private set; }

        #endregion

        /// <summary>
        /// Leaves every property at its default, so HardwareID is 0 here rather than the -1 that
        /// the other constructors and ReadXml set.
        /// </summary>
        public MeaElectrode()
        {
        }

        public MeaElectrode(int id, int arrayIndex, string name, int gridRow, int gridColumn, EnElectrodeType electrodeType, int group = 0)
        {
            ID = id;
            // -1 means no hardware channel yet; SetHardwareID assigns the real value later.
            HardwareID = -1;
            ArrayIndex = arrayIndex;
            Name = name;
            GridColumn = gridColumn;
            GridRow = gridRow;
            ElectrodeType = electrodeType;
            Group = group;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="e">Object to copy</param>
        public MeaElectrode(MeaElectrode e)
        {
            // Copies through the public getters, so copying an electrode flagged as ME2100
            // external reference stores ExtRef and Reference as real values while the new object's
            // flag stays false. HardwareIDOffset is not among the copied values.
            ID = e.ID;
            HardwareID = e.HardwareID;
            ArrayIndex = e.ArrayIndex;
            Name = e.Name;
            GridColumn = e.GridColumn;
            GridRow = e.GridRow;
            Group = e.Group;
            PosX = e.PosX;
            PosY = e.PosY;
            PosZ = e.PosZ;
            Diameter = e.Diameter;
            ElectrodeType = e.ElectrodeType;
        }

        static EnElectrodeType ConvertElectrodeType(string value)
        {
            EnElectrodeType electrodeType = EnElectrodeType.Unknown;
            // Any value containing a dash maps to Unknown before the exact, case-sensitive
            // comparisons run. Text matching none of them, including RefElectrode or lower-case
            // names, also yields Unknown.
            if (value.Contains("-")) { return EnElectrodeType.Unknown; }
            if (value == "Recording") { electrodeType = EnElectrodeType.Recording; }
            if (value == "Reference") { electrodeType = EnElectrodeType.Reference; }
            if (value == "Stimulation") { electrodeType = EnElectrodeType.Stimulation; }
            if (value == "RecordingStimulation") { electrodeType = EnElectrodeType.RecordingStimulation; }
            if (value == "RecordingReference") { electrodeType = EnElectrodeType.RecordingReference; }
            if (value == "Void") { electrodeType = EnElectrodeType.Void; }
            if (value == "STG") { electrodeType = EnElectrodeType.STG; }
            return electrodeType;
        }

        public XElement GetXml()
        {
            // The element names match those ReadXml reads, but HardwareID, HardwareIDOffset and
            // the flag are not written. Name and ElectrodeType go through their getters, so a
            // flagged electrode is saved as ExtRef.
            XElement el = new XElement("Electrode");

            el.Add(new XElement("ID", this.ID));
            el.Add(new XElement("Name", this.Name));
            el.Add(new XElement("ArrayIndex", this.ArrayIndex));
            el.Add(new XElement("DisplayGridColumn", this.GridColumn));
            el.Add(new XElement("DisplayGridRow", this.GridRow));
            el.Add(new XElement("Group", this.Group));
            el.Add(new XElement("PosX", this.PosX));
            el.Add(new XElement("PosY", this.PosY));
            el.Add(new XElement("PosZ", this.PosZ));
            el.Add(new XElement("Diameter", this.Diameter));
            el.Add(new XElement("ElectrodeType", this.GetElectrodeTypeString()));
            return el;
        }

        private void SetData(string _ID, string _name, string _arrayIndex, string _gridColumn, string _gridRow, string _group, string _posX, string _posY, string _posZ, string _diameter, string _electrodeType)
        {
            // Every numeric field goes through int.Parse, so empty or non-numeric text throws
            // FormatException, and fields set before that point keep their new values.
            ID = int.Parse(_ID);
            HardwareID = -1;
            Name = _name;
            ArrayIndex = int.Parse(_arrayIndex);
            GridColumn = int.Parse(_gridColumn);
            GridRow = int.Parse(_gridRow);
            Group = int.Parse(_group);
            PosX = int.Parse(_posX);
            PosY = int.Parse(_posY);
            PosZ = int.Parse(_posZ);
            Diameter = int.Parse(_diameter);
            ElectrodeType = ConvertElectrodeType(_electrodeType);
        }

        public string GetElectrodeTypeString()
        {
            return ElectrodeType.ToString();
        }

        public void SetGridPosition(int row, int col)
        {
            GridRow = row;
            GridColumn = col;
        }

        public void ReadXml(XElement element)
        {
            string ID = element.Element("ID").Value;
            string name = element.Element("Name").Value;
            // Only ArrayIndex may be absent, defaulting to -1. Any other missing child makes the
            // Value access throw NullReferenceException.
            string arrayIndex = element.Element("ArrayIndex")?.Value ?? "-1";
            string gridColumn = element.Element("DisplayGridColumn").Value;
            string gridRow = element.Element("DisplayGridRow").Value;
            string group = element.Element("Group").Value;
            string posX = element.Element("PosX").Value;
            string posY = element.Element("PosY").Value;
            string posZ = element.Element("PosZ").Value;
            string diameter = element.Element("Diameter").Value;
            string electrodeType = element.Element("ElectrodeType").Value;
            SetData(ID, name, arrayIndex, gridColumn, gridRow, group,
                posX, posY, posZ, diameter, electrodeType);
        }

        public void SetHardwareID(int hardwareID)
        {
            this.HardwareID = hardwareID;
        }

        public void SetArrayIndex(int arrayIndex)
        {
            this.ArrayIndex = arrayIndex;
        }

        public void SetNamePrefix(string prefix)
        {
            // Builds on the Name getter, so a flagged electrode stores the prefix plus ExtRef,
            // though Name keeps returning plain ExtRef until the flag is cleared.
            this.Name = prefix+Name;
        }

        public void SetMe2100ReferenceElectrode(bool isMe2100ExtReference)
        {
            this.isMe2100ExternalReference = isMe2100ExtReference;
        }
    }
}
