/*
 * Holds the mapping from hardware channel IDs to MultiWellID (array index, electrode ID) pairs for
 * one MEA, plus a list of extra channels that have no hardware ID. The mapping is filled in one of
 * several ways: parsed from a routing XML document, built from electrode descriptions, numbered in
 * sequence by the CreateStandardRouting overloads, or derived from a multi-linear layout. The
 * Create methods replace ChannelRouting but leave AdditionalChannels alone; only ReadXml and the
 * constructor reset both. Query and copy methods then filter by array index or clone the routing,
 * and CopyAndSwap replaces one array's channels.
 */
using CaldaNor;
using System.Xml.Linq;
using System.Collections.Generic;
using System;

namespace Branelor.MeaConfigurations
{
    public class MeaChannelRouting
    {
        public int Version { get; private set; }
        public string MeaID { get; private set; }

        /// <summary>
        /// mapping between HWID and well/electrode id
        /// </summary>
        public BiDirectionalDictionary<int, MultiWellID> ChannelRouting { get; set; }
        /// <summary>
        /// Holds channels read with hardware ID -1, kept out of ChannelRouting. Only ReadXml fills
        /// this list, though Copy and CopyAndSwap carry it over.
        /// </summary>
        public List<MultiWellID> AdditionalChannels { get; set; }

        public MeaChannelRouting()
        {
            Version = 1; //New or not valid configuration with version number
            AdditionalChannels = new();
            ChannelRouting = new();
        }

        public void ReadXml(XDocument xDoc)
        {
            // Both collections are reset before parsing. On a document whose root is missing or is
            // not BranelorMeaChannelRouting, the routing ends up empty while MeaID and Version
            // keep their earlier values.
            ChannelRouting = new();
            AdditionalChannels = new();

            var rootElement = xDoc.Root;
            if (rootElement != null && rootElement.Name == "BranelorMeaChannelRouting")
            {
                // A missing Header, MeaID, Version or Channels element makes a chained Element
                // call return null and the next access throw NullReferenceException. Non-numeric
                // text makes int.Parse throw FormatException, leaving the channels parsed so far
                // in place.
                MeaID = rootElement.Element("Header").Element("MeaID").Value;
                Version = int.Parse(rootElement.Element("Header").Element("Version").Value);
                foreach (var channelElement in rootElement.Element("Channels").Elements("Channel"))
                {
                    int hardwareId = int.Parse(channelElement.Element("ID").Value);
                    int arrayIndex = int.Parse(channelElement.Element("ArrayIndex").Value);
                    int electrodeId = int.Parse(channelElement.Element("ElectrodeID").Value);
                    // An ID of -1 marks a channel with no hardware input, which is stored by array
                    // and electrode alone.
                    if (hardwareId == -1)
                    {
                        AdditionalChannels.Add(new MultiWellID(arrayIndex, electrodeId));
                    }
                    else
                    {
                        ChannelRouting.Add(hardwareId, new MultiWellID(arrayIndex, electrodeId));
                    }
                }
            }
        }

        public void CreateRoutingFromElectrodeDescription(List<MeaElectrode> electrodes)
        {
            // Uses each electrode's stored HardwareID as the key. Electrodes built by the
            // MeaElectrode constructors or by ReadXml carry -1 until SetHardwareID is called.
            ChannelRouting= new();
            foreach (MeaElectrode el in electrodes)
            {
                int hardwareId = el.HardwareID;
                int electrodeId = el.ID;
                ChannelRouting.Add(hardwareId, new MultiWellID(el.ArrayIndex, electrodeId));
            }
        }

        public void CreateStandardRouting(List<int> hwids)
        {
            ChannelRouting = new();
            // Electrode IDs follow list position on array 0: hwids [5, 9] map 5 to (0,0) and 9 to
            // (0,1).
            for (int i = 0; i < hwids.Count; i++)
            {
                int hardwareId = hwids[i];
                int electrodeId = i;
                ChannelRouting.Add(hardwareId, new MultiWellID(0, electrodeId));
            }
        }

        public void CreateStandardRouting(int numChannels, int offset)
        {
            ChannelRouting = new();
            // Hardware IDs run consecutively from offset: numChannels 3 with offset 10 maps 10, 11
            // and 12 to electrodes 0, 1 and 2 on array 0.
            for (int i = 0; i < numChannels; i++)
            {
                int hardwareId = offset + i;
                int electrodeId = i;
                ChannelRouting.Add(hardwareId, new MultiWellID(0, electrodeId));
            }
        }

        public void CreateStandardRouting(Dictionary<int, bool> electrodes)
        {
            ChannelRouting = new();
            // electrodeId counts every entry, enabled or not, so disabled entries leave gaps. For
            // example, {3:true, 4:false, 7:true} maps 3 to electrode 0 and 7 to electrode 2.
            // Numbering follows the dictionary's enumeration order.
            int electrodeId = 0;
            foreach (var electrode in electrodes)
            {
                if (electrode.Value == true)
                {
                    int hardwareId = electrode.Key;
                    int arrayNumber = 0;
                    int index = electrodeId;
                    ChannelRouting.Add(hardwareId, new MultiWellID(arrayNumber, index));
                }

                electrodeId++;
            }
        }

        public void CreateFromMultiLinear(MultiLinearLayoutInfo multiLinear)
        {
            ChannelRouting = new();
            // The array index is the serial number's position, and the electrode ID is the
            // hardware ID's position within that serial's list. For example, the second ID under
            // the first serial becomes (0, 1).
            foreach (var serialNumber in ForeachHelper.WithIndex(multiLinear.GetSerialNumbers()))
            {
                foreach (var hardwareId in ForeachHelper.WithIndex(multiLinear.GetHardwareIDsForSerialNumber(serialNumber.Value)))
                {
                    ChannelRouting.Add(hardwareId.Value, new MultiWellID(serialNumber.Index, hardwareId.Index));
                }
            }
        }

        public List<Tuple<int, int>> GetIDsForArray(int arrayIndex)
        {
            List<Tuple<int, int>> res = new();
            // Returns (hardware ID, electrode ID) pairs in the dictionary's enumeration order.
            foreach (var el in ChannelRouting)
            {
                if (el.Value.ArrayID != arrayIndex)
                    continue;
                Tuple<int, int> id = Tuple.Create(el.Key, el.Value.ElectrodeID);
                res.Add(id);
            }
            return res;
        }

        public MeaChannelRouting GetSingleWellRoutingForArray(int arrayIndex)
        {
            // The result gets no additional channels and re-bases the array to index 0, passing
            // the original index as the third MultiWellID argument.
            MeaChannelRouting singleWell = new()
            {
                Version = this.Version, //Keep original Version
                MeaID = this.MeaID
            };
            singleWell.ChannelRouting = new();
            foreach (var el in ChannelRouting)
            {
                if (el.Value.ArrayID != arrayIndex)
                    continue;
                MultiWellID en = new MultiWellID(0, el.Value.ElectrodeID, arrayIndex);
                singleWell.ChannelRouting.Add(el.Key, en);
            }

            return singleWell;
        }

        public MeaChannelRouting Copy()
        {
            MeaChannelRouting res = new();
            // Each entry goes through its Copy method rather than being added by reference.
            foreach (var et in AdditionalChannels)
                res.AdditionalChannels.Add(et.Copy());
            foreach (var et in ChannelRouting)
                res.ChannelRouting.Add(et.Key, et.Value.Copy());
            res.MeaID = MeaID;
            res.Version = Version;
            return res;
        }

        public MeaChannelRouting CopyAndSwap(int swapArrayIndex, List<int> hwidsForSwappedArray)
        {
            MeaChannelRouting res = new();
            foreach (var et in AdditionalChannels)
                res.AdditionalChannels.Add(et.Copy());
            // All channels of the swapped array are dropped first, then re-added from
            // hwidsForSwappedArray with electrode IDs taken from list position. For example,
            // swapArrayIndex 2 with [40, 41] maps 40 to (2,0) and 41 to (2,1), while other arrays
            // keep their entries.
            foreach (var et in ChannelRouting)
            {
                if (et.Value.ArrayID == swapArrayIndex)
                    continue;
                res.ChannelRouting.Add(et.Key, et.Value.Copy());
            }
            for (int i = 0; i < hwidsForSwappedArray.Count; i++)
            {
                int hwid = hwidsForSwappedArray[i];
                int arrayIndex = swapArrayIndex;
                int electrodeId = i;
                res.ChannelRouting.Add(hwid, new MultiWellID (arrayIndex, electrodeId));
            }   
            res.MeaID = MeaID;
            res.Version = Version;
            return res;
        }
    }
}
