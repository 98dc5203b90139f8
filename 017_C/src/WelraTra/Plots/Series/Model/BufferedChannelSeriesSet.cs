namespace WelraTra.Plots.Series.Model
{
    using System;

    /// <summary>
    /// This is the BufferedChannelSeriesSet class, that shows raw data!
    /// </summary>
    public class BufferedChannelSeriesSet<TX, TY> : ChannelSeriesSet<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        /// <summary>
        /// The buffer length.
        /// </summary>
        private decimal bufferLength;

        /// <summary>
        /// Gets or sets the length of the buffer.
        /// </summary>
        /// <value>
        /// The length of the buffer.
        /// </value>
        public decimal BufferLength
        {
            get
            {
                return this.bufferLength;
            }

            set
            {
                // Assigning the current value again does nothing. Because the field starts at 0,
                // setting 0 first never reaches the inner series.
                if (this.bufferLength != value)
                {
                    this.bufferLength = value;
                    this.SetBufferDuration(this.bufferLength);
                }
            }
        }

        /// <summary>
        /// Runs under SyncRoot so InnerSeries is enumerated while the lock is held. Series not
        /// implementing IBufferedSeries are skipped silently.
        /// </summary>
        private void SetBufferDuration(decimal d)
        {
            lock (this.SyncRoot)
            {
                {
                    foreach (var channelSeries in this.InnerSeries)
                    {
                        var bufferedChannelSeries = channelSeries as IBufferedSeries;
                        if (bufferedChannelSeries != null)
                        {
                            bufferedChannelSeries.BufferLength = d;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferedChannelSeriesSet{TX,TY}" /> class.
        /// </summary>
        /// <param name="channelLayout">The channel layout.</param>
        public BufferedChannelSeriesSet(IChannelLayout channelLayout)
            : base(channelLayout)
        { }
    }
}
