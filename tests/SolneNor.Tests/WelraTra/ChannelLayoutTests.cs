/*
 * Tests ChannelLayoutDescription, which maps channel numbers to (row, column) slots of a grid and
 * back, with optional display names, and refuses slots outside the grid. Lookups of a slot with no
 * channel or of an unknown channel return null or an empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using global::WelraTra.Plots.Series;
using Xunit;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Job 4: channels mapped to the slots of a grid. ChannelLayout (the pixel mapping and its
    /// OptimalRectangularGridMapping) holds a System.Windows.Size and cannot be loaded here; its
    /// description can.
    /// </summary>
    public class ChannelLayoutTests
    {
        /// <summary>A 2 x 3 grid: channel 10 takes slots (0,0) and (1,0), channel 11 (0,1), channel 12 (1,2).</summary>
        private static Dictionary<int, List<Tuple<int, int>>> Slots()
        {
            // Channel 10 covers two slots, so a channel may take several. Slot (1,1) is left empty
            // for the null lookup.
            return new Dictionary<int, List<Tuple<int, int>>>
            {
                { 10, new List<Tuple<int, int>> { Tuple.Create(0, 0), Tuple.Create(1, 0) } },
                { 11, new List<Tuple<int, int>> { Tuple.Create(0, 1) } },
                { 12, new List<Tuple<int, int>> { Tuple.Create(1, 2) } }
            };
        }

        [Fact]
        public void TheDescriptionMapsChannelsAndSlotsBothWays()
        {
            var description = new ChannelLayoutDescription(2, 3, Slots(), new Dictionary<int, string> { { 10, "A1" }, { 11, "A2" }, { 12, "B3" } });

            Assert.Equal((2, 3), (description.Rows, description.Cols));
            // The channels come back in the order they were added: 10, 11, 12.
            Assert.Equal(new List<int> { 10, 11, 12 }, description.Channels);
            Assert.Equal(10, description.GetChannelForSlot(1, 0));
            Assert.Equal(12, description.GetChannelForSlot(1, 2));
            // (1,1) has no channel, so the lookup gives null.
            Assert.Null(description.GetChannelForSlot(1, 1));
            Assert.Equal(new[] { Tuple.Create(0, 0), Tuple.Create(1, 0) }, description.GetSlotOfChannel(10));
            // An unknown channel gives an empty slot list, not null.
            Assert.Empty(description.GetSlotOfChannel(13));
            Assert.True(description.ContainsChannel(11));
            Assert.False(description.ContainsChannel(13));
            Assert.Equal("B3", description.GetDisplayNameOfChannel(12));
            // With names given, an unknown channel is named by the empty string; without names a
            // channel is named by its number, as the next test shows.
            Assert.Equal(string.Empty, description.GetDisplayNameOfChannel(13));
        }

        [Fact]
        public void WithoutDisplayNamesAChannelIsNamedByItsNumber()
        {
            var description = new ChannelLayoutDescription(2, 3, Slots());
            // The parameterless constructor followed by SetAllData is expected to behave like the
            // three-argument constructor.
            var set = new ChannelLayoutDescription();
            set.SetAllData(2, 3, Slots());

            Assert.Equal("11", description.GetDisplayNameOfChannel(11));
            Assert.Equal("12", set.GetDisplayNameOfChannel(12));
        }

        [Fact]
        public void ASlotBeyondTheRowsOrColumnsIsRefused()
        {
            // Row 3 lies outside a grid of 2 rows (indices 0 and 1), and column 4 outside 3
            // columns (0 to 2); both are refused with IndexOutOfRangeException.
            var rowTooLarge = new Dictionary<int, List<Tuple<int, int>>> { { 1, new List<Tuple<int, int>> { Tuple.Create(3, 0) } } };
            var columnTooLarge = new Dictionary<int, List<Tuple<int, int>>> { { 1, new List<Tuple<int, int>> { Tuple.Create(0, 4) } } };

            Assert.Throws<IndexOutOfRangeException>(() => new ChannelLayoutDescription(2, 3, rowTooLarge));
            Assert.Throws<IndexOutOfRangeException>(() => new ChannelLayoutDescription(2, 3, columnTooLarge));
        }
    }
}
