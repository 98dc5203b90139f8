namespace Branelor.MeaConfigurations
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Linq;


	/// <summary>Deals with info about channel routing and multiple electrode arrays.</summary>
	public class MultiWellInfo
	{
		public const string StandardRoutingName = "Standard";
		public const string DeserializedRoutingName = "Deserialized";

		public string              ChannelRoutingName { get; set; }
		public MultiWellArrayInfo  MultiwellArrayInfo { get; private set; }
		public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }
		internal MeaChannelRouting ChannelRouting     { get; private set; }

		/// <summary>
		/// These forward to MultiwellArrayInfo, which stays null on a new instance until a factory,
		/// ReadXml or GetMultiwellInfoForArray sets it.
		/// </summary>
		public int NumberOfArrays   => MultiwellArrayInfo.ElectrodeArrayInfos.Count;
		public int ArrayGridColumns => MultiwellArrayInfo.ArrayGridColumns;
		public int ArrayGridRows    => MultiwellArrayInfo.ArrayGridRows;


		/// <summary>Use this function to create the multi well info if the array structure and channel
		/// routing is known.</summary>
		/// <param name="numChannels">Number of recording channels.</param>
		/// <param name="offset">Used to calculate the eletrode hardware ID range. It is needed for
		/// switch-based systems.</param>
		public static MultiWellInfo GetDummyInfo(int numChannels, int offset, string prefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRouting = new MeaChannelRouting(),
				ChannelRoutingName = StandardRoutingName,
				MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(numChannels, prefix)
			};
			// Runs after the initializer, so the routing is sized from the array info's
			// ChannelRoutingNumChannels, not from numChannels directly.
			info.ChannelRouting.CreateStandardRouting(info.MultiwellArrayInfo.ChannelRoutingNumChannels, offset);
			return info;
		}


		/// <summary>Use this function to create the multi well info if the array structure and channel
		/// routing is known.
		/// The hardware ids are number from 0-11. These correspond to electrode numbers 1-12.
		/// The electrode location is corresponding to the position in the linear list.</summary>
		/// <param name="hwids">List of harware ids</param>
		public static MultiWellInfo GetDummyInfo(List<int> hwids, string prefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRouting = new MeaChannelRouting(),
				ChannelRoutingName = StandardRoutingName,
				MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(hwids.Count, prefix)
			};
			info.ChannelRouting.CreateStandardRouting(hwids);
			return info;
		}


		/// <summary>Use this function to create the multi well info if the array structure and channel
		/// routing is known.</summary>
		/// <param name="electrodes">Dictionary of electrode IDs, BRANELOR local numbers (location) and if
		/// the electrode is to use (true) or not (false).</param>
		public static MultiWellInfo GetDummyInfo(Dictionary<int, bool> electrodes, string prefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRouting = new MeaChannelRouting(),
				ChannelRoutingName = StandardRoutingName,
				MultiwellArrayInfo = MultiWellArrayInfo.GetSingleArrayInfo(electrodes.Count, prefix)
			};
			info.ChannelRouting.CreateStandardRouting( electrodes );
			return info;
		}


		public static MultiWellInfo GetInfoFromMultiLinear(MultiLinearLayoutInfo multiLinear, string prefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRoutingName = "W2100Multiwell",
				ChannelRouting = new MeaChannelRouting()
			};
			info.ChannelRouting.CreateFromMultiLinear(multiLinear);
			info.MultiwellArrayInfo = MultiWellArrayInfo.GetMultiwellInfoFromMultiLinear(multiLinear, prefix);
			return info;
		}


		/// <summary>
		/// Builds a new info in which the array at swapArrayIndex gets the given hardware ids and a
		/// swapArrayCols by swapArrayRows grid. It keeps that array's grid position, name, label
		/// prefix and creation type. swapArrayIndex must be a valid index into ElectrodeArrayInfos.
		/// </summary>
		public MultiWellInfo CopyAndSwap(int swapArrayIndex, List<int> hwidsSwapArray, int swapArrayCols, int swapArrayRows)
		{
			var result = new MultiWellInfo
			{
				ChannelRoutingName = ChannelRoutingName,
				ChannelRouting     = ChannelRouting.CopyAndSwap(swapArrayIndex, hwidsSwapArray)
			};

			int arrayGridColumn     = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayGridColumn;
			int arrayGridRow        = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayGridRow;
			var arrayName           = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayName;
			var arrayLabelPrefix    = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayLabelPrefix;
			var arrayCreationType   = MultiwellArrayInfo.ElectrodeArrayInfos[swapArrayIndex].ArrayCreationType;
			var arrayInfo = new ElectrodeArrayInfo(swapArrayIndex, arrayName, arrayLabelPrefix, arrayCreationType,
				arrayGridColumn, arrayGridRow, swapArrayCols, swapArrayRows, false, 0);

			result.MultiwellArrayInfo = MultiwellArrayInfo.CopyAndSwap(swapArrayIndex, arrayInfo);

			return result;
		}


		/// <summary>
		/// Replaces this instance's array info and routing with the single well at arrayIndex taken
		/// from meaWellInfo. ChannelRoutingName is left unchanged.
		/// </summary>
		public void GetMultiwellInfoForArray(int arrayIndex, MultiWellInfo meaWellInfo)
		{
			MultiwellArrayInfo = meaWellInfo.MultiwellArrayInfo.GetSingleWellInfoForArray(arrayIndex);
			ChannelRouting = meaWellInfo.ChannelRouting.GetSingleWellRoutingForArray(arrayIndex);
			// Must follow the routing assignment: the channel count comes from the extracted
			// routing's ids, so the well is described standalone.
			MultiwellArrayInfo.ChannelRoutingNumChannels = ChannelRouting.GetIDsForArray(arrayIndex).Count;

			MultiwellArrayInfo.ChannelRoutingOffset = 0;
		}


		public void RecreateChannelRoutingFromElectrodes(List<MeaElectrode> electrodes)
		{
			// Marks the routing as rebuilt so it is not taken for the Standard one.
			ChannelRoutingName = DeserializedRoutingName;
			ChannelRouting = new MeaChannelRouting();
			ChannelRouting.CreateRoutingFromElectrodeDescription(electrodes);
		}


		public void ReadXml(XDocument xDoc, string path)
		{
			// Read first, because the routing file name and the fallback count and offset come
			// from it.
			MultiwellArrayInfo = new MultiWellArrayInfo();
			MultiwellArrayInfo.ReadXml(xDoc);

			ChannelRouting = new MeaChannelRouting();
			// Combines the path with the routing name from the array info, then appends the
			// extension. For example "cfg" and "Standard" give "cfg\Standard.xml".
			string channelRoutingFilePath = Path.Combine(path, MultiwellArrayInfo.ChannelRoutingName) + ".xml";
			// Only the Standard routing may be generated when its file is missing. If a Standard
			// file exists it is loaded instead. Any other name with no file makes XDocument.Load
			// throw.
			if( MultiwellArrayInfo.ChannelRoutingName == StandardRoutingName && !File.Exists(channelRoutingFilePath) )
			{
				ChannelRouting.CreateStandardRouting(MultiwellArrayInfo.ChannelRoutingNumChannels, MultiwellArrayInfo.ChannelRoutingOffset);
			}
			else
			{
				var xDoc2 = XDocument.Load(channelRoutingFilePath);
				ChannelRouting.ReadXml(xDoc2);
			}
		}


		public static MultiWellInfo GetLinearLayoutInfo(List<int> hwids, string namePrefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRouting     = new MeaChannelRouting(),
				ChannelRoutingName = StandardRoutingName,
				MultiwellArrayInfo = MultiWellArrayInfo.GetLinearLayoutInfo(hwids.Count, namePrefix)
			};
			info.ChannelRouting.CreateStandardRouting(hwids);
			return info;
		}


		public static MultiWellInfo GetLinearLayoutInfo(int numChannels, string namePrefix)
		{
			var info = new MultiWellInfo
			{
				ChannelRouting     = new MeaChannelRouting(),
				ChannelRoutingName = StandardRoutingName,
				MultiwellArrayInfo = MultiWellArrayInfo.GetLinearLayoutInfo(numChannels, namePrefix)
			};
			// The offset is always 0 here, unlike GetDummyInfo with an explicit offset.
			info.ChannelRouting.CreateStandardRouting(numChannels, 0);
			return info;
		}
	}
}
