/*
 * Describes how electrode arrays are arranged in a multiwell layout: the outer grid of arrays, the
 * channel routing name, count and offset, a name prefix, and one ElectrodeArrayInfo per array.
 * Instances come from static factories for a single or linear array, or from a
 * MultiLinearLayoutInfo with one array per headstage. They also come from ReadXml over a Multiwell
 * element, or as derived copies through GetSingleWellInfoForArray and CopyAndSwap. Most properties
 * have private setters, so outside code changes them only through these routes.
 */
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MultiWellArrayInfo
    {
        public int ArrayGridColumns { get; private set; }
        public int ArrayGridRows { get; private set; }
        public string ChannelRoutingName { get; private set; }
        internal int ChannelRoutingNumChannels { get; set; }

        /// <summary>
        /// A layout document lacking ChannelRoutingOffset deserializes with 0 instead of raising an
        /// error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        internal int ChannelRoutingOffset { get; set; }
        public string NamePrefix { get; private set; }
        public List<ElectrodeArrayInfo> ElectrodeArrayInfos { get; private set; }

        public MultiWellArrayInfo()
        {
            this.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
        }

        /// <summary>
        /// Builds a 1 x 1 grid with one array named A whose display grid is at most 8 rows tall. 20
        /// channels give (19 / 8) + 1 = 3 columns and 8 rows, and 5 channels give 1 column and 5
        /// rows. 0 channels give 1 column and 0 rows, because integer division truncates -1 / 8 to
        /// 0.
        /// </summary>
        public static MultiWellArrayInfo GetSingleArrayInfo(int numChannels, string namePrefix)
        {
            MultiWellArrayInfo res = new MultiWellArrayInfo();
            res.ArrayGridColumns = 1;
            res.ArrayGridRows = 1;
            int numCols = ((numChannels - 1) / 8) + 1;
            int numRows = (numChannels >= 8) ? 8 : numChannels;
            res.ChannelRoutingName = "Standard";
            res.ChannelRoutingNumChannels = numChannels;
            res.ChannelRoutingOffset = 0;
            res.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            ElectrodeArrayInfo arrayInfo = new ElectrodeArrayInfo(0, "A", string.Empty, "", 0, 0, numCols, numRows,false,0);
            arrayInfo.NumberOfGroups = 0;// a single array info does not have any groups info
            res.ElectrodeArrayInfos.Add(arrayInfo);
            res.NamePrefix = namePrefix;

            return res;
        }

        /// <summary>
        /// Produces the same result as GetSingleArrayInfo for the same arguments.
        /// </summary>
        public static MultiWellArrayInfo GetLinearLayoutInfo(int numChannels, string namePrefix)
        {
            MultiWellArrayInfo res = new MultiWellArrayInfo();
            res.ArrayGridColumns = 1;
            res.ArrayGridRows = 1;
            int numCols = ((numChannels - 1) / 8) + 1;
            int numRows = (numChannels >= 8) ? 8 : numChannels;
            res.ChannelRoutingName = "Standard";
            res.ChannelRoutingNumChannels = numChannels;
            res.ChannelRoutingOffset = 0;
            res.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            ElectrodeArrayInfo arrayInfo = new ElectrodeArrayInfo(0, "A", string.Empty, "", 0, 0, numCols, numRows,false,0);
            arrayInfo.NumberOfGroups = 0;// a single array info does not have any groups info
            res.ElectrodeArrayInfos.Add(arrayInfo);
            res.NamePrefix = namePrefix;

            return res;
        }

        /// <summary>
        /// Builds a 1 x 1 single-well layout from every array whose ArrayIndex equals arrayIndex.
        /// Each match becomes a fresh single-array info that keeps its name, creation type,
        /// placeholder flag and display grid.
        /// </summary>
        public MultiWellArrayInfo GetSingleWellInfoForArray(int arrayIndex)
        {
            MultiWellArrayInfo singlewellInfo = new MultiWellArrayInfo();
            singlewellInfo.ArrayGridColumns = 1;
            singlewellInfo.ArrayGridRows = 1;
            singlewellInfo.ChannelRoutingName = "Standard";
            int formerIndex = 0;
            foreach (ElectrodeArrayInfo arrayInfo in this.ElectrodeArrayInfos)
            {
                if (arrayInfo.ArrayIndex == arrayIndex)
                {
                    var newInfo = ElectrodeArrayInfo.GetSingleArrayInfo(arrayInfo.ArrayName);
                    newInfo.ArrayCreationType = arrayInfo.ArrayCreationType;
                    newInfo.IsPlaceholder = arrayInfo.IsPlaceholder;
                    newInfo.SetArrayLayout(arrayInfo.DisplayGridColumns, arrayInfo.DisplayGridRows);
                    singlewellInfo.ElectrodeArrayInfos.Add(newInfo);
                    formerIndex++;
                }
            }
            // formerIndex counts the matches, so ChannelRoutingNumChannels is the number of arrays
            // taken, and it is 0 with an empty list when the index is absent.
            singlewellInfo.ChannelRoutingNumChannels = formerIndex;
            singlewellInfo.ChannelRoutingOffset = 0;
            return singlewellInfo;
        }


        /// <summary>
        /// Lays headstages out as one row of arrays with one column per serial number, and an empty
        /// map gives a 0 x 0 grid. The routing channel count is the total number of hardware IDs.
        /// </summary>
        public static MultiWellArrayInfo GetMultiwellInfoFromMultiLinear(MultiLinearLayoutInfo multiLinear, string prefix)
        {
            MultiWellArrayInfo info = new MultiWellArrayInfo();
            info.ChannelRoutingName = "Standard";
            info.ChannelRoutingNumChannels = multiLinear.GetAllHardwareIDs().Count;
            info.ChannelRoutingOffset = 0;
            info.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
            info.ArrayGridColumns = multiLinear.GetSerialNumbers().Count;
            info.ArrayGridRows = (multiLinear.GetSerialNumbers().Count == 0) ? 0 : 1;
            foreach (var item in multiLinear.GetSerialNumbers().WithIndex())
            {
                int numHwids = multiLinear.GetHardwareIDsForSerialNumber(item.Value).Count;
                int numCols = ((numHwids - 1) / 8) + 1;
                int numRows = (numHwids >= 8) ? 8 : numHwids;

                // By the constructor's argument order as used in ReadXml, the headstage position
                // is both the array index and its grid column, the serial number becomes the array
                // name, and the grid row is 0. A headstage with 12 channels gets 2 display columns
                // and 8 rows.
                ElectrodeArrayInfo singleLayout = new ElectrodeArrayInfo(item.Index, item.Value, string.Empty, "", item.Index, 0, numCols, numRows,false,0);
                
                info.ElectrodeArrayInfos.Add(singleLayout);
            }
            info.NamePrefix = prefix;
            return info;
        }

        /// <summary>
        /// Returns a copy with the same settings and array count in which the array at
        /// swapArrayIndex is replaced by swappedArrayInfo, stored as given. Every other array is
        /// duplicated through Copy, and an index outside the list yields a plain copy.
        /// </summary>
        public MultiWellArrayInfo CopyAndSwap(int swapArrayIndex, ElectrodeArrayInfo swappedArrayInfo)
        {
            MultiWellArrayInfo data = new MultiWellArrayInfo();
            data.ArrayGridColumns = this.ArrayGridColumns;
            data.ArrayGridRows = this.ArrayGridRows;
            data.ChannelRoutingName = this.ChannelRoutingName;
            data.ChannelRoutingNumChannels = this.ChannelRoutingNumChannels;
            data.ChannelRoutingOffset = this.ChannelRoutingOffset;
            data.NamePrefix = this.NamePrefix;

            for (int a = 0; a < this.ElectrodeArrayInfos.Count; a++)
            {
                if (a == swapArrayIndex)
                {
                    data.ElectrodeArrayInfos.Add(swappedArrayInfo);
                }
                else
                {
                    data.ElectrodeArrayInfos.Add(this.ElectrodeArrayInfos[a].Copy());
                }
            }
            return data;
        }

        public void ReadXml(XDocument xdoc)
        {
            // The list is replaced first, so without a Multiwell element the result has no arrays
            // while the other properties keep their earlier values.
            this.ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
           
            XElement xMultiwell = xdoc.Root.Element("Multiwell");
            if (xMultiwell != null)
            {
                // These elements are required: a missing one causes a NullReferenceException, and
                // a non-numeric value causes a FormatException from int.Parse.
                this.ArrayGridColumns = int.Parse(xMultiwell.Element("ArrayGridColumns").Value);
                this.ArrayGridRows = int.Parse(xMultiwell.Element("ArrayGridRows").Value);
                this.ChannelRoutingName = xMultiwell.Element("ChannelRouting").Value;
                this.ChannelRoutingNumChannels = int.Parse(xMultiwell.Element("ChannelRoutingNumChannels").Value);
                // An absent ChannelRoutingOffset element means offset 0, matching the YAXLib
                // default on the property.
                XElement xOffSet = xMultiwell.Element("ChannelRoutingOffset");
                if (xOffSet != null)
                {
                    this.ChannelRoutingOffset = int.Parse(xOffSet.Value);
                }
                else
                {
                    this.ChannelRoutingOffset = 0;
                }
                this.NamePrefix = xMultiwell.Element("NamePrefix").Value;

                foreach (XElement xArrayInfo in xMultiwell.Element("ElectrodeArrays").Elements("Array"))
                {

                    int arrayIndex = int.Parse(xArrayInfo.Element("ArrayIndex").Value);
                    string arrayName = xArrayInfo.Element("ArrayName").Value;
                    // ArrayLabelPrefix, ArrayCreationType and NumberOfGroups are optional and fall
                    // back to an empty string, an empty string and 0, while the remaining array
                    // elements are required.
                    string arrayLabelPrefix = string.Empty;
                    if (xArrayInfo.Element("ArrayLabelPrefix") != null)
                    {
                        arrayLabelPrefix = xArrayInfo.Element("ArrayLabelPrefix").Value;
                    }
                    string arrayCreationType = xArrayInfo.Element("ArrayCreationType")?.Value ?? "";
                    int arrayGridColumn = int.Parse(xArrayInfo.Element("ArrayGridColumn").Value);
                    int arrayGridRow = int.Parse(xArrayInfo.Element("ArrayGridRow").Value);
                    int displayGridColumns = int.Parse(xArrayInfo.Element("DisplayGridColumns").Value);
                    int displayGridRows = int.Parse(xArrayInfo.Element("DisplayGridRows").Value);
                    int numberOfGroups = xArrayInfo.Element("NumberOfGroups") != null ? int.Parse(xArrayInfo.Element("NumberOfGroups").Value) : 0;

                    this.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(arrayIndex, arrayName, arrayLabelPrefix, arrayCreationType, arrayGridColumn, arrayGridRow, displayGridColumns, displayGridRows, false,numberOfGroups));
                }
            }
        }
    }
}
