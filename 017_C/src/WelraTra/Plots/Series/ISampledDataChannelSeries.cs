using System;
using Branelor.DataStream;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Represents a channel series that stores discretely sampled data and creates resample points for this data
    /// </summary>
    /// <typeparam name="TX"></typeparam>
    /// <typeparam name="TY"></typeparam>
    public interface ISampledDataChannelSeries<TX, TY, TD> : IChannelSeries, IChannelSeries<TX, TY> where TX : IComparable where TY : IComparable where TD : struct, IComparable
    {
        /// <summary>
        /// TD is the raw sample type from data packets, separate from the plotted TY.
        /// </summary>
        decimal SampleRate { get; set; }

        decimal ADCStepFactor { get; set; }
        void AddData(RawDataPacket<TD> dataPacket);
    }
}
