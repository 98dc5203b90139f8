/*
 * Holds per-headstage channel data: a serial number, a channel count and a list of electrode
 * entries. Each entry pairs a hardware ID with its place in the channel order and its electrode
 * type. A separate list class collects these headstage records for enumeration with foreach.
 */
using System.Collections.Generic;

namespace Branelor.MeaConfigurations
{
    public class HeadstageChannelLayoutInfo
    {
        public string SerialNumber { get; set; }
        public int NumberOfChannels { get; set; }
        /// <summary>
        /// Computed once in the constructor from a channel count of 0; setting NumberOfChannels
        /// later does not update it.
        /// </summary>
        public bool IsEmpty { get; private set; }
        /// <summary>
        /// Created empty in the constructor and only appended to, so entries keep insertion order.
        /// </summary>
        public List<HeadstageElectrodeInfo> HeadstageElectrodeInfos { get; }

        public HeadstageChannelLayoutInfo(string serialNumber, int numberOfChannels)
        {
            SerialNumber = serialNumber;
            NumberOfChannels = numberOfChannels;
            HeadstageElectrodeInfos = new List<HeadstageElectrodeInfo>();
            IsEmpty = (NumberOfChannels == 0);
        }

        public void AddHeadstageElectrodeInfo(HeadstageElectrodeInfo hei)
        {
            HeadstageElectrodeInfos.Add(hei);
        }
    }

    public class HeadstageElectrodeInfo
    {
        public int HardwareID { get; private set; }
        public int IndexInChannelOrder { get; private set; }
        public MeaElectrode.EnElectrodeType ElectrodeType { get; private set; }

        public HeadstageElectrodeInfo(int hardwareID, int indexInChannelOrder, MeaElectrode.EnElectrodeType electrodeType)
        {
            HardwareID = hardwareID;
            IndexInChannelOrder = indexInChannelOrder;
            ElectrodeType = electrodeType;
        }
    }

    /// <summary>
    /// The enumeration is non-generic and yields object, so a foreach must name the element type to
    /// get a cast; records come out in the order they were added.
    /// </summary>
    public class HeadstageChannelLayoutInfoList : System.Collections.IEnumerable
    {
        List<HeadstageChannelLayoutInfo> layoutInfos;

        public HeadstageChannelLayoutInfoList()
        {
            layoutInfos = new List<HeadstageChannelLayoutInfo>();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return layoutInfos.GetEnumerator();
        }

        public void AddHeadstageChannelLayoutInfo(HeadstageChannelLayoutInfo i)
        {
            layoutInfos.Add(i);
        }
    }

}
