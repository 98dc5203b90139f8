/*
 * Builds and queries an electrode layout: a flat list of electrodes with grid positions and
 * hardware IDs, a header, and a MultiWellInfo whose channel routing maps hardware IDs to per-array
 * electrode IDs. Static factories create layouts for a dummy 8×8 grid, linear and multi-linear
 * channel sets, explicit cell maps, single arrays cut out of a multi-array layout, and
 * combinations of several layouts. Load reads a layout from an XML file, and GetXmlString and
 * FromXmlString round-trip it through YAXLib. Most per-array queries go through
 * GetElectrodesOfArray, which walks the routing for one array and picks the electrodes whose
 * hardware ID matches, so the electrode list and the routing must agree. When a
 * MultiLinearLayoutInfo is attached, hardware-ID, serial-number and array-index queries are
 * answered from it instead of the routing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DeviceTools;
using CaldaNor;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Contains all MeaElectrode Positions
    /// </summary>
    public class MeaLayout
    {
	    /// <summary>
	    /// Name prefix passed to the MultiWellInfo builders by the linear, definition-based and
	    /// multi-linear factories; the dummy, combined, default and offset builders pass their own
	    /// literal prefixes instead.
	    /// </summary>
	    private const string LinearLayoutNamePrefix = "Lin";
	    /// <summary>
	    /// Sentinel -1 values; the lookups below return the same -1 as a literal when no electrode,
	    /// array or routing entry matches.
	    /// </summary>
	    public const int InvalidElectrodeID = -1;
	    public const int InvalidHardwareID = -1;
	    public const int InvalidGroupID = -1;
	    public const int InvalidArrayIndex = -1;

	    /// <summary>
	    /// Hack to handle our MultiWellCompact chip
	    /// It will only detect electrodes of a single well
	    /// </summary>
		public bool IsSingleWellFromMultiWell { get; set; }

		#region Options
	    /// <summary>
	    /// When YAXLib deserializes XML that lacks this element, it records a warning instead of
	    /// failing and leaves the flag false.
	    /// </summary>
	    [YAXErrorIfMissed(YAXExceptionTypes.Warning,DefaultValue =false)]
		public bool IsW2100Multiwell { get; set; }

		/// <summary>
		/// A missing MultiWellInfo element only produces a YAXLib warning during deserialization,
		/// not an error.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Warning)]
		public MultiWellInfo MultiWellInfo { get; set; }

		/// <summary>
		/// Hack to handle our MultiWellCompact chip
		/// In case of "IsSingleWellFromMultiWell == true" it holds the arrayIndex of the
		/// catched electrodes.
		/// </summary>
		public int ArrayIndexOfSingleWellFromMultiWell { get; set; }
	    #endregion

	    #region fields
	    /// <summary>
	    /// Reference this list directly 
	    /// </summary>
		[YAXSerializeAs("Electrodes")]
		public List<MeaElectrode> electrodes { get; set; }

		/// <summary>
		/// Electrodes for the specified arrayIndex
		/// </summary>
		public IReadOnlyList<MeaElectrode> Electrodes(int arrayIndex) => GetElectrodesOfArray(arrayIndex);
	    #endregion

		#region Properties
	    /// <summary>
	    /// Backing header for MeaID, MeaName, ArrayTypeName, Version and FileDate. Factories
	    /// replace it wholesale, and derived layouts receive the result of its Copy method rather
	    /// than the instance itself. The exception is GetMultiWellMeaLayoutWithChangedArray: when
	    /// it is passed a header, it stores that header as given.
	    /// </summary>
	    private MeaLayoutHeader meaLayoutHeader;
	    public string MeaID { get { return meaLayoutHeader.MeaID; } set { meaLayoutHeader.MeaID = value; } }
		public string MeaName { get { return meaLayoutHeader.MeaName; } private set { meaLayoutHeader.MeaName = value; } }
		public string  ArrayTypeName { get { return meaLayoutHeader.ArrayTypeName; } private set { meaLayoutHeader.ArrayTypeName = value; } }
		/// <summary>
		/// Set only by Load, to a .png beside the loaded file with the same base name; layouts
		/// built by the factories leave it null.
		/// </summary>
		public string IconFile { get; private set; }

		public int Version { get { return meaLayoutHeader.Version; } private set { meaLayoutHeader.Version = value; }}

		public string FileDate { get { return meaLayoutHeader.FileDate; } set { meaLayoutHeader.FileDate = value; } }

		/// <summary>
		/// Returns 0 when there are no array infos, but otherwise indexes the list directly, so
		/// arrayIndex must be in range and MultiWellInfo must be non-null.
		/// </summary>
		public int DisplayGridColumns(int arrayIndex)
		{
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
		    {
			    return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex]
				    .DisplayGridColumns;
			}
		    return 0;
		}

		/// <summary>
		/// Same rules as DisplayGridColumns: 0 without array infos, otherwise a direct index that
		/// must be in range.
		/// </summary>
		public int DisplayGridRows(int arrayIndex)
		{
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
		    {
			    return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex]
				    .DisplayGridRows;
			}
		    return 0;
		}

	    /// <summary>
	    /// Only checks for null; an info with zero arrays still counts as valid here.
	    /// </summary>
	    public bool HasValidMultiWellInfo => this.MultiWellInfo != null;

		#endregion

		/// <summary>
		/// Leaves MultiWellInfo null. Most members dereference it, so a factory, Load,
		/// LoadMultiWellInfo or FromXmlString must supply one before the layout is queried.
		/// </summary>
		public MeaLayout()
		{
		    this.IsSingleWellFromMultiWell = false;
			this.meaLayoutHeader = new MeaLayoutHeader();
			this.electrodes = new List<MeaElectrode>();
		}

		/// <summary>
		/// Creates an 8×8 grid with the four corner cells left out. That gives 60 electrodes whose
		/// IDs and hardware IDs run from 0 to 59, matching the 60 channels requested from
		/// GetDummyInfo.
		/// </summary>
		public static MeaLayout GetDummyLayout(string meaName)
		{
			var layout = new MeaLayout
			{
				meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(meaName, "Dummy", "MEA", "DummyID"),
				MultiWellInfo = MultiWellInfo.GetDummyInfo(60, 0, "MEA"),
			};
			// Only array info 0 is configured here, and its grid is set to the same 8×8 size that
			// the loop fills.
			ElectrodeArrayInfo arrayInfo = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0];
			int numCols = 8;
			int numRows = 8;
			arrayInfo.SetArrayLayout(numCols, numRows);
			int id = 0;
			for (int i = 0; i < numCols * numRows; i++)
			{
				// Indices 0, 7, 56 and 63 are the corners of the 8×8 grid. Skipping them keeps id
				// contiguous, so cell 1 gets id 0 and cell 62 gets id 59.
				if (i == 0 || i == 7 || i == 56 || i == 63) // skip not connected electrodes
				{
					continue;
				}

				// The name is the 1-based column followed by the 1-based row. For example, i = 10
				// has column 2 and row 1 (0-based), so the name is "32".
				string name = (i % 8 + 1) + (i / 8 + 1).ToString();
				// Constructor arguments are ID, array index, name, row, column, type and group
				// (GetCombinedLayout passes GridRow then GridColumn in the same slots). Here row
				// is i / 8 and column is i % 8.
				var meaElectrode = new MeaElectrode(id, 0, name, (i / 8), i % 8, MeaElectrode.EnElectrodeType.RecordingStimulation, 0);
				meaElectrode.SetHardwareID(id);
				layout.electrodes.Add(meaElectrode);
				id++;
			}
			return layout;
		}

		/// <summary>
		/// Builds a single-row layout from a channel map. Each key is a hardware ID, and each value
		/// pairs an enabled flag with an optional name; only enabled channels become electrodes.
		/// </summary>
		public static MeaLayout GetAuxiliaryChannelsLinearLayout(Dictionary<int, Tuple<bool, string>> electrodes)
		{
			var layout = new MeaLayout
			{
				meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader("Linear " + electrodes.Count, "AuxLinear", "Linear", "Linear " + electrodes.Count),
			};
			// GetDummyInfo receives every hardware ID with its flag, disabled channels included.
			var validChannels = electrodes.ToDictionary(c => c.Key, c => c.Value.Item1);
			layout.MultiWellInfo = MultiWellInfo.GetDummyInfo(validChannels, LinearLayoutNamePrefix);
			// The grid width counts every entry, disabled ones too, while enabled electrodes are
			// packed into the first columns by validIndex. When some channels are disabled, the
			// trailing columns stay empty.
			layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(electrodes.Count, 1);
			int validIndex = 0;
			int index = 0;
			// Example in dictionary enumeration order: {5:(true,""), 6:(false,"A"), 7:(true,"B")}
			// yields electrode ID 0 named "1" in column 0 with hardware ID 5. It also yields
			// electrode ID 2 named "B" in column 1 with hardware ID 7.
			foreach (var channel in electrodes)
			{
				if (channel.Value.Item1)
				{
					string name = channel.Value.Item2;
					if (string.IsNullOrEmpty(name))
					{
						// The fallback name is the 1-based position among all entries, which
						// equals the electrode ID plus one.
						name = (index + 1).ToString();
					}
					var meaElectrode = new MeaElectrode(index, 0,
						name, 0, validIndex, MeaElectrode.EnElectrodeType.Recording, 0);
					meaElectrode.SetHardwareID(channel.Key);
					layout.electrodes.Add(meaElectrode);
					validIndex++;
				}
				index++;
			}
			return layout;
		}

		/// <summary>
		/// Lays out the given hardware IDs column by column, with at most maxNumRows rows per
		/// column. maxNumRows must be positive because it is used as a divisor.
		/// </summary>
		public static MeaLayout GetStandardValidLinearLayout(List<int> hardwareIDs, string usageLabel, string arrayType, int maxNumRows)
		{
			var layout = new MeaLayout();

			// Ceiling division: 10 IDs with maxNumRows 4 give (9 / 4) + 1 = 3 columns and min(10,
			// 4) = 4 rows. With an empty list, C# truncation makes this 1 column and 0 rows.
			int numColumns = ((hardwareIDs.Count - 1)/maxNumRows) + 1;
			int numRows = Math.Min(hardwareIDs.Count, maxNumRows);

			layout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(true, arrayType + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);

			layout.MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(hardwareIDs, LinearLayoutNamePrefix);
			layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numColumns, numRows);

			//Set all electrode Positions;

			for (int i = 0; i < hardwareIDs.Count; i++)
			{
				// Column-major placement: with maxNumRows 4, index 5 lands in column 1, row 1, and
				// index 8 starts column 2.
				int columnIndex = i / maxNumRows;
				int rowIndex = i % maxNumRows;

				// Electrode IDs are the list positions 0..n-1 and names are 1-based, while
				// hardware IDs come from the list. ID and hardware ID therefore differ whenever
				// the list is not exactly 0..n-1.
				var meaElectrode = new MeaElectrode(i, 0, //arrayIndex
					   (i + 1).ToString(), rowIndex, columnIndex, MeaElectrode.EnElectrodeType.Recording, 0);
				meaElectrode.SetHardwareID(hardwareIDs[i]);
				layout.electrodes.Add(meaElectrode);
			}

			return layout;
		}

		/// <summary>
		/// Uses the same column-major layout as GetStandardValidLinearLayout, with the fixed usage
		/// label "Linear". Names come from the dictionary values and hardware IDs from its keys, in
		/// dictionary enumeration order.
		/// </summary>
		public static MeaLayout GetStandardLinearLayout(Dictionary<int, string> channels, string arrayType, int maxNumRows)
		{
			MeaLayout layout = new MeaLayout();

			int numColumns = ((channels.Count - 1) / maxNumRows) + 1;
			int numRows = Math.Min(channels.Count, maxNumRows);
			layout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(arrayType + channels.Count, "Linear", arrayType, arrayType + channels.Count);
			layout.MultiWellInfo = MultiWellInfo.GetDummyInfo(channels.Keys.ToList(), LinearLayoutNamePrefix);
			layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numColumns, numRows);

			//Set all electrode Positions;
			int index = 0;
			foreach (var channel in channels)
			{
				int columnIndex = index / maxNumRows;
				int rowIndex = index % maxNumRows;

				MeaElectrode meaElectrode = new MeaElectrode(index, 0, //arrayIndex
					channel.Value, rowIndex, columnIndex, MeaElectrode.EnElectrodeType.Recording, 0);
				meaElectrode.SetHardwareID(channel.Key);
				layout.electrodes.Add(meaElectrode);
				index++;
			}
		    return layout;
		}

		/// <summary>
		/// Builds one array from explicit cell positions. size is (rows, columns), and each map
		/// value is the (row, column) cell for the hardware ID in its key. labels is read by
		/// indexer, so it must hold a name for every key.
		/// </summary>
		public static MeaLayout CreateLayoutFromDefinition(Tuple<int, int> size, Dictionary<int, Tuple<int, int>> mapIdToDisplayCell, Dictionary<int, string> labels, string usageLabel, string arrayType, int arrayIndex)
		{
			var layout = new MeaLayout();

			layout.meaLayoutHeader =
				MeaLayoutHeader.CreateStandardHeader($"{arrayType}_{mapIdToDisplayCell.Count}-Slot", usageLabel, arrayType,
					arrayType + mapIdToDisplayCell.Count);
			layout.MultiWellInfo = MultiWellInfo.GetDummyInfo(mapIdToDisplayCell.Keys.ToList(), LinearLayoutNamePrefix);
			// SetArrayLayout takes columns first, hence Item2 before Item1.
			layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(size.Item2, size.Item1);
			int index = 0;

			foreach (var electrode in mapIdToDisplayCell)
			{
				// Electrode IDs follow the map's enumeration order. The electrodes carry the
				// caller's arrayIndex, whereas the MultiWellInfo is configured only through array
				// info 0.
				var meaElectrode = new MeaElectrode(index, arrayIndex, labels[electrode.Key],
					electrode.Value.Item1, electrode.Value.Item2, MeaElectrode.EnElectrodeType.Recording, 0);
				meaElectrode.SetHardwareID(electrode.Key);
				layout.electrodes.Add(meaElectrode);
				index++;
			}

			return layout;
		}

	    /// <summary>
	    /// Builds a layout from a MultiLinearLayoutInfo, either as one array per channel group
	    /// (withMultiWell) or as a single column-major array of all channels. In both cases the
	    /// flat hardware-ID and channel-name lists are indexed by position. They must therefore
	    /// list channels group by group, in the same order the groups are enumerated.
	    /// </summary>
	    public static MeaLayout CreateMultiLinearLayout(bool valid, MultiLinearLayoutInfo multiLinear, string name, string usageLabel, string arrayType, int maxNumRows, bool withMultiWell)
        {
            List<int> hardwareIDs = multiLinear.GetAllHardwareIDs();
			List<string> channelNames = multiLinear.GetAllChannelNames();

		    var layout = new MeaLayout();

		    // In the multi-well branch, array infos come from GetInfoFromMultiLinear and are
		    // addressed by a running arrayLayoutIndex. That builder must therefore yield one info
		    // per group, in group order.
		    if (withMultiWell)
		    {
				layout.IsW2100Multiwell = true;

				layout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, LinearLayoutNamePrefix);
				layout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

				// hardwareIndex runs across all groups and indexes the flat lists. By contrast, i
				// restarts at 0 for each group and becomes the per-array electrode ID and grid
				// position.
				int hardwareIndex = 0;
				int arrayLayoutIndex = 0;
				foreach (var hardwareGroup in multiLinear.MultiLinear)
				{
					int numChannelsInGroup = hardwareGroup.Value.Count;
					int numColumns = ((numChannelsInGroup - 1) / maxNumRows) + 1;
					int numRows = Math.Min(numChannelsInGroup, maxNumRows);

					// The header depends only on the overall counts, so every group produces the
					// same header. If there are no groups, the header stays the constructor
					// default.
					layout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(valid, arrayType + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);
					layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayLayoutIndex].SetArrayLayout(numColumns, numRows);
					// An empty group still gets an array info, marked as a placeholder, with 1
					// column and 0 rows from the formulas above. GetNumberOfAllAvailableElectrodes
					// and GetAvailableElectrodeHardwareIDs skip placeholders.
					layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayLayoutIndex].IsPlaceholder = hardwareGroup.Value.Count == 0;
					//Set all electrode Positions;
					for (int i = 0; i < hardwareGroup.Value.Count; i++)
					{
						int columnIndex = i / maxNumRows;
						int rowIndex = i % maxNumRows;
						// Type and offset are looked up per hardware ID in the multi-linear info.
						// The offset is assigned before SetHardwareID, the same order
						// GetCombinedLayout and GetLayoutWithOffset use.
						var electrodeType = multiLinear.GetElectrodeTypeFromHardwareID(hardwareIDs[hardwareIndex]);
						var meaElectrode = new MeaElectrode(i, arrayLayoutIndex, channelNames[hardwareIndex], rowIndex, columnIndex, electrodeType, 0);
						meaElectrode.HardwareIDOffset = layout.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDOffset(hardwareIDs[hardwareIndex]);
						meaElectrode.SetHardwareID(hardwareIDs[hardwareIndex]);
						layout.electrodes.Add(meaElectrode);
						hardwareIndex++;
					}
					arrayLayoutIndex++;
				}
			}
			else
			{
				// In the single-array branch, all channels share array 0 and electrode IDs run
				// 0..n-1 across groups. The multi-linear info is still attached, so offset and
				// serial-number queries use it.
				layout.IsW2100Multiwell = false;

				int numColumns = ((hardwareIDs.Count - 1) / maxNumRows) + 1;
				int numRows = Math.Min(hardwareIDs.Count, maxNumRows);

				layout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(valid, name + hardwareIDs.Count, usageLabel, arrayType, arrayType + hardwareIDs.Count);
				layout.MultiWellInfo = MultiWellInfo.GetDummyInfo(hardwareIDs, LinearLayoutNamePrefix);
				layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numColumns, numRows);
				layout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

				//Set all electrode Positions;
				for (int i = 0; i < hardwareIDs.Count; i++)
				{
					int columnIndex = i / maxNumRows;
					int rowIndex = i % maxNumRows;
					MeaElectrode.EnElectrodeType electrodeType =
						multiLinear.GetElectrodeTypeFromHardwareID(hardwareIDs[i]);
					MeaElectrode meaElectrode = new MeaElectrode(i, 0, channelNames[i], rowIndex, columnIndex, electrodeType, 0);
					meaElectrode.HardwareIDOffset = layout.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDOffset(hardwareIDs[i]);
					meaElectrode.SetHardwareID(hardwareIDs[i]);
					layout.electrodes.Add(meaElectrode);
				}
				SetInitialDisplayArrayLayout(layout, numRows, numColumns);
			}
            return layout;
        }

        /// <summary>
        /// Creates numChannels consecutive electrodes whose ID and hardware ID both start at
        /// offset. For example, numChannels 3 and offset 10 give IDs 10, 11 and 12, named "1", "2"
        /// and "3".
        /// </summary>
        public static MeaLayout GetStandardDummyLinearLayout(bool valid, int numChannels, int offset, int maxNumRows, string usageLabel)
        {
            var layout = new MeaLayout();

			int numColumns = ((numChannels - 1) / maxNumRows) + 1;
			int numRows = Math.Min(numChannels, maxNumRows);
			layout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(valid, "Linear " + numChannels, usageLabel, "Linear", "Linear " + numChannels);
            layout.MultiWellInfo = MultiWellInfo.GetDummyInfo(numChannels, offset, LinearLayoutNamePrefix);
			layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].SetArrayLayout(numColumns, numRows);

			//Set all electrode Positions;
			AddDummyElectrodesToLayout(numChannels, 0, offset, maxNumRows, layout);
			SetInitialDisplayArrayLayout(layout, numRows, numColumns);
            return layout;
        }

	    /// <summary>
	    /// Copies the grid size into the display grid of the first array info only; does nothing
	    /// when there are no array infos.
	    /// </summary>
	    private static void SetInitialDisplayArrayLayout(MeaLayout layout, int numRows, int numColumns)
	    {
		    var displayLayout = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.FirstOrDefault();
		    if (displayLayout != null)
		    {
			    displayLayout.DisplayGridColumns = numColumns;
			    displayLayout.DisplayGridRows = numRows;
		    }
	    }

	    /// <summary>
	    /// Shared column-major placement for the dummy builders. ID equals hardware ID here, so
	    /// lookups by either value find the same electrode.
	    /// </summary>
	    private static void AddDummyElectrodesToLayout(int numChannels, int arrayIndex, int offset, int maxNumRows, MeaLayout layout)
	    {
		    for (int i = 0; i < numChannels; i++)
		    {
			    int columnIndex = i / maxNumRows;
			    int rowIndex = i % maxNumRows;

			    var meaElectrode = new MeaElectrode(offset + i, arrayIndex,
				    (i + 1).ToString(), rowIndex, columnIndex, MeaElectrode.EnElectrodeType.Recording, 0);
			    meaElectrode.SetHardwareID(offset + i);
			    layout.electrodes.Add(meaElectrode);
		    }
	    }

	    /// <summary>
	    /// Extracts one array of a layout into a new single-array layout. Electrodes are chosen
	    /// through the source's channel routing, and each is passed to MeaElectrode's copy
	    /// constructor. The new list therefore holds new electrode objects rather than the
	    /// source's.
	    /// </summary>
	    public static MeaLayout GetMeaLayoutForArray(int arrayIndex, MeaLayout layout)
        {
            var singularLayout = new MeaLayout();
			// The result is flagged as extracted from a multi-well layout only when the source has
			// more than one array info. The flag later makes GetArrayNameFromArrayRowCol search
			// the array infos instead of returning MeaName.
			bool multi = layout.HasValidMultiWellInfo && (layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 1);
			singularLayout.IsSingleWellFromMultiWell = multi;
			singularLayout.ArrayIndexOfSingleWellFromMultiWell = arrayIndex;
            singularLayout.meaLayoutHeader = layout.meaLayoutHeader.Copy();
            singularLayout.IsW2100Multiwell = layout.IsW2100Multiwell;
            List<MeaElectrode> electrodes = layout.GetElectrodesOfArray(arrayIndex);

            singularLayout.MultiWellInfo = new MultiWellInfo();
            singularLayout.MultiWellInfo.GetMultiwellInfoForArray(arrayIndex, layout.MultiWellInfo);

            foreach (MeaElectrode electrode in electrodes)
            {
                singularLayout.electrodes.Add(new MeaElectrode(electrode));
            }

            return singularLayout;
        }

		/// <summary>
		/// Assign new MeaElectrodes to an existing layout. UsePart of the existing
		/// Channel Routing file
		/// </summary>
		/// <param name="templateMultiwellLayout"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="electrodesOfNewArray"></param>
		/// <param name="newHeader"></param>
		/// <returns></returns>
	    public static MeaLayout GetMultiWellMeaLayoutWithChangedArray(MeaLayout templateMultiwellLayout, int arrayIndex, IEnumerable<MeaElectrode> electrodesOfNewArray, MeaLayoutHeader newHeader = null)
		{           
		    // Returns null when arrayIndex is not below the template's array count.
		    var numArrays = templateMultiwellLayout.GetNumberOfArrays();
			if (arrayIndex >= numArrays)
				return null;

			// Hardware IDs currently routed to the replaced array; template electrodes with these
			// IDs are dropped below.
			var hardwareIDsOfArray = templateMultiwellLayout.GetHardwareIDsForArray(arrayIndex);
			var newLayout = new MeaLayout();

			newLayout.IsW2100Multiwell = templateMultiwellLayout.IsW2100Multiwell;

		    if (newHeader == null)
		    {
				newLayout.meaLayoutHeader = templateMultiwellLayout.meaLayoutHeader.Copy();
			}
		    else
		    {
				newLayout.meaLayoutHeader = newHeader;
			}

			// Make a copy of the electrodes to make sure that they are only enumerated ONCE
			// This can be very slow if electrodesOfNewArray is an IEnumerable of the electrodes
			// of the current Array.
			var electrodes = electrodesOfNewArray as IList<MeaElectrode> ?? electrodesOfNewArray.ToList();
			var hardwareIds = electrodes.Select(c=>c.HardwareID).ToList();
			// electrodesOfNewArray must be non-empty, since Max throws InvalidOperationException
			// on an empty sequence. The grid is sized from the largest indices: a max column of 7
			// and a max row of 3 give 8 columns and 4 rows.
			var numColumns = electrodes.Max(c=>c.GridColumn)+1;
			var numRows = electrodes.Max(c=>c.GridRow)+1;
			// CopyAndSwap on the template's MultiWellInfo receives the target array index with its
			// new hardware IDs and grid size; the result becomes the new layout's MultiWellInfo.
			newLayout.MultiWellInfo = templateMultiwellLayout.MultiWellInfo.CopyAndSwap(arrayIndex, hardwareIds, numColumns, numRows);

			// Electrodes of the other arrays are carried over as the same objects, so the new
			// layout and the template share them. The new array's electrodes are appended after
			// them.
			foreach (MeaElectrode electrode in templateMultiwellLayout.electrodes)
			{
				if (!hardwareIDsOfArray.Contains(electrode.HardwareID))
				{
					newLayout.electrodes.Add(electrode);
				}
			}

			newLayout.electrodes.AddRange(electrodes);

		    return newLayout;
		}

	    /// <summary>
	    /// Without multi-linear info, hardware IDs are returned unchanged; otherwise the
	    /// multi-linear info strips the offset.
	    /// </summary>
	    public int GetHardwareIDWithoutOffset(int hardwareID)
		{
			if (this.MultiWellInfo.MultiLinearLayoutInfo == null)
			{
				return hardwareID;
			}
			return this.MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDWithoutOffset(hardwareID);
		}

		#region Load Save

		/// <summary>
		/// Loads the header, MultiWellInfo and electrodes from an XML file. NullReferenceExceptions
		/// from missing elements become fail results. Exceptions from XDocument.Load itself, such
		/// as a missing file or malformed XML, reach the caller.
		/// </summary>
		public DeviceResult Load(string pathFileName)
		{
			XDocument xdoc = XDocument.Load(pathFileName);
			// The directory of the layout file, used by MultiWellInfo.ReadXml and for the icon
			// path. Path.GetDirectoryName returns null for a root path.
			string path = Path.GetDirectoryName(pathFileName);
			this.meaLayoutHeader = new MeaLayoutHeader();
			this.meaLayoutHeader.ReadXml(xdoc);
			try
			{
				this.MultiWellInfo = new MultiWellInfo();
				this.MultiWellInfo.ReadXml(xdoc, path);
			}
			catch (NullReferenceException e)
			{
				return DeviceResult.CreateFailResult(e.Message);
			}
			if (path == null)
			{
				return DeviceResult.CreateFailResult("Path not found");
			}
			// Example: a layout file named Chip.xml gives an IconFile of Chip.png in the same
			// folder.
			IconFile = Path.Combine(path, Path.GetFileNameWithoutExtension(pathFileName) + ".png");
			if (xdoc.Root == null)
			{
				return DeviceResult.CreateFailResult("root element not found");
			}
			try
			{
				// If the ElectrodeLayout element is missing, this chain throws
				// NullReferenceException, which the catch below turns into a fail result.
				var electrodeElements = xdoc.Root.Element("ElectrodeLayout").Elements("Electrodes").Elements("Electrode");
				// The list is replaced before the array check, so a file without array infos loads
				// with no electrodes.
				this.electrodes = new List<MeaElectrode>();
				if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
				{
					var xmlElectrodes = new List<MeaElectrode>();
					foreach (var electrodeElement in electrodeElements)
					{
						// Every XML electrode is parsed first, because the routing rather than the
						// file order decides which electrodes appear, how often, and in which
						// array.
						var electrode = new MeaElectrode();
						electrode.ReadXml(electrodeElement);
						xmlElectrodes.Add(electrode);
					}

					foreach (var electrodeInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
					{
						// Each routing pair is (hardware ID, electrode ID). Every parsed electrode
						// whose ID equals the pair's electrode ID is copied into this array with
						// the pair's hardware ID. The same XML electrode can therefore appear in
						// several arrays, each time with a different hardware ID.
						var ids = this.MultiWellInfo.ChannelRouting.GetIDsForArray(electrodeInfo.ArrayIndex);
						foreach (var electrodeID in ids)
						{
							foreach (var electrode in xmlElectrodes)
							{
								if (electrode.ID == electrodeID.Item2)
								{
									var meaElectrode = new MeaElectrode(electrode);
									meaElectrode.SetHardwareID(electrodeID.Item1);
									meaElectrode.SetArrayIndex(electrodeInfo.ArrayIndex);
									// A prefix is applied only when the array info defines one, so
									// names in arrays without a prefix stay as they are in the
									// file.
									if (electrodeInfo.ArrayLabelPrefix != null)
									{
										meaElectrode.SetNamePrefix(electrodeInfo.ArrayLabelPrefix);
									}
									this.electrodes.Add(meaElectrode);
								}
						    }
					    }
					}
				}
			}
			catch (NullReferenceException e)
			{
				return DeviceResult.CreateFailResult(e.Message);
			}
			return DeviceResult.CreateOkResult();
		}

		/// <summary>
		/// only loads the information about arrays and gui display info
		/// to save loading and parsing times. Only loads the layout sections which
		/// are required. No electrodes are included!!!
		/// This function will throw a NullReferenceException if no correct MeaLayout file is provided.
		/// </summary>
		/// <param name="fileNamePath"></param>
		/// <returns></returns>
		public bool LoadMultiWellInfo(string fileNamePath)
		{
			if (string.IsNullOrEmpty(fileNamePath))
			{
				return false;
			}
			XDocument xdoc = XDocument.Load(fileNamePath);
			string path = Path.GetDirectoryName(fileNamePath);
			if (path == null)
			{
				return false;
			}
			var header = new MeaLayoutHeader();
			header.ReadXml(xdoc);
			
			this.MultiWellInfo = new MultiWellInfo();
			this.MultiWellInfo.ReadXml(xdoc, path);
		    return true;
		}

		#endregion

		public void GenerateDefaultMultiwellInfo()
		{
			// Marks every hardware ID in the electrode list as enabled. Duplicate hardware IDs
			// collapse into one entry through the indexer assignment.
			var electrodeDictionary = new Dictionary<int, bool>();
			foreach (var electrode in this.electrodes)
			{
				electrodeDictionary[electrode.HardwareID] = true;
			}
			this.MultiWellInfo = MultiWellInfo.GetDummyInfo(electrodeDictionary, "DummyMEA_");
		}

		public MeaLayoutHeader GetHeaderCopy()
        {
            return this.meaLayoutHeader.Copy();
        }

        /// <summary>
        /// Returns true if there is at least one electrode group, false if no group exist
        /// </summary>
        /// <returns></returns>
        public bool HasGroups()
        {
            // True as soon as any array info has a positive group count; false for a layout with
            // no array infos.
            var returnValue = false;
            foreach (var arrayLayout in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
            {
                if (arrayLayout.NumberOfGroups > 0)
                {
                    returnValue = true;
                    break;
                }
            }
            return returnValue;
        }

		/// <summary>
		/// arrayIndex must be in range whenever array infos exist, because
		/// GetNumberOfGroupsForArray indexes the list directly.
		/// </summary>
		public bool HasGroups(int arrayIndex)
		{
			return GetNumberOfGroupsForArray(arrayIndex) > 0;
		}

		public int GetNumberOfGroupsForArray(int arrayIndex)
		{
			if (this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
		    {
			    return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex]
				    .NumberOfGroups;
			}
		    return 0;
		}

		public int GetNumberOfArrays()
        {
            // This method and the two below read straight from MultiWellInfo, which must be
            // non-null.
            return this.MultiWellInfo.NumberOfArrays;
        }

        public int GetNumberOfArrayGridRows()
        {
            return this.MultiWellInfo.ArrayGridRows;
        }

        public int GetNumberOfArrayGridColumns()
        {
            return this.MultiWellInfo.ArrayGridColumns;
        }

        /// <summary>
        /// Returns for example 1, 2 or 3 if 3 wells are used
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public int GetMultiWellIndexFromArrayRowCol(int row, int col)
        {
            // There is no break, so if several array infos share the cell, the last one wins; -1
            // means no array sits at that cell. The value returned is the info's ArrayIndex, not
            // its position in the list.
            var index = -1;
            foreach (var arrayLayout in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
            {
                if (arrayLayout.ArrayGridRow == row && arrayLayout.ArrayGridColumn == col)
                {
                    index = arrayLayout.ArrayIndex;
                }
            }
            return index;
        }

        public string GetArrayNameFromArrayRowCol(int row, int col)
        {
            var name = "N/A";
            // A plain single-array layout answers with MeaName regardless of row and col. An array
            // cut out of a multi-well layout searches its array info instead, so it reports the
            // well's own name.
            if (this.MultiWellInfo.NumberOfArrays == 1 && !IsSingleWellFromMultiWell)
            {
                name = MeaName;
            }
            else
            {
                foreach (var arrayLayout in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    if (arrayLayout.ArrayGridRow == row && arrayLayout.ArrayGridColumn == col)
                    {
                        name = arrayLayout.ArrayName;
                        break;
                    }
                }
            }

            return name;
        }

        public string GetArrayNameFromArrayIndex(int index)
        {
            // Unlike GetArrayNameFromArrayRowCol, this returns MeaName for any single-array
            // layout, including one flagged IsSingleWellFromMultiWell.
            if (this.MultiWellInfo.NumberOfArrays == 1)
            {
                return MeaName;
            }

            if (index >= 0 && index < this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count)
            { 
                return this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;
            }

            // Something wrong happend
            return "N/A";
        }

        /// <summary>
        /// No range check: an out-of-range index throws ArgumentOutOfRangeException, whereas
        /// GetArrayNameFromArrayIndex returns "N/A".
        /// </summary>
        public string GetMultiwellArrayNameFromArrayIndex(int index) => this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;

        /// <summary>
        /// Scans the array's electrodes, which are rebuilt from the routing on every call, and
        /// returns the ID of the first electrode at the cell; -1 when the cell is empty.
        /// </summary>
        public int GetElectrodeIDFromRowCol(int r, int c, int arrayIndex)
        {
            foreach (var electrode in Electrodes(arrayIndex))
            {
                if (electrode.GridRow == r)
                {
                    if (electrode.GridColumn == c)
                    {
                        return electrode.ID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan as GetElectrodeIDFromRowCol, returning the first matching electrode's group,
        /// or -1.
        /// </summary>
        public int GetGroupFromRowCol(int r, int c, int arrayIndex)
        {
            foreach (var electrode in Electrodes(arrayIndex))
            {
                if (electrode.GridRow == r)
                {
                    if (electrode.GridColumn == c)
                    {
                        return electrode.Group;
                    }
                }
            }
            return -1;
        }

        public string GetNameFromElectrodeId(int electrodeID, int arrayIndex)
        {
            foreach (MeaElectrode electrode in Electrodes(arrayIndex))
            {
                if (electrode.ID == electrodeID)
                {
                    return electrode.Name;
                }
            }
            return "N/A";
        }

        /// <summary>
        /// Returns the electrode object held in the layout list, so changes to it alter the layout.
        /// </summary>
        public MeaElectrode GetElectrodeFromId(int electrodeID, int arrayIndex)
        {
            foreach (MeaElectrode electrode in Electrodes(arrayIndex))
            {
                if (electrode.ID == electrodeID)
                {
                    return electrode;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches every array and returns the first electrode with this hardware ID, or null.
        /// </summary>
        public MeaElectrode GetElectrodeFromHardwareID(int hardwareID)
        {
            foreach (MeaElectrode electrode in this.electrodes)
            {
                if (electrode.HardwareID == hardwareID)
                {
                    return electrode;
                }
            }
            return null;
        }
		
        /// <summary>
        /// With several arrays, the answer comes from the routing dictionary, or -1 if the ID is
        /// not routed. With one array, any electrode holding the ID puts it in array 0.
        /// </summary>
        public int GetArrayFromHardwareID(int hardwareID)
        {
            if (GetNumberOfArrays() > 1)
            {
                if (this.MultiWellInfo.ChannelRouting.ChannelRouting.ContainsKey(hardwareID))
                {
                    return this.MultiWellInfo.ChannelRouting.ChannelRouting[hardwareID].ArrayID;
                }
                return -1;
            }

            // There is just one array? Then this must be a normal MEA
            foreach (MeaElectrode electrode in this.electrodes)
            {
                if (electrode.HardwareID == hardwareID)
                {
                    return 0;
                }
            }
            return -1;
        }

        public MeaElectrode GetElectrodeFromRowCol(int row, int col, int arrayIndex)
        {
            foreach (MeaElectrode electrode in Electrodes(arrayIndex))
            { 
                if (electrode.GridRow == row)
                {
                    if (electrode.GridColumn == col)
                    {
                        // found
                        return electrode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Behaves the same as GetElectrodeFromRowCol, since Electrodes(arrayIndex) also delegates
        /// to GetElectrodesOfArray.
        /// </summary>
        public MeaElectrode GetElectrodeFromRowColForArray(int row, int col, int arrayIndex)
        {
            foreach (var electrode in this.GetElectrodesOfArray(arrayIndex))
            {
                if (electrode.GridRow == row)
                {
                    if (electrode.GridColumn == col)
                    {
                        // found
                        return electrode;
                    }
                }
            }
            return null;
        }

		public int GetNumberOfRecordingElectrodes()
        {
            // Counts the three recording-capable types; GetRecordingElectrodeIDs and
            // GetRecordingElectrodes use the same predicate.
            int numElectrodes = this.electrodes.Count(c => 
	            c.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
	            c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
	            c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference);

            return numElectrodes;
        }

		public int GetNumberOfAllElectrodes()
		{
			int numElectrodes = this.electrodes.Count ;
			return numElectrodes;
		}

		/// <summary>
		/// Counts hardware IDs of non-placeholder arrays. With isMe2100MultiInstance, only array
		/// 0's routing is counted. Otherwise each array name is used as a serial number for
		/// GetW2100MultiwellHardwareIDsForSerialNumber, which returns null when nothing matches, so
		/// every non-placeholder name must resolve.
		/// </summary>
		public int GetNumberOfAllAvailableElectrodes(bool isMe2100MultiInstance)
                {
                        var validArrayNames = new List<string>();
                        foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                        {
                                if (electrodeArrayInfo.IsPlaceholder)
                                {
                                        continue;
                                }
                                validArrayNames.Add(electrodeArrayInfo.ArrayName);
                        }

			int numElectrodes = 0;
			if (isMe2100MultiInstance)
			{
                            numElectrodes = GetHardwareIDsForArray(0).Count;
			}
			else
			{
                            foreach (string arrayName in validArrayNames)
                            {
                                numElectrodes += GetW2100MultiwellHardwareIDsForSerialNumber(arrayName).Count;
			    }
			}
			return numElectrodes;
		}

        public bool HasMultiLinearLayoutInfo()
        {
            return GetMultiLinearLayoutInfo() != null;
        }

        /// <summary>
        /// Without multi-linear info, every defined hardware ID is returned and placeholder arrays
        /// are not filtered out. With it, IDs are gathered in array-info order, treating each
        /// non-placeholder array name as a serial number.
        /// </summary>
        public List<int> GetAvailableElectrodeHardwareIDs()
        {
                var validArrayNames = new List<string>();
                foreach (ElectrodeArrayInfo electrodeArrayInfo in this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                {
                    if (electrodeArrayInfo.IsPlaceholder)
                    {
                        continue;
                    }
                    validArrayNames.Add(electrodeArrayInfo.ArrayName);
                }

                var electrodeIDs = new List<int>();
                if (MultiWellInfo.MultiLinearLayoutInfo == null)
                {
                    electrodeIDs = GetElectrodeHardwareIDs();
                }
                else
                {
                    foreach (string arrayName in validArrayNames)
                    {
                        electrodeIDs.AddRange(MultiWellInfo.MultiLinearLayoutInfo.GetHardwareIDsForSerialNumber(arrayName));
                    }
                }

                return electrodeIDs;
        }

        /// <summary>
        /// Returns electrode IDs rather than hardware IDs, taken across all arrays. IDs can repeat
        /// when several arrays number their electrodes from 0.
        /// </summary>
        public List<int> GetRecordingElectrodeIDs()
        {
            return electrodes.Where(c =>
			    c.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
			    c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
			    c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference).Select(c => c.ID).ToList();
        }

		public List<MeaElectrode> GetRecordingElectrodes()
		{
			return electrodes.Where(c =>
				c.ElectrodeType == MeaElectrode.EnElectrodeType.Recording ||
				c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation ||
				c.ElectrodeType == MeaElectrode.EnElectrodeType.RecordingReference).ToList();
		}

		/// <summary>
		/// Builds a display map keyed by hardware ID for one array. The grid size is copied only
		/// when that array info exists; otherwise the display layout keeps its defaults.
		/// </summary>
		public DisplayElectrodeArrayLayout GetDisplayElectrodeArrayLayout(int arrayIndex)
        {
            var layout = new DisplayElectrodeArrayLayout();
            foreach (MeaElectrode electrode in GetElectrodesOfArray(arrayIndex))
            {
                electrode.SetHardwareID(electrode.HardwareID);
                layout.AddElectrode(electrode.HardwareID, electrode);
            }

		    if (this.MultiWellInfo != null && this.MultiWellInfo.MultiwellArrayInfo != null &&
		        this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos != null &&
		        arrayIndex < this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count)
		    {
				layout.DisplayLayoutRows = this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex]
				    .DisplayGridRows;
			    layout.DisplayLayoutColumns = this.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex]
				    .DisplayGridColumns;
			}

		    return layout;
        }

        public string GetSerialNumberForHWID(int hwid)
        {
            // Without multi-linear info, every channel belongs to the one serial number stored in
            // the header.
            if (this.MultiWellInfo.MultiLinearLayoutInfo == null)
            {
                return this.meaLayoutHeader.SerialNumber;
            }

            return this.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(hwid);
        }

		/// <summary>
		/// Get all defined Hardware IDs
		/// </summary>
        public List<int> GetElectrodeHardwareIDs()
        {
	        var ids = new List<int>();

		    // With multi-linear info, the IDs come from its groups in enumeration order, including
		    // groups of placeholder arrays. Otherwise they come from the routing of arrays 0 to
		    // NumberOfArrays-1.
		    var multiLinearLayout = this.MultiWellInfo.MultiLinearLayoutInfo;
		    if (multiLinearLayout != null)
		    {
			    foreach (var multiLinearGroup in this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
			    {
				    foreach (var multiLinear in multiLinearGroup.Value)
				    {
					    ids.Add(multiLinear.HwID);
				    }
			    }
		    }
			else
            {
                for (int i = 0; i < this.MultiWellInfo.NumberOfArrays; i++)
                {
                    foreach (var testIDs in this.MultiWellInfo.ChannelRouting.GetIDsForArray(i))
                    {
                        ids.Add(testIDs.Item1);
                    }
			    }
		    }
		    return ids;
        }

        public int GetHardwareID(int arrayIndex, int electrodeID)
        {
            // Routing pairs are (hardware ID, electrode ID). electrodeID must be routed in this
            // array, because Find returns null when nothing matches and reading Item1 then throws
            // NullReferenceException.
            return this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex).Find(c => c.Item2 == electrodeID).Item1;
        }

        public List<int> GetHardwareIDsForArray(int arrayIndex)
		{
            return this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex).Select(c => c.Item1).ToList();
        }

        /// <summary>
        /// Reverse of GetHardwareID; returns -1 instead of throwing when the hardware ID is not
        /// routed in this array.
        /// </summary>
        public int GetElectrodeIDForArray(int arrayIndex, int hardwareID)
        {
            foreach (var testIDs in this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex))
            {
                if (hardwareID == testIDs.Item1)
                {
                    return testIDs.Item2;
                }
            }
            return -1;
        }

        /// <summary>
        /// Order follows the routing, then the electrode list; an electrode is added once for each
        /// routing entry that carries its hardware ID. Each call costs routing size times electrode
        /// count, and Electrodes(), the row and column lookups and the display builder all pay it.
        /// </summary>
        private List<MeaElectrode> GetElectrodesOfArray(int arrayIndex)
        {
            var elecs = new List<MeaElectrode>();
            foreach (var testIDs in this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex))
            {
                foreach (MeaElectrode testElec in electrodes)
                {
                    if (testElec.HardwareID == testIDs.Item1)
                    {
                        elecs.Add(testElec);
                    }
                }
            }
            return elecs;
        }

	    /// <summary>
	    /// Moves an electrode to another array by grid position. It finds the target array's
	    /// electrode at the same cell and assigns the hardware ID that the target routing gives
	    /// that cell's electrode ID. Only the hardware ID changes; if no electrode occupies the
	    /// cell, the passed electrode is left as it was.
	    /// </summary>
	    public void ChangeArrayForElectrode(MeaElectrode electrode, int arrayIndex)
	    {
		    var newArrayElectrodes = this.GetElectrodesOfArray(arrayIndex);
		    var newChannelRouting = this.MultiWellInfo.ChannelRouting.GetIDsForArray(arrayIndex);
		    foreach (var elec in newArrayElectrodes)
        {
            if (elec.GridRow == electrode.GridRow)
            {
                if (elec.GridColumn == electrode.GridColumn)
                {
                    // found
                        foreach (var entry in newChannelRouting)
                        {
                            if (entry.Item2 == elec.ID)
                            {
                                electrode.SetHardwareID(entry.Item1);
                            }
                        }
                    }
                }
            }
		}

        public List<string> GetSerialNumbers()
        {
            // With multi-linear info, its serial numbers are returned; otherwise the array names
            // are used, which for a single-array layout means MeaName.
            var multiLinearInfo = this.GetMultiLinearLayoutInfo();
            if (multiLinearInfo != null)
            {
                return multiLinearInfo.GetSerialNumbers();
            }
            else
            {
                var retList = new List<string>();
                for (int arrayIndex = 0; arrayIndex < GetNumberOfArrays(); arrayIndex++)
                {
                    retList.Add(GetArrayNameFromArrayIndex(arrayIndex));
                }
                return retList;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no multi-linear info and no array
        /// carries this name. The first array with a matching name wins.
        /// </summary>
        public List<int> GetW2100MultiwellHardwareIDsForSerialNumber(string serialNumber)
        {
            var multiLinearInfo = this.GetMultiLinearLayoutInfo();
            if (multiLinearInfo != null)
            {
                return multiLinearInfo.GetHardwareIDsForSerialNumber(serialNumber);
            }
             

            int arrayIndexFound = -1;

            for (int arrayIndex = 0; arrayIndex < GetNumberOfArrays(); arrayIndex++)
            {
                if (GetMultiwellArrayNameFromArrayIndex(arrayIndex) == serialNumber)
                {
                    arrayIndexFound = arrayIndex;
                    break;
                }
            }

            if (arrayIndexFound != -1)
            {
                return GetHardwareIDsForArray(arrayIndexFound);
            }

            return null;
        }

        /// <summary>
        /// Takes the first group whose key passes IsValidMe2100HeadstageSerialNumber and divides
        /// its smallest HwID by 64; a minimum of 130 gives index 2. Returns 0 when there is no
        /// multi-linear info or no valid key. The chosen group must not be empty, since Min throws
        /// on an empty list.
        /// </summary>
        public int GetSelectedHeadstageIndexForAssertCheck()
        {
            int selectedHeadstageIndex;
            var multiLinearLayoutInfo = this.MultiWellInfo.MultiLinearLayoutInfo;
            if (multiLinearLayoutInfo != null)
            {
                var firstValidSignaPath =
                    this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Where(c =>
                        Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(c.Key));
                var pathArray = firstValidSignaPath as KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>[] ?? firstValidSignaPath.ToArray();
                if (pathArray.Any())
                {
                    var mintChannel = pathArray.First().Value.Min(c => c.HwID);
                    selectedHeadstageIndex = mintChannel / 64;
                }
                else
                {
                    selectedHeadstageIndex = 0; // An invalid layout put in 
                }
                
            }
            else
            {
                selectedHeadstageIndex = 0; // Well, it's just a dummy
            }
            return selectedHeadstageIndex;
        }

        /// <summary>
        /// Requires MultiLinearLayoutInfo and at least one valid key, as First throws
        /// InvalidOperationException otherwise. Maps the group's first channel, not its smallest,
        /// through GetIndexFromHardewareIDWithOffset. An empty group yields 0, and -1 remains only
        /// when the matching key is an empty string.
        /// </summary>
        public int GetSelectedHeadstageIndexForAssertCheck2()
		{
            int selectedHeadstageIndex  = -1;
            var firstValidSignaSerialNumber = this.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.First(c => Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(c));
            if (!string.IsNullOrEmpty(firstValidSignaSerialNumber))
            {
                var signalPath = MultiWellInfo.MultiLinearLayoutInfo.MultiLinear[firstValidSignaSerialNumber];
                if (signalPath.Any())
                {
                    var mintChannel = signalPath.First();
				    selectedHeadstageIndex = this.MultiWellInfo.MultiLinearLayoutInfo.GetIndexFromHardewareIDWithOffset(mintChannel.HwID);
                }
                else
                {
                    selectedHeadstageIndex = 0;
                }
			}
			return selectedHeadstageIndex;
		}

		/// <summary>
		/// Returns the index of the layout
		/// </summary>
		/// <param name="serial"></param>
		/// <returns></returns>
		public int GetMultiLinearIndexFromSerialNumber(string serial)
        {
            // Requires multi-linear info, since GetMultiLinearLayoutInfo's result is dereferenced
            // directly.
            return GetMultiLinearLayoutInfo().GetIndexFromSerialNumber(serial);
        }

        public MultiLinearLayoutInfo GetMultiLinearLayoutInfo()
        {
            return this.MultiWellInfo.MultiLinearLayoutInfo;
        }

        /// <summary>
        /// Multi-linear layouts map the hardware ID, offset included, to an index through the
        /// multi-linear info. Other layouts use the routing or, when there is one array, presence
        /// in the electrode list.
        /// </summary>
        public int GetArrayID(int hwid)
        {
            var multiLinearLayoutInfo = this.GetMultiLinearLayoutInfo();
            int arrayIndex;
            if (multiLinearLayoutInfo != null)
            {
                arrayIndex = multiLinearLayoutInfo.GetIndexFromHardewareIDWithOffset(hwid);
            }
            else
            {
                arrayIndex = GetArrayFromHardwareID(hwid);
            }
            return arrayIndex;
        }

        /// <summary>
        /// hwid must belong to an electrode, because GetElectrodeFromHardwareID returns null
        /// otherwise.
        /// </summary>
        public int GetElectrodeGroupID(int hwid)
        {
            return GetElectrodeFromHardwareID(hwid).Group;
        }

        /// <summary>
        /// Writes each electrode's array index from the routing entry for its hardware ID, or -1
        /// when MultiWellInfo or its routing is null. The dictionary indexer needs every
        /// electrode's hardware ID to be routed; otherwise it throws KeyNotFoundException.
        /// </summary>
        private void UpdateArrayIndesis()
        {
            foreach (var electrode in this.electrodes)
            {
                electrode.SetArrayIndex(this.MultiWellInfo?.ChannelRouting?.ChannelRouting[electrode.HardwareID]?.ArrayID ?? -1);
            }
        }

        /// <summary>
        /// Array indices are refreshed from the routing before serialization so that the XML
        /// electrodes agree with it. As a side effect, this changes the electrodes in place.
        /// </summary>
        public string GetXmlString()
        {
	        UpdateArrayIndesis();
			return YaxSerialization.ToXmlString(this);
		}

		public static ResultTuple FromXmlString(string xmlString, out MeaLayout meaLayout)
	    {
		    // After deserialization the routing is rebuilt from the deserialized electrode list,
		    // which requires the deserialized MultiWellInfo to be non-null.
		    var ret = YaxSerialization.FromXmlString(xmlString, out meaLayout);
		    meaLayout?.MultiWellInfo.RecreateChannelRoutingFromElectrodes(meaLayout.electrodes);
		    return ret;
	    }

        /// <summary>
        /// Merges one source layout per multi-linear group into a new multi-array layout. layouts
        /// is matched to the groups by position, so it needs at least as many entries as
        /// multiLinear has groups; each group becomes the array with the same index.
        /// </summary>
        public static MeaLayout GetCombinedLayout(List<MeaLayout> layouts, bool electrodeTypeFromMultiLinear, MultiLinearLayoutInfo multiLinear, string name, string arrayType, int fixedOffset)
        {
		    var comboLayout = new MeaLayout()
		    {
			    MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, "Comb")
		    };
		    comboLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

		    List<int> hardwareIDs = multiLinear.GetAllHardwareIDs();
			var newMultiLinear = new Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>();
		    int indexOffset = 0;
		    int arrayIndex = 0;
		    foreach (var oldDeviceToChannel in multiLinear.MultiLinear)
		    {
				newMultiLinear.Add(oldDeviceToChannel.Key, new List<MultiLinearLayoutInfo.MultiLinearChannel>());
				comboLayout.meaLayoutHeader = MeaLayoutHeader.CreateStandardHeader(name + (hardwareIDs.Count), "Combined", arrayType, arrayType + (hardwareIDs.Count));
			    comboLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].IsPlaceholder = oldDeviceToChannel.Value.Count == 0;

			    var oldLayout = layouts[arrayIndex];

			    if (oldLayout != null)
			    {
				    // The routing name is set only when the first source layout is present.
				    if (arrayIndex == 0)
				    {
					    comboLayout.MultiWellInfo.ChannelRoutingName = "CombRouting";
				    }

					// The array's grid and group count are taken from array 0 of the source
					// layout, which is read as a single-array layout.
					int gridColumns = oldLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].DisplayGridColumns;
					int gridRows = oldLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].DisplayGridRows;
					comboLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].SetArrayLayout(gridColumns, gridRows);
					comboLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].NumberOfGroups = oldLayout.GetNumberOfGroupsForArray(0);
				    var validIndexes = new List<int>();
				    for (int electrodeIndex = 0; electrodeIndex < oldDeviceToChannel.Value.Count; electrodeIndex++)
				    {
					    // Source hardware IDs are the combined ones shifted back by arrayIndex *
					    // fixedOffset. With fixedOffset 64, combined ID 130 in array 2 is looked
					    // up as 2 in its source layout.
					    MeaElectrode electrode = oldLayout.GetElectrodeFromHardwareID(hardwareIDs[indexOffset] - (arrayIndex * fixedOffset));
					    if (electrode != null)
					    {
						    MeaElectrode newElectrode;
						    // Either the multi-linear info dictates the type, or the source
						    // electrode's type is kept and written back into the multi-linear info
						    // so that the two agree.
						    if (electrodeTypeFromMultiLinear)
						    {
							    MeaElectrode.EnElectrodeType electrodeType = comboLayout.MultiWellInfo.MultiLinearLayoutInfo.GetElectrodeTypeFromHardwareID(hardwareIDs[indexOffset]);
							    newElectrode = new MeaElectrode(
								    electrode.ID, arrayIndex, electrode.Name,
								    electrode.GridRow, electrode.GridColumn, electrodeType,
								    electrode.Group);
						    }
						    else
						    {
							    newElectrode = new MeaElectrode(
								    electrode.ID, arrayIndex, electrode.Name,
								    electrode.GridRow, electrode.GridColumn, electrode.ElectrodeType,
								    electrode.Group);
                        	comboLayout.MultiWellInfo.MultiLinearLayoutInfo.UpdateElectrodeType(hardwareIDs[indexOffset], electrode.ElectrodeType);
							}

						    // The offset comes from the channel at the same position in its group,
						    // so the group's channels and the flat hardwareIDs list must be in the
						    // same order.
						    newElectrode.HardwareIDOffset = oldDeviceToChannel.Value[electrodeIndex].Offset;
							newElectrode.SetHardwareID(hardwareIDs[indexOffset]);
						    comboLayout.electrodes.Add(newElectrode);
					    }
					    else
					    {
						    // validIndexes collects the positions whose channel has no electrode
						    // in the source layout; those channels are dropped from the group
						    // below.
						    validIndexes.Add(electrodeIndex);
					    }
					    // indexOffset advances only inside this branch, walking hardwareIDs in
					    // step with the groups whose source layout is present.
					    indexOffset++;
				    }

				    var newChannels = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
				    for (int i = 0; i < oldDeviceToChannel.Value.Count; i++)
				    {
					    if (!validIndexes.Contains(i))
					    {
						    newChannels.Add(oldDeviceToChannel.Value[i]);
					    }
				    }

					// A group whose source layout is null keeps the empty list added above.
					newMultiLinear[oldDeviceToChannel.Key] = newChannels;
				}
			    arrayIndex++;
		    }
		    // The routing is rebuilt from the collected electrodes before the trimmed channel
		    // lists replace the groups.
		    comboLayout.MultiWellInfo.RecreateChannelRoutingFromElectrodes(comboLayout.electrodes);
		    foreach (var kvp in newMultiLinear)
		    {
			    // The caller's MultiLinearLayoutInfo is changed in place. It is also the instance
			    // attached to the combined layout, so dropped channels disappear from both.
			    multiLinear.MultiLinear[kvp.Key] = kvp.Value;
		    }
		    return comboLayout;
	    }

        /// <summary>
        /// Rewrites an existing layout in place and returns the same object. MultiWellInfo is
        /// rebuilt from multiLinear, and each electrode found at the unshifted hardware ID gets the
        /// full ID with offset 0. For example, connectorIndex 1 with fixedOffset 64 turns combined
        /// ID 70 into a lookup of electrode 6, which is renamed 70. Every shifted ID must exist, or
        /// the assignment throws NullReferenceException.
        /// </summary>
        public static MeaLayout GetLayoutWithOffset(MeaLayout meaLayout, MultiLinearLayoutInfo multiLinear, int connectorIndex, int fixedOffset)
        {
            meaLayout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(multiLinear, "MEA");
            meaLayout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

            var allHardwareIDs = multiLinear.GetAllHardwareIDs();
            for (int electrodeIndex = 0; electrodeIndex < allHardwareIDs.Count; electrodeIndex++)
            {
                var electrode = meaLayout.GetElectrodeFromHardwareID(allHardwareIDs[electrodeIndex] - connectorIndex * fixedOffset);
                electrode.HardwareIDOffset = 0;
                electrode.SetHardwareID(allHardwareIDs[electrodeIndex]);
            }

            return meaLayout;
        }
	}
}
