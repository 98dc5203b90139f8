/*
 * Keeps a per-hardware-ID channel state, plus headstage details keyed by integer, and serializes
 * both to XML through YaxSerialization. Callers fill the map with Add, SetChannelSelected or
 * GenerateMapFromHwIDs, merge in another map's selection with GenerateMapWithSelection, and read
 * back counts or selected IDs. Copy and CopyForHardwareIDs return maps with their own dictionaries
 * and HeadstageInfo objects, so later edits to one map do not reach the other. The compare methods
 * report IDs that appear, vanish or change selection between two maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaNor;
using NorneMex.Utilities;
using YAXLib;

namespace NorneMex.Core.Streams
{
    public class ChannelStateMap
    {
        /// <summary>
        /// Values are Unknown 0, Disabled 1, Selected 2, Unselected 3; each alias shares the number
        /// of Selected or Unselected, so a check against Selected also matches Enabled, Shown,
        /// Active and the rest.
        /// </summary>
        public enum EnChannelState
        {
            Unknown, Disabled, Selected, Unselected,

            // the names other parts give the selected and the unselected state
            Enabled = Selected, SelectedForStream = Selected, Shown = Selected, Active = Selected, HasData = Selected, BACKGROUND = Selected,
            NotSelected = Unselected, UnselectedForStream = Unselected, ConstantZero = Unselected
        }

        /// <summary>
        /// Gets the dictionary that holds the map for the different Hardware IDs as well as the state in which they are configured. <see cref="EnChannelState"/>
        /// </summary>
        /// <value>
        /// The Dictionary containing the Hardware IDs as keys and the respective states as value.
        /// </value>
        [YAXDictionary(
            EachPairName = "ChannelState",
            KeyName = "HardwareID",
            ValueName = "State"
        )]
        public Dictionary<int, EnChannelState> ChannelIDs { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public Dictionary<int, HeadstageInfo> HeadstageInfos { get; set; }

        public ChannelStateMap()
        {
            ChannelIDs = new Dictionary<int, EnChannelState>();
            HeadstageInfos = new Dictionary<int, HeadstageInfo>();
        }

        /// <summary>
        /// Keeps only IDs found both in this map and in hwIDs; IDs in hwIDs that this map lacks are
        /// not added. Example: map {1:Selected, 2:Unselected, 3:Disabled} with hwIDs [2, 3, 9]
        /// gives {2:Unselected, 3:Disabled}. HeadstageInfos are copied in full, not filtered by
        /// hwIDs.
        /// </summary>
        public ChannelStateMap CopyForHardwareIDs(List<int> hwIDs)
        {
            var retVal = new ChannelStateMap();

            // create new dictionary for ChannelIDs
            var dictCopy = new Dictionary<int, EnChannelState>();
            foreach (var hwId in ChannelIDs.Keys)
            {
                if (hwIDs.Contains(hwId) == false)
                    continue;

                dictCopy[hwId] = ChannelIDs[hwId];
            }

            retVal.ChannelIDs = dictCopy;

            // copy HeadstageInfo
            if (null != HeadstageInfos)
            {
                // Each HeadstageInfo is cloned, so the copy shares no headstage objects; a null
                // source leaves the copy's dictionary empty, not null.
                foreach (var hsInfo in HeadstageInfos)
                    retVal.HeadstageInfos.Add(hsInfo.Key, hsInfo.Value.Copy());
            }

            return retVal;
        }

        public ChannelStateMap Copy()
        {
            var retVal = new ChannelStateMap();

            // create new dictionary for ChannelIDs
            var dictCopy = new Dictionary<int, EnChannelState>();
            foreach (var hwId in ChannelIDs.Keys)
                dictCopy[hwId] = ChannelIDs[hwId];

            retVal.ChannelIDs = dictCopy;

            // copy HeadstageInfo
            if (null != HeadstageInfos)
            {
                foreach (var hsInfo in HeadstageInfos)
                    retVal.HeadstageInfos.Add(hsInfo.Key, hsInfo.Value.Copy());
            }

            return retVal;
        }

        public void Add(int channelID, EnChannelState state)
        {
            ChannelIDs[channelID] = state;
        }

        public void SetChannelSelected(int hwid, bool selected)
        {
            ChannelIDs[hwid] = selected ? EnChannelState.Selected : EnChannelState.Unselected;
        }

        /// <summary>
        /// Loops over a snapshot of the keys so values can be written during the loop; Disabled and
        /// Unknown entries are switched too, and returning this allows chaining.
        /// </summary>
        public ChannelStateMap SetAllChannelsSelected(bool selected)
        {
            foreach (var key in new List<int>(ChannelIDs.Keys))
                ChannelIDs[key] = selected ? EnChannelState.Selected : EnChannelState.Unselected;

            return this;
        }

        /// <summary>
        /// For each ID of this map: if the other map has Unselected it becomes Disabled; else if
        /// this map has Unselected it becomes Disabled only when the other has Disabled; otherwise
        /// it takes the other map's state. Example: this {1:Selected, 2:Unselected, 3:Selected},
        /// other {1:Unselected, 2:Disabled, 3:Selected} gives {1:Disabled, 2:Disabled, 3:Selected}.
        /// Every ID here must exist in the other map or the lookup throws KeyNotFoundException; IDs
        /// only in the other map are ignored.
        /// </summary>
        public void GenerateMapWithSelection(ChannelStateMap channelStateMapFromOutPort)
        {
            foreach (int vendorid in new List<int>(ChannelIDs.Keys))
            {
                if (channelStateMapFromOutPort.ChannelIDs[vendorid] == EnChannelState.Unselected)
                {
                    ChannelIDs[vendorid] = EnChannelState.Disabled;
                }
                else if (ChannelIDs[vendorid] == EnChannelState.Unselected)
                {
                    if (channelStateMapFromOutPort.ChannelIDs[vendorid] == EnChannelState.Disabled)
                        ChannelIDs[vendorid] = EnChannelState.Disabled;
                }
                else
                    ChannelIDs[vendorid] = channelStateMapFromOutPort.ChannelIDs[vendorid];
            }
        }

        /// <summary>
        /// Every ID in allHwIDs starts as Disabled, then each ID in selectedHwIDs becomes Selected;
        /// a duplicate in allHwIDs makes Add throw, while a selected ID missing from allHwIDs is
        /// still added. Example: all [1, 2, 3], selected [2] gives {1:Disabled, 2:Selected,
        /// 3:Disabled}.
        /// </summary>
        public void GenerateMapFromHwIDs(List<int> allHwIDs, List<int> selectedHwIDs)
        {
            ChannelIDs.Clear();
            foreach (var hwid in allHwIDs)
                ChannelIDs.Add(hwid, EnChannelState.Disabled);

            foreach (var hwid in selectedHwIDs)
                ChannelIDs[hwid] = EnChannelState.Selected;
        }

        /// <summary>
        /// Compares only the ID sets, not states: first list is IDs in c but not here, second is
        /// IDs here but not in c. Example: this {1, 2}, c {2, 3} gives ([3], [1]).
        /// </summary>
        public (List<int>, List<int>) CompareHwIDs(ChannelStateMap c)
        {
            var hwIDsCopyFrom = new List<int>(ChannelIDs.Keys);
            var hwIDsCopyTo = new List<int>(c.ChannelIDs.Keys);

            var newOnes = hwIDsCopyTo.Except(hwIDsCopyFrom).ToList();
            var vanishedOnes = hwIDsCopyFrom.Except(hwIDsCopyTo).ToList();

            return (newOnes, vanishedOnes);
        }

        /// <summary>
        /// Only IDs present in both maps are checked. The first returned list holds IDs Selected in
        /// c but not here, the second IDs Selected here but not in c; Disabled, Unselected and
        /// Unknown all count as not selected. Example: c {1:Selected, 2:Disabled}, this
        /// {1:Unselected, 2:Selected} gives ([1], [2]).
        /// </summary>
        public (List<int>, List<int>) CompareSelectedHwIDs(ChannelStateMap c)
        {
            var newOnes = new List<int>();
            var vanishedOnes = new List<int>();

            foreach (var item in c.ChannelIDs)
            {
                foreach (var targetItem in ChannelIDs)
                {
                    if (item.Key == targetItem.Key)
                    {
                        if(item.Value != ChannelStateMap.EnChannelState.Selected 
                            && targetItem.Value == ChannelStateMap.EnChannelState.Selected)
                        {
                            newOnes.Add(item.Key);
                        }
                        if(item.Value == ChannelStateMap.EnChannelState.Selected
                            && targetItem.Value != ChannelStateMap.EnChannelState.Selected)
                        {
                            vanishedOnes.Add(item.Key);
                        }
                    }
                }
            }
            return (vanishedOnes, newOnes);
        }

        public int GetNumberOfChannels()
        {
            return ChannelIDs.Count;
        }

        public int GetNumberOfSelectedChannels()
        {
            int num = 0;
            foreach (var channel in ChannelIDs)
            {
                if (channel.Value == EnChannelState.Selected)
                    num += 1;
            }
            return num;
        }

        public List<int> GetSelectedChannelIDs()
        {
            var selectedChannelIDs = new List<int>();
            foreach (var channel in ChannelIDs)
            {
                if (channel.Value == EnChannelState.Selected)
                    selectedChannelIDs.Add(channel.Key);
            }
            return selectedChannelIDs;
        }

        /// <summary>
        /// Generates the xml string describing the Object ChannelStateMap.
        /// </summary>
        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out ChannelStateMap channelState)
        {
            return YaxSerialization.FromXmlString(xmlString, out channelState);
        }

        public class HeadstageInfo
        {
            public string HeadstageSerialNumber { get; set; }

            public int HeadstageConnectorIndex { get; set; }

            public int ConsecutiveHeadstageIndex { get; set; }

            public HeadstageInfo()
            {
            }

            public HeadstageInfo(string serial, int connectorIndex, int consecutiveIndex)
            {
                HeadstageSerialNumber = serial;
                HeadstageConnectorIndex = connectorIndex;
                ConsecutiveHeadstageIndex = consecutiveIndex;
            }

            public HeadstageInfo Copy()
            {
                return new HeadstageInfo(HeadstageSerialNumber, HeadstageConnectorIndex, ConsecutiveHeadstageIndex);
            }
        }
    }
}
