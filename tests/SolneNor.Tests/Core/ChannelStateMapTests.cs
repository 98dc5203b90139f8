/*
 * Checks ChannelStateMap, which holds a state for each hardware ID. It checks how a map is built
 * from ID lists, how an in-port's selection merges with an out-port's map, and how two maps
 * compare their selected IDs and their IDs. It also checks which of the other states count as
 * selected, and that copies do not share data with their source.
 */
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Streams;
using Xunit;
using State = NorneMex.Core.Streams.ChannelStateMap.EnChannelState;

namespace SolneNor.Tests.Core
{
    public class ChannelStateMapTests
    {
        /// <summary>
        /// Adds the channels in the given order, and the tests compare ChannelIDs.Values in that
        /// order.
        /// </summary>
        private static ChannelStateMap Map(params (int hwID, State state)[] channels)
        {
            var map = new ChannelStateMap();
            foreach (var channel in channels)
            {
                map.Add(channel.hwID, channel.state);
            }
            return map;
        }

        [Fact]
        public void SelectionMapsAreMadeMergedAndCompared()
        {
            var map = new ChannelStateMap();
            // IDs that are not in the selected list become Disabled, not Unselected.
            map.GenerateMapFromHwIDs(new List<int> { 1, 2, 3, 4, 5 }, new List<int> { 2, 4 });
            Assert.Equal(new[] { State.Disabled, State.Selected, State.Disabled, State.Selected, State.Disabled }, map.ChannelIDs.Values);
            Assert.Equal(new[] { 2, 4 }, map.GetSelectedChannelIDs());
            Assert.Equal((5, 2), (map.GetNumberOfChannels(), map.GetNumberOfSelectedChannels()));

            // the in-port's own selection merged with the one the out-port sends (in the explorers' names)
            ChannelStateMap inPort = Map((1, State.Selected), (2, State.Selected), (3, State.Unselected), (4, State.Unselected), (5, State.Disabled));
            ChannelStateMap outPort = Map((1, State.NotSelected), (2, State.Disabled), (3, State.Disabled), (4, State.Enabled), (5, State.Enabled));
            // Traced per channel: out-port NotSelected or Disabled turns channels 1 to 3 Disabled.
            // Channel 4 has out-port Enabled and keeps Unselected. Channel 5 has out-port Enabled
            // and goes from Disabled to Selected.
            inPort.GenerateMapWithSelection(outPort);
            Assert.Equal(new[] { State.Disabled, State.Disabled, State.Disabled, State.Unselected, State.Selected }, inPort.ChannelIDs.Values);
            Assert.Equal(new[] { 5 }, inPort.GetSelectedChannelIDs());

            // what the DataInPort hands on as ChannelChangedActionInfo: (selected now, no longer selected)
            ChannelStateMap before = Map((1, State.Selected), (2, State.Selected), (3, State.Unselected), (4, State.Disabled));
            ChannelStateMap after = Map((1, State.Selected), (2, State.Unselected), (3, State.Selected), (4, State.SelectedForStream), (6, State.Selected));
            (List<int> added, List<int> removed) = before.CompareSelectedHwIDs(after);
            Assert.Equal(new[] { 3, 4 }, added);
            Assert.Equal(new[] { 2 }, removed);
        }

        [Fact]
        public void SelectionStatesOfTheOtherPartsMeetTheMapsStates()
        {
            ChannelStateMap map = Map((1, State.Shown), (2, State.Active), (3, State.HasData), (4, State.BACKGROUND), (5, State.ConstantZero), (6, State.UnselectedForStream));

            // Shown, Active, HasData and BACKGROUND count as selected. ConstantZero and
            // UnselectedForStream are stored as Unselected.
            Assert.Equal(new[] { 1, 2, 3, 4 }, map.GetSelectedChannelIDs());
            Assert.Equal(new[] { State.Unselected, State.Unselected }, map.ChannelIDs.Values.Skip(4));
        }

        [Fact]
        public void CopiesAndSelectionChangesStayWithTheirMap()
        {
            ChannelStateMap map = Map((1, State.Selected), (2, State.Unselected), (3, State.Disabled));
            map.HeadstageInfos.Add(0, new ChannelStateMap.HeadstageInfo("HS-1", 0, 0));

            ChannelStateMap copy = map.Copy();
            // ID 9 is not in the map, so it is dropped. IDs 2 and 3 keep their states and the
            // headstage info is carried over.
            ChannelStateMap part = map.CopyForHardwareIDs(new List<int> { 2, 3, 9 });
            map.SetAllChannelsSelected(true);
            map.SetChannelSelected(3, false);

            // Changes made after copying stay in this map. After both calls, 1 and 2 are selected
            // and 3 is not.
            Assert.Equal(new[] { 1, 2 }, map.GetSelectedChannelIDs());
            Assert.Equal(new[] { 1 }, copy.GetSelectedChannelIDs());
            Assert.Equal(new[] { 2, 3 }, part.ChannelIDs.Keys);
            Assert.Equal(new[] { State.Unselected, State.Disabled }, part.ChannelIDs.Values);
            Assert.Equal("HS-1", part.HeadstageInfos[0].HeadstageSerialNumber);
            // The part holds its own headstage info object with the same values.
            Assert.NotSame(map.HeadstageInfos[0], part.HeadstageInfos[0]);

            (List<int> newOnes, List<int> vanished) = copy.CompareHwIDs(part);
            Assert.Empty(newOnes);
            Assert.Equal(new[] { 1 }, vanished);
        }
    }
}
