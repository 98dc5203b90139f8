using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using YAXLib;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Settings for one headstage, written and read by the hand-made Write/Read below; the YAXLib
    /// attributes make absent elements default instead of failing.
    /// </summary>
    public class Me2100HeadstageSetting
    {
        #region "Private properties"
        /// <summary>
        /// Element name shared by Write and Read; the end-of-element checks in Read depend on it.
        /// </summary>
        internal const string Name = "Me2100HeadstageSetting";
        /// <summary>
        /// Serial numbers starting with this prefix are placeholders from
        /// MakeInvalidMe2100HeadstageSerialNumber, not real headstages.
        /// </summary>
        private static string InvalidMe2100HeadstageSerialNumberPrefix = "?";
        #endregion



        #region "Public properties"

        /// <summary>
        /// Headstage XML element version
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int Version { get; set; }

        /// <summary>
        /// Headstage is detected and vaild 
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// List of channel selectors
        /// </summary>
        public List<bool> ChannelSelection { get; set; }

        /// <summary>
        /// Number of channels
        /// </summary>
        public int NumberOfChannels { get { return ChannelSelection.Count; } }

        /// <summary>
        /// Stored value of he ME2100 current range
        /// </summary>
        public int Me2100CurrentRangeInNanoAmp { get; set; }

        /// <summary>
        /// Stored value of the ME2100 current resolution
        /// </summary>
        public int Me2100CurrentResolutionInNanoAmp { get; set; }

        /// <summary>
        /// Stored value of the ME2100 voltage range
        /// </summary>
        public int Me2100VoltageRangeInMicroVolt { get; set; }

        /// <summary>
        /// Stored value of the ME2100 voltage resolution
        /// </summary>
        public int Me2100VoltageResolutionInMicroVolt { get; set; }

        /// <summary>
        /// Stored value of the ME2100 headstage time resolution
        /// </summary>
        public int Me2100TimeResolutionInNanoSeconds { get; set; }

        /// <summary>
        /// Gain value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int Gain { get; set; }

        /// <summary>
        /// Adc range value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int AdcRange { get; set; }

        /// <summary>
        /// Adc bits value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int AdcBits { get; set; }

        /// <summary>
        /// Dac voltage range value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacVoltageRange { get; set; }

        /// <summary>
        /// Dac voltage resolution value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacVoltageResolution { get; set; }

        /// <summary>
        /// Dac current range value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacCurrentRange { get; set; }

        /// <summary>
        /// Dac current resolution value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacCurrentResolution { get; set; }

        /// <summary>
        /// Dac bits value setting from MC_Rack headstage settings panel
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacBits { get; set; }

        /// <summary>
        /// Number of electrode channels
        /// </summary>
        public int NumberOfElectrodeChannels { get { return ChannelSelection.Count; } }

        /// <summary>
        /// Number of stimulation channels
        /// </summary>
        public int NumberOfStimulationChannels { get; set; }

        /// <summary>
        /// Serial number of connected headstage
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Hardware connector index on the BranelorHwDevice
        /// Starting with 0 means leftmost connector in recording device housing
        /// </summary>
        public int HeadstageConnectorIndex { get; set; }

        /// <summary>
        /// Multi instance array index of headstage
        /// Starting with 1! not 0!
        /// </summary>
        public int MultiInstanceArrayIndex { get; set; }

        /// <summary>
        /// Short name of the headstage, used in UI only
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Headstage is enabled
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Index of headstage, this should be equal to its HeadstageConnectorIndex
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int ConsecutiveHeadstageIndex { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public DeviceID.EnScuHeadstageId ScuHeadstageId { get; set; }

        #endregion

        #region "Constructors"

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">headstage label string</param>
        /// <param name="numChannels">number of electrode channels</param>
        /// <param name="serial">serial number</param>
        /// <param name="headstageNumberOfStimulationChannels">number of stimulation channels</param>
        public Me2100HeadstageSetting(string label,
                                      int numChannels,
                                      string serial,
                                      int headstageNumberOfStimulationChannels,
                                      DeviceID.EnScuHeadstageId hsId)
        {
            Version = 1;
            // E.g. label "HS" with 32 channels gives "HS 32".
            Label = string.Format("{0} {1}", label, numChannels);
            ChannelSelection = new List<bool>();
            // A negative numChannels makes Enumerable.Repeat throw; zero gives an empty selection.
            ChannelSelection = Enumerable.Repeat(true, numChannels).ToList();
            NumberOfStimulationChannels = headstageNumberOfStimulationChannels;
            SerialNumber = serial;
            Selected = true;
            Connected = true;
            ScuHeadstageId = hsId;
        }

        /// <summary>
        /// Parameter-less constructor
        /// </summary>
        public Me2100HeadstageSetting()
        {
            Version = 1;
            ChannelSelection = new List<bool>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">original structure</param>
        public Me2100HeadstageSetting(Me2100HeadstageSetting obj)
        {
            // Version is set to 1 here, not taken from obj.
            Version = 1;
            Connected = obj.Connected;
            // ToList gives the copy its own list, so toggling channels on one object leaves the
            // other unchanged.
            ChannelSelection = obj.ChannelSelection.ToList();
            Me2100CurrentRangeInNanoAmp = obj.Me2100CurrentRangeInNanoAmp;
            Me2100CurrentResolutionInNanoAmp = obj.Me2100CurrentResolutionInNanoAmp;
            Me2100VoltageRangeInMicroVolt = obj.Me2100VoltageRangeInMicroVolt;
            Me2100VoltageResolutionInMicroVolt = obj.Me2100VoltageResolutionInMicroVolt;
            Me2100TimeResolutionInNanoSeconds = obj.Me2100TimeResolutionInNanoSeconds;
            NumberOfStimulationChannels = obj.NumberOfStimulationChannels;
            // String.Copy throws ArgumentNullException if SerialNumber or Label is null in the
            // source.
            SerialNumber = String.Copy(obj.SerialNumber);
            HeadstageConnectorIndex = obj.HeadstageConnectorIndex;
            MultiInstanceArrayIndex = obj.MultiInstanceArrayIndex;
            Label = String.Copy(obj.Label);
            Selected = obj.Selected;
            ConsecutiveHeadstageIndex = obj.ConsecutiveHeadstageIndex;
            Gain = obj.Gain;
            AdcRange = obj.AdcRange;
            AdcBits = obj.AdcBits;
            DacVoltageRange = obj.DacVoltageRange;
            DacVoltageResolution = obj.DacVoltageResolution;
            DacCurrentRange = obj.DacCurrentRange;
            DacCurrentResolution = obj.DacCurrentResolution;
            DacBits = obj.DacBits;
            ScuHeadstageId = obj.ScuHeadstageId;
        }
        #endregion

        #region "public methods"
        /// <summary>
        /// Clears selected bits
        /// </summary>
        public void Clear()
        {
            // List length stays the same; only the flags drop to false, and Selected is left
            // unchanged.
            Connected = false;
            for (int i = 0; i < ChannelSelection.Count; i++)
                ChannelSelection[i] = false;
        }

        public bool IsValidMe2100HeadstageSerialNumber()
        {
            if(!SerialNumber.StartsWith(InvalidMe2100HeadstageSerialNumberPrefix))
            {
                // Valid only without the placeholder prefix and with 4 to 10 characters inclusive,
                // e.g. "A1234" passes, "? 3" fails; a null SerialNumber throws.
                if(SerialNumber.Length >= 4 && SerialNumber.Length <= 10)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsValidMe2100HeadstageSerialNumber(string serial)
        {
            // Unlike the instance check, this one ignores length: only the prefix counts, and a
            // null serial throws.
            if (!serial.StartsWith(InvalidMe2100HeadstageSerialNumberPrefix))
            {
                return true;
            }

            return false;
        }

        public static string MakeInvalidMe2100HeadstageSerialNumber(int index)
        {
            // Index 3 gives "? 3", which both validity checks reject.
            return string.Format("{0} {1}", InvalidMe2100HeadstageSerialNumberPrefix, index);
        }

        /// <summary>
        /// Writes this object data into the given XML writer
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteElementString("Version", Version.ToString());
            writer.WriteStartElement("ChannelSelection");
            // Read takes the channel count from this attribute, so it must match the ChannelN
            // elements written below; names are 1-based while list indices are 0-based.
            writer.WriteAttributeString("Size", ChannelSelection.Count.ToString());
            for (int i = 0; i < ChannelSelection.Count; i++)
                writer.WriteElementString("Channel" + (i + 1),
                    ChannelSelection[i] ? "1" : "0");
            writer.WriteEndElement();
            writer.WriteElementString("Label", Label);
            // Booleans go out as "True"/"False", which Boolean.Parse in Read accepts.
            writer.WriteElementString("Connected", Connected.ToString());
            writer.WriteElementString("Selected", Selected.ToString());
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("HeadstageConnectorIndex", HeadstageConnectorIndex.ToString());
            writer.WriteElementString("MultiInstanceArrayIndex", MultiInstanceArrayIndex.ToString());
            writer.WriteElementString("ConsecutiveHeadstageIndex", ConsecutiveHeadstageIndex.ToString());
            // Gain, ADC, DAC and Me2100 range values are not part of this XML; Read leaves them as
            // they were.
            writer.WriteElementString("ScuHeadstageId", ((int)ScuHeadstageId).ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads this object data from the given XML reader
        /// </summary>
        /// <param name="reader"></param>
        public void Read(XmlReader reader)
        {
            // Cleared first so a repeated Read replaces the channels instead of appending to them.
            ChannelSelection.Clear();
            while (reader.Read())
            {
                // Stops on the closing tag of this element without consuming it, so the caller can
                // finish it with ReadEndElement.
                if (reader.Name == Name && !reader.IsStartElement())
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            if (reader.IsStartElement())
                            {
                                // These are separate ifs, not else-ifs: each ReadElementString
                                // leaves the reader on the following node, so one pass can consume
                                // several consecutive elements when they come in the order Write
                                // emits them.
                                if (reader.Name == "Version")
                                {
                                    Version = Int32.Parse(reader.ReadString());
                                }

                                if (reader.Name == "ChannelSelection")
                                {
                                    // Size comes from the attribute that Write emits; if it is
                                    // missing or not a number, TryParse leaves 0 and no channels
                                    // are read, so ChannelSelection stays empty.
                                    int size, c;
                                    Int32.TryParse(reader.GetAttribute("Size"), out size);
                                    for (c = 0; c < size; c++)
                                    {
                                        // Only the first pass steps from the ChannelSelection
                                        // start tag onto Channel1; each later ReadElementString
                                        // already leaves the reader on the next ChannelN element.
                                        if (c == 0)
                                            reader.Read();
                                        var s = Int32.Parse(reader.ReadElementString());
                                        // Any nonzero value counts as selected, so "2" reads as
                                        // true; a non-numeric value throws FormatException.
                                        ChannelSelection.Add(s != 0);
                                    }
                                }

                                if (reader.Name == "Label")
                                {
                                    Label = reader.ReadElementString();
                                }

                                if (reader.Name == "Connected")
                                {
                                    Connected = Boolean.Parse(reader.ReadElementString());
                                }

                                if (reader.Name == "Selected")
                                {
                                    Selected = Boolean.Parse(reader.ReadElementString());
                                }

                                if (reader.Name == "SerialNumber")
                                {
                                    var sn = reader.ReadElementString();
                                    SerialNumber = sn;
                                }

                                if (reader.Name == "HeadstageConnectorIndex")
                                {
                                    var hwi = reader.ReadElementString();
                                    HeadstageConnectorIndex = Int32.Parse(hwi);
                                }

                                if (reader.Name == "MultiInstanceArrayIndex")
                                {
                                    var miidi = reader.ReadElementString();
                                    MultiInstanceArrayIndex = Int32.Parse(miidi);
                                }

                                if (reader.Name == "ConsecutiveHeadstageIndex" || reader.Name == "VirtualDevice")    // "VirtualDevice" for backward compatibility
                                {
                                    var chsi = Int32.Parse(reader.ReadElementString());
                                    ConsecutiveHeadstageIndex = chsi;
                                }

                                if (reader.Name == "ScuHeadstageId")
                                {
                                    var shin = Int32.Parse(reader.ReadElementString());
                                    // The cast accepts any integer, including values with no named
                                    // enum member.
                                    ScuHeadstageId = (DeviceID.EnScuHeadstageId)shin;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }

                // This second exit check is needed because a ReadElementString above may leave the
                // reader on the closing tag, and the next Read would step past it.
                if (reader.Name == Name && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }
        #endregion
    }
}
