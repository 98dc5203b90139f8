/*
 * Read access to resampled points for each channel, indexed by channel and position, plus a Y
 * range as doubles.
 */
using System.Collections.Generic;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Offers access to resampled points
    /// </summary>
    public interface IChannelPointSeries
    {
        List<int> Channels { get; }
        int GetCount(int channelID);
        IResamplePoint this[int channel, int index] { get; }

        DoubleRange GetYRange();
    }
}
