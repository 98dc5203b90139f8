/*
 * Holds settings for a set of headstages, keyed by serial number, along with mode flags and a
 * device name, and moves them to and from XML by hand. CreateHeadstageSettingsFromScan or Read
 * fills the dictionary. The selection queries, the stimulation-info builders, Write and Copy then
 * walk that same dictionary. Read depends on the element order that Write emits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.DeviceTools
{
    public class Me2100ScuSettings
    {
        /// <summary>
        /// Write opens the root element with this name, and Read both takes the version from its
        /// start tag and stops at its end tag, so the two sides must share this one value.
        /// </summary>
        private const string Name = "Me2100Settings";

        public int Version { get; set; }

        /// <summary>
        /// With YAXLib, a missing DeviceName element raises no error on deserialization, and the
        /// property falls back to null.
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore, DefaultValue = null)]
        public string DeviceName { get; set; }

        /// <summary>
        /// GetSelectedMe2100HeadstageSettings looks entries up by each value's SerialNumber, so
        /// every key has to equal its value's SerialNumber.
        /// </summary>
        public Dictionary<string, Me2100HeadstageSetting> HeadstageSettings { get; set; }

        public static readonly int MaxNumberOfMe2100Headstages = 4;

        public bool MultiHeadstageMode { get; set; }
        public bool IsMe2100MultiInstanceMode { get; set; }
        public string SelectedMultiInstanceSerialNumber { get; set; }

        /// <summary>
        /// DeviceName is left null here, while the other settings get the same defaults the named
        /// constructor uses.
        /// </summary>
        public Me2100ScuSettings()
        {
            Version = 1;
            HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();
            MultiHeadstageMode = true;
            IsMe2100MultiInstanceMode = false;
            SelectedMultiInstanceSerialNumber = string.Empty;
        }
        
        public Me2100ScuSettings(string deviceName)
        {
            Version = 1;
            HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();
            MultiHeadstageMode = true;
            IsMe2100MultiInstanceMode = false;
            SelectedMultiInstanceSerialNumber = string.Empty;
            DeviceName = deviceName;
        }

        /// <summary>
        /// Keeps the first setting for each serial number and skips later repeats. For serials A,
        /// B, A the dictionary ends with A and B, and the result is a failure whose message ends in
        /// "A, ". The unique entries stay stored even then. An empty list gives an empty dictionary
        /// and an OK result.
        /// </summary>
        public DeviceResult CreateHeadstageSettingsFromScan(List<Me2100HeadstageSetting> headstageIDs)
        {
            bool sameSnFound = false;
            string sameSnStr = "Headstage serial number found multiple times: ";

            // A fresh dictionary, so entries from an earlier scan or Read are dropped rather than
            // merged.
            HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();

            foreach (var headstageSetting in headstageIDs)
            {
                if (HeadstageSettings.ContainsKey(headstageSetting.SerialNumber))
                {
                    sameSnFound = true;
                    sameSnStr += headstageSetting.SerialNumber;
                    sameSnStr += ", ";
                    continue;
                }
                HeadstageSettings.Add(headstageSetting.SerialNumber, headstageSetting);
            }

            if (sameSnFound)
            {
                return DeviceResult.CreateFailResult(sameSnStr);
            }

            return DeviceResult.CreateOkResult();
        }

        public int GetNumberOfSelectedMe2100Headstages()
        {
            int numberOfSelectedHeadstages = 0;
            foreach (KeyValuePair<string, Me2100HeadstageSetting> hs in HeadstageSettings)
            {
                if (hs.Value.Selected)
                {
                    numberOfSelectedHeadstages += 1;
                }
            }
            return numberOfSelectedHeadstages;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the serial number is not a key.
        /// </summary>
        public void SetChannelSelected(string serialNumber, bool selected, int hardwareID)
        {
            HeadstageSettings[serialNumber].ChannelSelection[hardwareID] = selected;
        }

        /// <summary>
        /// Collects the selected serials first, then maps each back to its dictionary entry, in
        /// dictionary enumeration order.
        /// </summary>
        public List<Me2100HeadstageSetting> GetSelectedMe2100HeadstageSettings()
        {
            List<string> selectedSerialNumbers = GetSelectedMe2100HeadstageSerials();
            List<Me2100HeadstageSetting> selectedHeadstageSettings = new List<Me2100HeadstageSetting>();
            foreach (string serial in selectedSerialNumbers)
            {
                selectedHeadstageSettings.Add(HeadstageSettings[serial]);
            }
            return selectedHeadstageSettings;
        }

        private List<string> GetSelectedMe2100HeadstageSerials()
        {
            List<string> selectedSerialNumbers = new List<string>();
            foreach (KeyValuePair<string, Me2100HeadstageSetting> hs in HeadstageSettings)
            {
                if (!hs.Value.Selected) continue;
                selectedSerialNumbers.Add(hs.Value.SerialNumber);
            }
            return selectedSerialNumbers;
        }

        /// <summary>
        /// Emits the root element with a Version attribute, then the four scalar elements in a
        /// fixed order. After that comes HeadstageSettings with a Count attribute and one
        /// item/key/value group per entry. Read uses Count, not the number of children, to know how
        /// many items to consume.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("MultiHeadstageMode", MultiHeadstageMode.ToString());
            writer.WriteElementString("IsMe2100MultiInstanceMode", IsMe2100MultiInstanceMode.ToString());
            writer.WriteElementString("SelectedMultiInstanceSerialNumber", SelectedMultiInstanceSerialNumber);
            writer.WriteElementString("DeviceName", DeviceName);
            writer.WriteStartElement("HeadstageSettings");
            writer.WriteAttributeString("Count", HeadstageSettings.Count.ToString());

            foreach (KeyValuePair<string, Me2100HeadstageSetting> kvp in HeadstageSettings)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                writer.WriteString(kvp.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                kvp.Value.Write(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement(); // Me2100Settings
        }

        /// <summary>
        /// Walks nodes until the root end tag. It clears the dictionary first, so only headstages
        /// present in the XML remain. An empty element reached at the top of the loop is skipped,
        /// and its property keeps its current value.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Dictionary<string, Me2100HeadstageSetting> headstageSettings = HeadstageSettings;
            headstageSettings.Clear();

            reader.MoveToContent();
            do
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                    break;

                if (reader.NodeType != XmlNodeType.Element) continue;
                if (reader.IsEmptyElement)
                    continue;


                if (!reader.IsStartElement()) continue;

                if (reader.Name == Name)
                {
                    string version = reader.GetAttribute("Version");
                    Version = Int32.Parse(version);
                }
                // These are separate ifs rather than else-ifs. ReadElementString leaves the reader
                // on the following node, so when that node is the next expected element, the next
                // check handles it in the same pass. Otherwise reader.Read() brings it up on a
                // later pass.
                if (reader.Name == "MultiHeadstageMode")
                {
                    string value = reader.ReadElementString();
                    // Boolean.Parse accepts the "True"/"False" text from Write case-insensitively
                    // and throws on anything else.
                    MultiHeadstageMode = Boolean.Parse(value);
                }
                if (reader.Name == "IsMe2100MultiInstanceMode")
                {
                    string value = reader.ReadElementString();
                    IsMe2100MultiInstanceMode = Boolean.Parse(value);
                }

                if (reader.Name == "SelectedMultiInstanceSerialNumber")
                {
                    SelectedMultiInstanceSerialNumber = reader.ReadElementString();
                }

                if (reader.Name == "DeviceName")
                {
                    DeviceName = reader.ReadElementString();
                }

                if (reader.Name == "HeadstageSettings")
                {
                    string countStr = reader.GetAttribute("Count");
                    // Without a Count attribute, no headstages are loaded.
                    if (countStr == null) continue;
                    int count = Int32.Parse(countStr);
                    // Steps from the start tag onto its first child, so ReadStartElement("item")
                    // can begin there. After the last item, the reader is on the HeadstageSettings
                    // end tag, which the outer loop passes over.
                    if (!reader.IsEmptyElement)
                        reader.Read();
                    for (int i = 0; i < count; i++)
                    {
                        reader.ReadStartElement("item");

                        reader.ReadStartElement("key");
                        string serialNumber = reader.ReadString();
                        reader.ReadEndElement();

                        reader.ReadStartElement("value");
                        // The value element must wrap one Me2100HeadstageSetting element, whose
                        // content hs.Read consumes. The three ReadEndElement calls then close it,
                        // value and item in turn.
                        reader.ReadStartElement("Me2100HeadstageSetting");
                        Me2100HeadstageSetting hs = new Me2100HeadstageSetting();
                        hs.Read(reader);
                        reader.ReadEndElement();
                        reader.ReadEndElement();

                        reader.ReadEndElement();

                        // Dictionary.Add throws ArgumentException if a key appears twice in the
                        // XML.
                        HeadstageSettings.Add(serialNumber, hs);
                    }
                }
            }
            while (reader.Read());
        }

        /// <summary>
        /// Builds one info per entry, in enumeration order. Connected headstages are typed Neuro
        /// and take their connector index as timeslot. Disconnected ones become placeholders with
        /// an empty serial and timeslot -1, so list positions stay aligned with the entries.
        /// </summary>
        public List<W2100StgInfo> GetMe2100StgInfos()
        {
            List<W2100StgInfo> headstages = new List<W2100StgInfo>();

            foreach (KeyValuePair<string, Me2100HeadstageSetting> hs in HeadstageSettings)
            {
                W2100StgInfo stgInfo;

                if (hs.Value.Connected)
                {
                    EnW2100StimulationType stgType = EnW2100StimulationType.Neuro;
                    stgInfo = new W2100StgInfo
                    {
                        CurrentRangeInNanoAmp = hs.Value.Me2100CurrentRangeInNanoAmp,
                        CurrentResolutionInNanoAmp = hs.Value.Me2100CurrentResolutionInNanoAmp,
                        VoltageRangeInMicroVolt = hs.Value.Me2100VoltageRangeInMicroVolt,
                        VoltageResolutionInMicroVolt = hs.Value.Me2100VoltageResolutionInMicroVolt,
                        TimeResolutionInNanoSeconds = hs.Value.Me2100TimeResolutionInNanoSeconds,
                        SerialNumber = hs.Value.SerialNumber,
                        StimulationType = stgType,
                        TimeslotNumber = hs.Value.HeadstageConnectorIndex,
                        ConsecutiveHeadstageIndex = hs.Value.ConsecutiveHeadstageIndex,
                        DacVoltageRange = hs.Value.DacVoltageRange,
                        DacVoltageResolution = hs.Value.DacVoltageResolution,
                        DacCurrentRange = hs.Value.DacCurrentRange,
                        DacCurrentResolution = hs.Value.DacCurrentResolution,
                        DacBits = hs.Value.DacBits
                    };
                }
                else
                {
                    stgInfo = new W2100StgInfo
                    {
                        SerialNumber = string.Empty,
                        TimeslotNumber = -1
                    };
                }
                headstages.Add(stgInfo);
            }

            return headstages;
        }

        /// <summary>
        /// Each entry in the new dictionary is a new Me2100HeadstageSetting built from the source
        /// entry, so adding or removing entries on the copy leaves this instance's dictionary
        /// unchanged.
        /// </summary>
        public Me2100ScuSettings Copy()
        {
            Me2100ScuSettings mescu = new Me2100ScuSettings(DeviceName);
            mescu.HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();

            foreach (var kvp in HeadstageSettings)
            {
                mescu.HeadstageSettings.Add(kvp.Key, new Me2100HeadstageSetting(kvp.Value));
            }

            mescu.Version = Version;
            mescu.MultiHeadstageMode = MultiHeadstageMode;
            mescu.IsMe2100MultiInstanceMode = IsMe2100MultiInstanceMode;
            mescu.SelectedMultiInstanceSerialNumber = SelectedMultiInstanceSerialNumber;

            return mescu;
        }

        public List<int> GetStgTimeslotNumbersOrConnectorIndices()
        {
            // Includes -1 for disconnected headstages. Entries on connectors 0 and 2, with a
            // disconnected one enumerated between them, give [0, -1, 2].
            return GetMe2100StgInfos().Select(stg => stg.TimeslotNumber).ToList();
        }

        /// <summary>
        /// Connected headstages are always typed Neuro by GetMe2100StgInfos, so their timeslots are
        /// always kept. A placeholder counts only if its default stimulation type is Neuro or Opto.
        /// </summary>
        public List<int> GetValidStimulationTimeslotNumbers()
        {
            List<int> validTimeslots = new List<int>();
            foreach (W2100StgInfo stg in GetMe2100StgInfos())
            {
                switch (stg.StimulationType)
                {
                    case EnW2100StimulationType.Neuro:
                    case EnW2100StimulationType.Opto:
                        validTimeslots.Add(stg.TimeslotNumber);
                        break;
                }
            }
            return validTimeslots;
        }
    }

}
