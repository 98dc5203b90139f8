namespace BetaScreen.Analysis {
    /// <summary>
    /// Represents a single spike activity on a channel.
    /// </summary>
    public class Spike {
        /// <summary>
        /// Constructor. Assigns default values to attributes.
        /// </summary>
        public Spike() {
            // Repeats the property initializers; -1 marks channel and timestamp as not yet set.
            this.ChannelID = -1;
            this.TimeStamp = -1;
            this.Amplitude = 0;
        }

        /// <summary>
        /// Gets and sets the attribute <c>channelID</c>.
        /// </summary>
        public int ChannelID { get; set; } = -1;

        /// <summary>
        /// Gets and sets the attribute <c>timestamp</c>.
        /// </summary>
        public long TimeStamp { get; set; } = -1;

        /// <summary>
        /// Gets and sets the attribute <c>amplitude</c>.
        /// </summary>
        public int Amplitude { get; set; } = 0;

        /// <summary>
        /// Deep-copies a Spike instance to this.
        /// </summary>
        /// <param name="source"> The source to be copied from. </param>
        public void DeepCopy(Spike source) {
            // All members are value types, so copying them one by one leaves no shared state;
            // source must not be null.
            this.ChannelID = source.ChannelID;
            this.TimeStamp = source.TimeStamp;
            this.Amplitude = source.Amplitude;
        }
    }
}
