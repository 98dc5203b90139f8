using System;
using System.Windows.Media;
using NorneMex.Core.Streams;
using WelraTra.Plots.Series;


namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Contract for one cross-channel operation: upstream channel info goes in through
    /// SetChannelInfo, and the resulting layout comes back through
    /// GetOutputChannelLayoutDescription.
    /// </summary>
    public interface ICrossChannelOperationViewModel
    {
        /// <summary>
        /// Event fires when output channel layout is changed
        /// </summary>
        event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;

        /// <summary>
        /// Plain EventHandler with no payload, so subscribers must read any state they need from
        /// this object.
        /// </summary>
        event EventHandler EvtSyncVm;

        /// <summary>
        /// Operation Name
        /// </summary>
        string OperationName { get; }

        /// <summary>
        /// Operation Icon
        /// </summary>
        Brush OperationIcon { get; }

        /// <summary>
        /// Operation settings
        /// </summary>
        CrossChannelOperationSettings Settings { get; set; }

        /// <summary>
        /// Setting upstream channel informations
        /// </summary>
        /// <param name="arrayName">Array unique name</param>
        /// <param name="channelLayoutDescription">Channel layout description</param>
        /// <param name="channelStateMap">Channel state map</param>
        void SetChannelInfo(
            string arrayName,
            IChannelLayoutDescription channelLayoutDescription,
            ChannelStateMap channelStateMap);

        /// <summary>
        /// Gets channel layout of output channels
        /// </summary>
        /// <returns></returns>
        IChannelLayoutDescription GetOutputChannelLayoutDescription();


        /// <summary>
        /// Counterpart to SetChannelInfo, taking no arguments.
        /// </summary>
        void ResetChannelInfo();

    }
}
