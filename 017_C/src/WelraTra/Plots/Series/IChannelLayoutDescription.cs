using System;
using System.Collections.Generic;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// This Interface contains all necessary members to map data onto the viewport.
    /// Methods are designed in a thread-safe manner.
    /// </summary>
    /// <remarks>
    /// As DataStream requires its own representation, the members are created within DataDisplays intefaces anyhow.
    /// </remarks>
    public interface IChannelLayoutDescription
    {
        int Rows { get; }
        int Cols { get; }
        List<int> Channels { get; }

        string GetDisplayNameOfChannel(int channel);
        bool ContainsChannel(int channel);
        
        /// <summary>
        /// Returns a list because one channel may fill several slots.
        /// </summary>
        List<Tuple<int, int>> GetSlotOfChannel(int channel);
        /// <summary>
        /// Null marks a slot that holds no channel.
        /// </summary>
        int? GetChannelForSlot(int x, int y);
    }
}
