/*
 * Maps headstages, keyed by serial number, to lists of channels that each carry a hardware ID, a
 * per-headstage offset, a label and an electrode type. The two static builders fill the map from
 * per-headstage descriptions, giving each headstage an offset of its position times
 * headstageOffset. Lookups walk the map in its key enumeration order, so positional indexes from
 * GetSerialNumbers, GetIndexFromSerialNumber and GetIndexFromHardewareIDWithOffset all refer to
 * that same order. Stored hardware IDs include the offset, and GetHardwareIDWithoutOffset and
 * GetHardwareIDWithOffsetFromIndex convert between offset and local IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MultiLinearLayoutInfo
    {
        /// <summary>
        /// YAXLib writes each entry as a HeadstageInfo element holding the SerialNumber key and its
        /// MultiLinearChannels list.
        /// </summary>
        [YAXDictionary(EachPairName = "HeadstageInfo", KeyName = "SerialNumber", ValueName = "MultiLinearChannels")]
        public Dictionary<string, List<MultiLinearChannel>> MultiLinear { get; set; }



        public MultiLinearLayoutInfo()
        {
            this.MultiLinear = new Dictionary<string, List<MultiLinearChannel>>();
        }

        /// <summary>
        /// Stores the given dictionary reference itself, so changes made through this object also
        /// appear in the caller's dictionary.
        /// </summary>
        public MultiLinearLayoutInfo(Dictionary<string, List<MultiLinearChannel>> multiLinear)
        {
            this.MultiLinear = multiLinear;
        }

        public void Add(string serialNumber, List<MultiLinearChannel> channels)
        {
            // Dictionary.Add throws if the serial number is already present, so each headstage can
            // be added only once.
            this.MultiLinear.Add(serialNumber, channels);
        }

        /// <summary>
        /// Each tuple must list at least as many electrode types as its channel count, because
        /// channel index i reads enElectrodeTypes[i].
        /// </summary>
        public static void CreateLayoutInfoFromHeadstageInfo(List<(string serialNumber, int channels, List<MeaElectrode.EnElectrodeType> enElectrodeTypes)> channelLayout,
                                                        out MultiLinearLayoutInfo multiLinear,
                                                        int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int offset = 0;
           
            foreach ((string serialNumber, int channels, List<MeaElectrode.EnElectrodeType> enElectrodeTypes) headstage in channelLayout)
            {
                var headstageChannels = new List<MultiLinearChannel>();
                for (int i = 0; i < headstage.channels; i++)
                {
                    // IDs are numbered locally and shifted by position. With headstageOffset 32,
                    // the second headstage (offset 1) gives channel i=0 hardware ID 32, offset 32
                    // and label B_1, since Convert.ToChar(1 + 65) is 'B'.
                    int hwid = i + offset * headstageOffset;
                    string label = $"{Convert.ToChar(offset + 65)}_{i + 1}";
                 
                    headstageChannels.Add(new MultiLinearLayoutInfo.MultiLinearChannel(hwid, offset * headstageOffset, label, headstage.enElectrodeTypes[i]));
                }

                multiLinear.Add(headstage.serialNumber, headstageChannels);

                offset++;
            }
        }

        /// <summary>
        /// Unlike the tuple version, hardware IDs and label letters come from each electrode info,
        /// and only the stored Offset derives from the headstage's position.
        /// HeadstageElectrodeInfos must hold at least NumberOfChannels entries.
        /// </summary>
        public static void CreateLayoutInfoFromHeadstageInfoNew(HeadstageChannelLayoutInfoList channelLayout,
                                                       out MultiLinearLayoutInfo multiLinear,
                                                       int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int offset = 0;

            foreach (HeadstageChannelLayoutInfo headstage in channelLayout)
            {
                var headstageChannels = new List<MultiLinearChannel>();
                for (int i = 0; i < headstage.NumberOfChannels; i++)
                {
                    int hwid = headstage.HeadstageElectrodeInfos[i].HardwareID;
                    // An IndexInChannelOrder of 0 yields letter A and 2 yields C, while the number
                    // after the underscore is the channel's one-based position within this
                    // headstage.
                    int val = headstage.HeadstageElectrodeInfos[i].IndexInChannelOrder + 65;
                    string label = $"{Convert.ToChar(val)}_{i + 1}";

                    headstageChannels.Add(new MultiLinearLayoutInfo.MultiLinearChannel(hwid, offset * headstageOffset, label, headstage.HeadstageElectrodeInfos[i].ElectrodeType));
                }

                multiLinear.Add(headstage.SerialNumber, headstageChannels);

                offset++;
            }
        }

        

        /// <summary>
        /// Stops at the first channel with a matching hardware ID across all headstages, and an
        /// unknown ID changes nothing.
        /// </summary>
        public void UpdateElectrodeType(int hwid, MeaElectrode.EnElectrodeType enElectrodeType)
        {
            foreach (var serialNumberWithChannelList in this.MultiLinear)
            {
                MultiLinearLayoutInfo.MultiLinearChannel channel = serialNumberWithChannelList.Value.Find(c => c.HwID == hwid);
                if (channel != null)
                {
                    channel.EnElectrodeType = enElectrodeType;
                    return;
                }
            }
        }

        public MeaElectrode.EnElectrodeType GetElectrodeTypeFromHardwareID(int hwid)
        {
            foreach (var serialNumberWithChannelList in this.MultiLinear)
            {
                MultiLinearLayoutInfo.MultiLinearChannel channel = serialNumberWithChannelList.Value.Find(c => c.HwID == hwid);
                if (channel != null)
                {
                    return channel.EnElectrodeType;
                }
            }

            // Returned when no headstage holds the hardware ID.
            return MeaElectrode.EnElectrodeType.Unknown;
        }


        /// <summary>
        /// Concatenates hardware IDs headstage by headstage in enumeration order.
        /// GetAllChannelNames walks the same order, so both lists line up position by position.
        /// </summary>
        public List<int> GetAllHardwareIDs()
        {
            var hwIDs = new List<int>();
            foreach (var serialNumberWithChannelList in this.MultiLinear)
            {
                foreach (var channels in serialNumberWithChannelList.Value)
                {
                    hwIDs.Add(channels.HwID);
                }
            }

            return hwIDs;
        }

        public List<string> GetAllChannelNames()
        {
            var hwIDs = new List<string>();
            foreach (var serialNumberWithChannelList in this.MultiLinear)
            {
                foreach (var channels in serialNumberWithChannelList.Value)
                {
                    hwIDs.Add(channels.ChannelName);
                }
            }

            return hwIDs;
        }
        
        /// <summary>
        /// Returns the offset of the first channel whose hardware ID matches, or 0 when none does.
        /// </summary>
        public int GetHardwareIDOffset(int hwID)
        {
            foreach (var serialNumberWithChannelList in this.MultiLinear)
            {
                foreach (var listItem in serialNumberWithChannelList.Value)
                {
                    if (hwID == listItem.HwID)
                    {
                        return listItem.Offset;
                    }
                }
            }
            return 0;
        }

        public int GetHardwareIDWithoutOffset(int hardwareID)
        {
            // Because unknown IDs get offset 0, they come back unchanged, while a channel with
            // hardware ID 35 and offset 32 yields 3.
            var hwIDOffset = GetHardwareIDOffset(hardwareID);
            int hwID = hardwareID - hwIDOffset;
            return hwID;
        }

        public List<string> GetSerialNumbers()
        {
            return this.MultiLinear.Keys.ToList();
        }

        public int GetIndexFromSerialNumber(string serialNumber)
        {
            // Returns -1 for an unknown serial number.
            return GetSerialNumbers().IndexOf(serialNumber);
        }

        public List<int> GetHardwareIDsForSerialNumber(string serialNumber)
        {
            List<int> hwIDs = new List<int>();
            // The indexer throws KeyNotFoundException for a serial number that is not in the map.
            foreach (var info in this.MultiLinear[serialNumber])
            {
                hwIDs.Add(info.HwID);
            }

            return hwIDs;
        }

        /// <summary>
        /// Returns the stored IDs, which already include the offset, for the headstage at that key
        /// position. An index outside the key list throws ArgumentOutOfRangeException.
        /// </summary>
        public List<int> GetHardwareIDsWithOffsetFromIndex(int index)
        {
            var serialNumbers = GetSerialNumbers();
            var multiLinearChannels = this.MultiLinear[serialNumbers[index]];
            var returnList = new List<int>();
            for (int i = 0; i < multiLinearChannels.Count; i++)
            {
                returnList.Add(multiLinearChannels[i].HwID);
            }

            return returnList;
        }

        public int GetHardwareIDWithOffsetFromIndex(int index, int hwid)
        {
            var serialNumbers = GetSerialNumbers();
            var multiLinearChannels = this.MultiLinear[serialNumbers[index]];
            for (int i=0; i<multiLinearChannels.Count; i++)
            {
                // Matches the local ID by subtracting each channel's offset. At a headstage with
                // offset 32, hwid 3 finds the channel stored as 35 and returns 35, and no match
                // gives -1.
                if(multiLinearChannels[i].HwID - multiLinearChannels[i].Offset == hwid)
                {
                    return multiLinearChannels[i].HwID;
                }
            }

            return -1;
        }

        public string GetSerialNumberForHwID(int hwID)
        {
            foreach (var layout in this.MultiLinear)
            {
                foreach (var channel in layout.Value)
                {
                    if (channel.HwID == hwID)
                    {
                        return layout.Key;
                    }
                }
            }
            return string.Empty;
        }

        public int GetIndexFromHardewareIDWithOffset(int hwid)
        {
            // index counts headstages, not channels, so the result is the owning headstage's
            // position in key order, or -1 when no channel matches.
            int index = 0;
            foreach (var layout in this.MultiLinear)
            {
                foreach (var channel in layout.Value)
                {
                    if (channel.HwID == hwid)
                    {
                        return index;
                    }
                }
                index++;
            }
            return -1;
        }



        public class MultiLinearChannel
        {
            public int HwID { get; set; }
            public int Offset { get; set; }
            public string ChannelName { get; set; }
            /// <summary>
            /// When the element is absent from the XML, YAXLib raises no error and uses Recording
            /// instead.
            /// </summary>
            [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = MeaElectrode.EnElectrodeType.Recording)]
            public MeaElectrode.EnElectrodeType EnElectrodeType { get; set; }

            public MultiLinearChannel()
            {
            }

            public MultiLinearChannel(int hwid, int offset, string channelName, MeaElectrode.EnElectrodeType enElectrodeType)
            {
                this.HwID = hwid;
                this.Offset = offset;
                this.ChannelName = channelName;
                this.EnElectrodeType = enElectrodeType;
            }
        }
    }
}
