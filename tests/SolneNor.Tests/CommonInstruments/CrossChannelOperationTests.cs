/*
 * Tests the cross-channel operations, each built by CrossChannelOperationTypeFactory from its
 * settings: simple reference, complex reference and pairwise. Each processes the same
 * three-channel packet of three samples, and the output is checked per channel. For the two
 * reference operations, GetOutputLayout must mark the returned layout with a new
 * ArrayCreationType. The layout passed in must stay as it was. The pairwise tests also check that
 * the expression string survives unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using CommonInstruments.CommonCrossChannelInstrument;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 3: re-reference and combine channels with the cross-channel operations, made through the factory from
    /// their settings as the instrument does, and their output layouts.
    /// </summary>
    public class CrossChannelOperationTests
    {
        private static readonly StreamID Stream = new StreamID(EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage, "Raw Data");

        private static RawDataPacket<int> Packet()
        {
            // Channel 1 holds 100, 200, 300, channel 2 holds 10, 20, 30 and channel 3 holds -40,
            // 0, 40.
            return new RawDataPacket<int>(0, 300, new Dictionary<int, DataChunk<int>>
            {
                { 1, new DataChunk<int>(1, 0, false, new[] { 100, 200, 300 }) },
                { 2, new DataChunk<int>(2, 0, false, new[] { 10, 20, 30 }) },
                { 3, new DataChunk<int>(3, 0, false, new[] { -40, 0, 40 }) },
            });
        }

        private static List<ChannelIdentifier> Channels()
        {
            return new List<ChannelIdentifier> { new ChannelIdentifier(1, "E1"), new ChannelIdentifier(2, "E2"), new ChannelIdentifier(3, "E3") };
        }

        private static MeaLayout Layout()
        {
            return MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 1, "E1" }, { 2, "E2" }, { 3, "E3" } }, "Test", 3);
        }

        /// <summary>
        /// Every channel is marked as having data, so none is left out of the output layout for
        /// lack of data.
        /// </summary>
        private static ChannelStateMap AllWithData()
        {
            var map = new ChannelStateMap();
            foreach (int id in new[] { 1, 2, 3 })
            {
                map.Add(id, ChannelStateMap.EnChannelState.HasData);
            }
            return map;
        }

        [Fact]
        public void SimpleReferenceSubtractsTheReferenceChannelAndLeavesTheInputLayoutAlone()
        {
            CrossChannelOperationType operation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(new SimpleReferenceSettings(2, "E2", Channels()));

            Dictionary<int, DataChunk<int>> result = operation.Process(Packet(), Stream);

            Assert.IsType<SimpleReferenceOperation>(operation);
            // Each channel minus channel 2: 100 − 10 = 90 and -40 − 10 = -50, and channel 2 minus
            // itself gives 0.
            Assert.Equal(new[] { 90, 180, 270 }, result[1].Data);
            Assert.Equal(new[] { 0, 0, 0 }, result[2].Data);
            Assert.Equal(new[] { -50, -20, 10 }, result[3].Data);

            MeaLayout input = Layout();
            string inputType = input.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType;
            // The tuple's Item1 is the output layout.
            var output = operation.GetOutputLayout(input, AllWithData());
            Assert.Equal("SimRef", output.Item1.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType);
            // The type was read before the call, so this shows the input layout was not changed.
            Assert.Equal(inputType, input.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType);
            // The reference channel stays in the output, so all three electrodes remain.
            Assert.Equal(3, output.Item1.Electrodes(0).Count);
        }

        [Fact]
        public void ComplexReferenceSubtractsTheAverageOfTheReferencesAndLeavesTheInputLayoutAlone()
        {
            var settings = new ComplexReferenceSettings(new[] { new ChannelIdentifier(1, "E1"), new ChannelIdentifier(3, "E3") }, Channels());
            CrossChannelOperationType operation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(settings.GetDeepCopy());

            Dictionary<int, DataChunk<int>> result = operation.Process(Packet(), Stream);

            // average of channels 1 and 3: 30, 100, 170
            Assert.IsType<ComplexReferenceOperation>(operation);
            // 100 − 30 = 70, 200 − 100 = 100, 300 − 170 = 130; for channel 2, 10 − 30 = -20.
            Assert.Equal(new[] { 70, 100, 130 }, result[1].Data);
            Assert.Equal(new[] { -20, -80, -140 }, result[2].Data);

            MeaLayout input = Layout();
            var output = operation.GetOutputLayout(input, AllWithData());
            Assert.Equal("ComRef", output.Item1.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType);
            Assert.NotEqual("ComRef", input.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType);
        }

        [Fact]
        public void PairwiseOperationComputesTheTemplateForEachPair()
        {
            var pair = new SinglePairwiseChannelOperation { Channel1 = new ChannelIdentifier(1, "E1"), Channel2 = new ChannelIdentifier(2, "E2"), OperationExpression = "1 * ch1 - 0.5 * ch2" };
            var template = new OperationTemplateViewModel { Factor1 = 1, Factor2 = 2, Operation = "+" };
            // From the template: 1 × ch1 + 2 × ch2, with channel 3 as ch1 and channel 1 as ch2.
            var sum = new SinglePairwiseChannelOperation(new ChannelIdentifier(3, "E3"), new ChannelIdentifier(1, "E1"), template.GetOperationAsExpression());
            var settings = new PairwiseChannelSettings(new[] { pair, sum });
            CrossChannelOperationType operation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(settings.GetDeepCopy());

            Dictionary<int, DataChunk<int>> result = operation.Process(Packet(), Stream);

            // Output IDs combine both channels: 1 × MaxNumberOfPairwiseChannelOperations + 2 here.
            // 100 − 0.5 × 10 = 95 and 300 − 15 = 285.
            Assert.Equal(new[] { 95, 190, 285 }, result[1 * SinglePairwiseChannelOperation.MaxNumberOfPairwiseChannelOperations + 2].Data);
            // -40 + 2 × 100 = 160 and 40 + 2 × 300 = 640. The key 30001 fits the same rule as 3 ×
            // 10000 + 1.
            Assert.Equal(new[] { 160, 400, 640 }, result[30001].Data);
            Assert.Equal("1 * ch1 - 0.5 * ch2", pair.OperationExpression);
            // (its output layout is laid out by WelraTra's ChannelLayout, which needs WindowsBase: not run here)
        }

        [Fact]
        public void APairwiseDifferenceWithANegativeFirstFactorIsReadBack()
        {
            var pair = new SinglePairwiseChannelOperation { Channel1 = new ChannelIdentifier(1, "E1"), Channel2 = new ChannelIdentifier(2, "E2"), OperationExpression = "-1 * ch1 - 0.5 * ch2" };

            // Operation compiles to a function of (ch1, ch2): -1 × 100 − 0.5 × 10 = -105, so the
            // leading minus is read as part of the first factor.
            Assert.Equal(-105.0, pair.Operation.Compile()(100, 10));
            Assert.Equal("-1 * ch1 - 0.5 * ch2", pair.OperationExpression);
        }
    }
}
