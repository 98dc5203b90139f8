using WelraTra.Plots.Series;
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace WelraTra.Plots.Numerics
{
    public enum ResamplingType
    {
        None,
        MinMax//max-min for the channel's sampled values in input data
    }
    /// <summary>
    /// IResamplerContinuousData.BufferLength will take care of the deletion of old data packages, 
    /// as long as RawDataPackages are added in the right sequence.
    /// </summary>
   
    internal interface IResamplerContinuousData
    {
        /// <summary>
        /// XMin and XMax are long ticks, matching the Int64Range passed to ResampleSignal.
        /// </summary>
        long XMin { get; }
        long XMax { get; } 
        /// <summary>
        /// Old packages are dropped according to this length only when packages arrive in sequence,
        /// as the summary states.
        /// </summary>
        decimal BufferLength { get; set; }

        void AddDataPackage(RawDataPacket<int> dataPackage);

        List<RawDataPacket<int>> GetAllBufferedDataPackages(); // return copy of internally buffered to be able to create new channelseries as well

        /// <summary>
        /// adcStepFactor defaults to 1.0 when omitted.
        /// </summary>
        IChannelPointSeries ResampleSignal(Int64Range tickRange, ResamplingType resamplingType, decimal samplingRate, double channelViewportWidth, decimal adcStepFactor = 1.0M);
               
        /// <summary>
        /// Data is cleared, series is emptied -> new data can be added to IResampler instance again
        /// </summary>
        void Clear();

        /// <summary>
        /// True is signal buffer is epmty, no data was added
        /// </summary>
        /// <returns></returns>
        bool IsEmpty();

        /// <summary>
        /// Provides current data count
        /// </summary>
        int Count();

        /// <summary>
        /// SignalResampled carries plain EventArgs; listeners must fetch the new series themselves.
        /// </summary>
        event EventHandler SignalResampled;
    }
}
