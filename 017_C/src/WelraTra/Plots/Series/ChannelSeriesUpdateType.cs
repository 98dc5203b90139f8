using System;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Specifies what changed in the <see cref="IChannelSeries"/> was updated
    /// </summary>    
    [Flags]    
    public enum ChannelSeriesUpdateType
    {
        /// <summary>
        /// Values are distinct bits and can combine, e.g. 0x01 | 0x08 = 0x09 for changed and
        /// resampled.
        /// </summary>
        SeriesDataChanged = 0x01,//Append data / Remove data
        SeriesCleared = 0x02,//Series within slot was cleared
        ChannelSeriesSetCleared = 0x04,//Series set was cleared
        SeriesResampled = 0x08 //Data has been resampled
    }
}
