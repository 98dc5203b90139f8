namespace WelraTra.Plots.Series
{
    using System;

    using WelraTra.Plots.Numerics;

    /// <seealso cref="System.EventArgs" />
    public class ChannelSeriesSetUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type of the update.
        /// </summary>
        /// <value>
        /// The type of the update.
        /// </value>
        private readonly ChannelSeriesUpdateType updateType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSeriesSetUpdatedEventArgs"/> class.
        /// </summary>
        public ChannelSeriesSetUpdatedEventArgs()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSeriesSetUpdatedEventArgs" /> class.
        /// </summary>
        /// <param name="updateType">Type of the update.</param>
        public ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType updateType)
        {
            // The field is readonly, so the update type is fixed once constructed; the
            // parameterless constructor leaves it at the enum's default (zero) value.
            this.updateType = updateType;
        }

        /// <summary>
        /// Gets the type of the channel series update.
        /// </summary>
        /// <value>
        /// The type of the channel series update.
        /// </value>
        public ChannelSeriesUpdateType ChannelSeriesUpdateType => this.updateType;
    }
}
