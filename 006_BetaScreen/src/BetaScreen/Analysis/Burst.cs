namespace BetaScreen.Analysis {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a single burst activity.
    /// </summary>
    public class Burst {
        /// <summary>
        /// Constructor. Creates a new List of spikes.
        /// </summary>
        public Burst() {
            this.ChannelID = -1;

            // erzeugt eine neue leere Liste von Spikes
            this.spikeTimeStamps = new List<long>();
        }

        /// <summary>
        /// Gets and sets the attribute <c>channelID</c>.
        /// </summary>
        public int ChannelID { get; set; } = -1;

        /// <summary>
        /// Gets the attribute <c>from</c>. Additional setter is private.
        /// </summary>
        public long From { get; private set; } = -1;

        /// <summary>
        /// Gets the attribute <c>to</c>. Additional setter is private.
        /// </summary>
        public long To { get; private set; } = -1;

        /// <summary>
        /// Gets the duration of the burst. Calculates difference between
        /// <see cref="Burst.From"/> and <see cref="Burst.To"/>.
        /// </summary>
        public long Duration => this.To - this.From;

        /// <summary>
        /// Gets the attribute <c>spikeTimeStamps</c>. Returns a newly created
        /// IReadOnlyList of the originally saved spike timestamps.
        /// </summary>
        public IReadOnlyList<long> SpikeTimeStamps => new List<long>(this.spikeTimeStamps);

        /// <summary>
        /// Gets the attribute <c>numberOfSpikes</c>. Additional private setter.
        /// </summary>
        public int NumberOfSpikes { get; private set; } = 0;

        /// <summary>
        /// Saves every timestamp of a spike that occured during this burst.
        /// </summary>
        private readonly List<long> spikeTimeStamps = new List<long>();

        /// <summary>
        /// Deep-copies a Burst instance to this.
        /// </summary>
        /// <param name="source"> The source to be copied from. </param>
        public void DeepCopy(Burst source) {
            // source must not be null; its first member access throws NullReferenceException.
            this.ChannelID = source.ChannelID;
            this.spikeTimeStamps.Clear();
            // SpikeTimeStamps hands out a new list, so afterwards the two bursts share no list and
            // later adds to either one stay separate.
            this.spikeTimeStamps.AddRange(source.SpikeTimeStamps);
            this.From = source.From;
            this.To = source.To;
            this.NumberOfSpikes = source.NumberOfSpikes;
        }

        /// <summary>
        /// Compares two instances over their attributes
        /// <see cref="Burst.ChannelID"/>, <see cref="Burst.From"/>,
        /// <see cref="Burst.Duration"/> and <see cref="Burst.NumberOfSpikes"/>.
        /// </summary>
        /// <param name="otherBurst"> Burst instance to be compared with. </param>
        /// <returns>
        /// Returns true if values of parametrized burst instance match this burst instance.
        /// </returns>
        public bool Equals(Burst otherBurst) {
            // A null otherBurst makes the int? comparison false and && stops there, so no member
            // of null is read. The timestamps themselves are not compared: the same channel,
            // start, duration and count are enough.
            return this.ChannelID == otherBurst?.ChannelID &&
                this.From == otherBurst.From &&
                this.Duration == otherBurst.Duration &&
                this.NumberOfSpikes == otherBurst.NumberOfSpikes;
        }

        /// <summary>
        /// Adds a timestamp to this Burst instance and checks if changes on
        /// first or last spike occur.
        /// </summary>
        /// <param name="timeStamp"> The timestamp of the spike. </param>
        public void AddSpikeTimeStamp(long timeStamp) {
            // Falls der Spike schon vorhanden ist...
            if (this.spikeTimeStamps.Contains(timeStamp)) {
                // Duplicates are ignored, so NumberOfSpikes counts distinct timestamps only.
                return;
            }

            // The first spike sets both bounds, giving Duration 0; before any spike, From and To
            // are -1.
            if (this.spikeTimeStamps.Count == 0) {
                // .. falls diese erste Spike im Ausbruch...
                this.From = timeStamp;
                this.To = timeStamp;
            } else {
                // Spikes may arrive in any order because From and To track the minimum and
                // maximum. For example, adding 30, 10, 20 gives From 10, To 30, Duration 20.
                if (timeStamp < this.From) {
                    // ...aktualisiert From, falls der Spike einen früheren
                    // Zeitpunkt hat
                    this.From = timeStamp;
                }

                if (timeStamp > this.To) {
                    // ... aktualisiert To, falls der Spike einen späteren
                    // Zeitpunkt hat
                    this.To = timeStamp;
                }
            }

            // Hinzufügt den Spikezeitstempel zur Liste in der Ausbruchsklasse
            this.spikeTimeStamps.Add(timeStamp);

            // Spikeanzahl aktualisieren
            this.NumberOfSpikes = this.NumberOfSpikes + 1;
        }
    }
}
