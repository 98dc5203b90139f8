/*
 * Combines pairs of input channels sample by sample, and each configured operation yields one
 * output channel keyed by its own ID. GetOutputLayout describes those outputs as a new rectangular
 * grid layout plus a channel state map. Process computes the output samples for each raw data
 * packet. Both read the same PairwiseChannelSettings instance, which either the Settings setter or
 * the PairwiseChannelSettings setter can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using WelraTra.Plots.Series;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    public class PairwiseChannelOperation : CrossChannelOperationType
    {
        /// <summary>
        /// Shared by GetOutputLayout and Process; the constructor fills it with empty settings, so
        /// it is null only if the PairwiseChannelSettings setter stores null.
        /// </summary>
        private PairwiseChannelSettings settings;

        public override CrossChannelOperationTypeEnum Type
        {
            get { return CrossChannelOperationTypeEnum.PairwiseChannel; }
        }

        public override CrossChannelOperationSettings Settings
        {
            get { return settings; }
            // Values of any other operation type are ignored, and the previous settings stay in
            // place; the cast relies on this type check.
            set
            {
                if (value.Type == CrossChannelOperationTypeEnum.PairwiseChannel)
                    settings = (PairwiseChannelSettings)value;
            }
        }

        public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
        {
            // The result is built only from the configured operations and the input channel
            // states; the geometry of the input layout does not enter it.
            return GetLayout(settings.PairwiseChannelOperations, channelStateMap);
        }

        private static Tuple<MeaLayout, ChannelStateMap> GetLayout(IList<SinglePairwiseChannelOperation> operations, ChannelStateMap channelStateMap)
        {
            var channelCount = operations.Count;
            // With no operations there is nothing to lay out, and both tuple items come back null.
            if (channelCount < 1)
                return new Tuple<MeaLayout, ChannelStateMap>(null,null);
            // Item1 and Item2 give the grid size, and Item3 maps a running index to a grid cell;
            // with three operations, for example, indices 0, 1 and 2 each get a cell from Item3.
            var mapping = ChannelLayout.OptimalRectangularGridMapping(operations.Count);
            var definition = new Dictionary<int, Tuple<int, int>>();
            var usedLabels = new Dictionary<int, string>();
            var layoutChannelStates = new ChannelStateMap();

            int counter = 0;
            foreach (var channelDescriptor in operations)
            {
                int newChannelID = channelDescriptor.ID;

                // An output is HasData only when both source channels appear in the input map and
                // both have data; if either is missing or in any other state, the output is
                // ConstantZero.
                if (channelStateMap.ChannelIDs.ContainsKey(channelDescriptor.Channel1.ID) && channelStateMap.ChannelIDs[channelDescriptor.Channel1.ID] == ChannelStateMap.EnChannelState.HasData &&
                    channelStateMap.ChannelIDs.ContainsKey(channelDescriptor.Channel2.ID) && channelStateMap.ChannelIDs[channelDescriptor.Channel2.ID] == ChannelStateMap.EnChannelState.HasData)
                    layoutChannelStates.Add(newChannelID, ChannelStateMap.EnChannelState.HasData);
                else
                    layoutChannelStates.Add(newChannelID, ChannelStateMap.EnChannelState.ConstantZero);

                // Grid cells follow the order of the operation list, not the operation IDs.
                definition[newChannelID] = mapping.Item3(counter);
                usedLabels[newChannelID] = channelDescriptor.Label;
                counter++;
            }

            var newLayout = MeaLayout.CreateLayoutFromDefinition(
                new Tuple<int, int>(mapping.Item1, mapping.Item2),
                definition,
                usedLabels,
                "XC", "XCT", 0);

            newLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType = "PwCO";
            return new Tuple<MeaLayout, ChannelStateMap>(newLayout, layoutChannelStates);
        }

        public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
        {
            var result = new Dictionary<int, DataChunk<int>>();
            if (settings.PairwiseChannelOperations.Count > 0)
            {
                foreach (var operation in settings.PairwiseChannelOperations)
                {
                    // An operation whose source channels are not both in this packet produces no
                    // entry, so the result can hold fewer channels than the layout.
                    if (rawDataPacket.Data.ContainsKey(operation.Channel1.ID) && rawDataPacket.Data.ContainsKey(operation.Channel2.ID))
                    {
                        // The stored expression is compiled into a delegate again for each
                        // operation in every packet.
                        var func = operation.Operation.Compile();

                        // The output length follows channel 1, and the loop reads channel 2 up to
                        // that same index, so channel 2 needs at least as many samples.
                        var chunk = new int[rawDataPacket.Data[operation.Channel1.ID].Data.Length];

                        var data1 = rawDataPacket.Data[operation.Channel1.ID].Data;
                        var data2 = rawDataPacket.Data[operation.Channel2.ID].Data;
                        for (int i = 0; i < chunk.Length; i++)
                            chunk[i] = (int)func(data1[i], data2[i]);

                        // The output's timestamp and Last flag are copied from channel 1's chunk.
                        var output = new DataChunk<int>(operation.ID, rawDataPacket.Data[operation.Channel1.ID].TimeStamp, rawDataPacket.Data[operation.Channel1.ID].Last, chunk);
                        result[operation.ID] = output;
                    }
                }
            }
            return result;
        }

        public PairwiseChannelSettings PairwiseChannelSettings
        {
            get { return settings; }
            set { settings = value; }
        }

        public PairwiseChannelOperation()
        {
            settings = new PairwiseChannelSettings();
        }
    }
}
