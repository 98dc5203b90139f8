namespace BetaScreen.Analysis {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Burst analyzer class for a single channel. Groups spikes to represent
    /// single burst activity.
    /// </summary>
    public class BurstAnalyzer {
        /// <summary>
        /// Holds the id of the channel.
        /// </summary>
        private readonly int id;

        /// <summary>
        /// Reference to the <see cref="PropertyBurstAnalyzer"/> object for
        /// the analysis.
        /// </summary>
        private readonly PropertyBurstAnalyzer settings;

        /// <summary>
        /// Gets the id of the channel.
        /// </summary>
        public int ID => this.id;

        /// <summary>
        /// Gets the Reference to the <see cref="PropertyBurstAnalyzer"/> object
        /// for the analysis.
        /// </summary>
        public PropertyBurstAnalyzer Settings => this.settings;

        // Holds the actual results
        private readonly ResultsChannel results;

        /// <summary>
        /// Gets the results to feed.
        /// </summary>
        public ResultsChannel Results => this.results;

        /// <summary>
        /// Occurs when analysis results are available.
        /// </summary>
        public event Action<AnalysisEventArgs> EvtAnalysis;

        /// <summary>
        /// Event args for EvtAnalysis.
        /// </summary>
        public class AnalysisEventArgs : EventArgs {
            private readonly int id;
            private readonly List<Burst> bursts;
            private readonly Burst developpingBurst;
            private readonly long analysTo;

            /// <summary>
            /// Gets the id of the channel to register the result for.
            /// </summary>
            public int ID => this.id;

            /// <summary>
            /// Gets the bursts analyzed.
            /// </summary>
            public List<Burst> Bursts => this.bursts;

            /// <summary>
            /// Gets the burst developping.
            /// </summary>
            public Burst DeveloppingBurst => this.developpingBurst;

            /// <summary>
            /// Gets up to which timestamps the spikes are analyzed.
            /// </summary>
            public long AnalysTo => this.analysTo;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="id"> The id of the channel to register the result for. </param>
            /// <param name="bursts"> The bursts analyzed. </param>
            /// <param name="developpingBurst"> The burst developping. </param>
            /// <param name="analysTo"> Up to which timestamps the spikes are analyzed. </param>
            public AnalysisEventArgs(int id,
                List<Burst> bursts,
                Burst developpingBurst,
                long analysTo) {
                this.id = id;
                // The list is stored by reference, not copied.
                this.bursts = bursts;
                this.developpingBurst = developpingBurst;
                this.analysTo = analysTo;
            }
        }

        /// <summary>
        ///  List of Spikes for memory between adding spikes.
        /// </summary>
        private List<Spike> spikes = new List<Spike>();

        /// <summary>
        /// List of finished Bursts for memory between two notifications.
        /// </summary>
        private List<Burst> burstsFinished = new List<Burst>();

        /// <summary>
        /// Timestamp up to which all spikes are finally analyzed and in the
        /// result. Used for memory between to notifications.
        /// </summary>
        private long resultsTo = -1;

        /// <summary>
        /// Timestamp up to which all spikes are analyzed. Includes also
        /// spikes which are not taken to the burst. Set in
        /// <see cref="BurstAnalyzer.AddSpikes"/> to the timestamp up to which
        /// the spike data can be analyzed.
        /// </summary>
        private long analysTo = -1;

        // Start of the Burst last analyzed.
        private long? lastBurstStart;

        // The current burst developing.
        private Burst burstCurrent;

        // The burst which is expected to come after the last spike added.
        // Used for analyzing the last spikes of an recording.
        private Burst burstFuture;

        // Knows about the start of a burst
        private bool burstStarted;

        // To say that an analysis is running
        private bool analysRunning;

        // To say that experiment is running
        private bool experimentRunning;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id"> The id of the channel. </param>
        /// <param name="settings"> The settings of the analysis. </param>
        /// <param name="results"> The results to feed. </param>
        public BurstAnalyzer(int id,
            PropertyBurstAnalyzer settings, ResultsChannel results) {
            this.id = id;
            this.settings = settings;
            this.results = results;
        }

        /// <summary>
        /// Starts the analysis.
        /// </summary>
        public void StartAnalysis() {
            // A second call while running is ignored, so state is only reset between runs.
            if (this.analysRunning) { return; }

            this.spikes.Clear();
            this.burstsFinished.Clear();

            this.analysTo = -1;
            this.resultsTo = -1;
            this.lastBurstStart = null;
            this.burstCurrent = null;
            this.burstFuture = null;

            this.burstStarted = false;

            this.analysRunning = true;
        }

        /// <summary>
        /// Starts the experiment.
        /// </summary>
        public void StartExperiment() {
            // An experiment can only start inside a running analysis, and results are reset once
            // per experiment, not on repeated calls.
            if (this.analysRunning == false) { return; }

            if (!this.experimentRunning) {
                this.Results.Reset(false, true, false);
                this.experimentRunning = true;
            }
        }

        /// <summary>
        /// Finishes the experiment.
        /// </summary>
        public void FinishExperiment() {
            if (this.experimentRunning) {
                this.experimentRunning = false;
            }
        }

        /// <summary>
        /// Adds spikes to the analysis. Spikes should be ordered by timestamp!
        /// </summary>
        /// <param name="spikes"> The spikes. </param>
        /// <param name="spikeAnalysisTo">
        /// The timestamp to which this spike data can be analyzed. This should
        /// be equal or greater then the largest timestamp of all spikes being
        /// added. Maybe there we may later find in next data packets spikes with
        /// a timestamp before this timestamp.
        /// </param>
        public void AddSpikes(List<Spike> spikes,
            long spikeAnalysisTo) {
            // The first call moves resultsTo from -1 to 0, so the first notification waits until
            // analysTo exceeds NotificationInterval; Finish tests for -1 to see that no spikes
            // were ever added.
            if (this.resultsTo == -1) {
                this.resultsTo = 0;
            }

            this.analysTo = spikeAnalysisTo;

            // Spikes kept from the previous call are skipped below, but they still seed
            // prevTimeStamp, so the first new spike can pair with the last old one.
            int keptCount = this.spikes.Count;

            if (spikes?.Count > 0) {
                this.spikes.AddRange(spikes);
            }

            if (this.spikes.Count > 0) {
                long? prevTimeStamp = null;
                foreach (Spike spike in this.spikes) {
                    if (keptCount > 0) {
                        keptCount--;
                        prevTimeStamp = spike.TimeStamp;
                        continue;
                    }

                    // While burstStarted, the analyzer waits inside the merge interval of a valid
                    // current burst and grows a separate burstFuture candidate; once that
                    // candidate is valid it is merged into the current burst.
                    if (this.burstStarted) {
                        if (this.Isspike(this.burstFuture, prevTimeStamp,
                            spike.TimeStamp)) {
                            // The cast cannot fail: Isspike returns false when prevTimeStamp is
                            // null.
                            this.AddSpike(
                                ref this.burstFuture, (long)prevTimeStamp,
                                spike.TimeStamp);
                        } else if (this.IsBurst(this.burstFuture,
                            spike.TimeStamp)) {
                            this.AddSpike(ref this.burstFuture,
                                spike.TimeStamp);

                            if (this.IsValidBurst(this.burstFuture)) {
                                this.FinishsBurst();
                                this.CreateNewBurst();
                            }
                        } else if (!this.IsInsideMergeInterval(
                            spike.TimeStamp)) {
                            // CreateNewBurst clears the waiting state before FinishBurst emits and
                            // drops the current burst.
                            this.CreateNewBurst();
                            this.FinishBurst();
                        } else {
                            // A spike inside the merge interval that continues no candidate drops
                            // the candidate, but it becomes prevTimeStamp and may open the next
                            // one.
                            this.burstFuture = null;
                        }
                    } else if (this.Isspike(this.burstCurrent, prevTimeStamp,
                            spike.TimeStamp)) {
                        // Two spikes at most MaxStartInterSpikeInterval apart open a burst, e.g.
                        // spikes at 100 and 108 with a limit of 10 give a burst from 100 to 108.
                        this.AddSpike(ref this.burstCurrent,
                            (long)prevTimeStamp, spike.TimeStamp);
                    } else if (this.IsBurst(this.burstCurrent,
                        spike.TimeStamp)) {
                        // The burst grows while the gap to its last spike is at most
                        // MaxEndInterSpikeInterval.
                        this.AddSpike(ref this.burstCurrent, spike.TimeStamp);
                    } else if (!this.burstStarted &&
                            this.IsInsideMergeInterval(spike.TimeStamp)) {
                        // A valid burst that can no longer grow is kept while its merge interval
                        // is open; later spikes are then collected as burstFuture.
                        this.burstStarted = true;
                    } else {
                        // Otherwise the current burst is emitted if valid and silently dropped if
                        // not.
                        this.FinishBurst();
                    }

                    prevTimeStamp = spike.TimeStamp;
                }

                // Am Ende des Abschnitts alle abgearbeiteten Spikes entfernen,
                // die nicht für weitere Ausbrüche relevant sind.
                if (!this.burstStarted) {
                    // This trimming is skipped while burstStarted, because FinishsBurst needs the
                    // spikes lying between the current burst and burstFuture.
                    if (this.burstCurrent is null) {
                        // Falls noch keine Ausbruch am laufen ist, wird
                        // nur der letzte Spike aufgehoben, um mithilfe des
                        // Zeitabstands eventuelle Ausbrüche frühzeitig erkennen
                        // zu können.
                        while (this.spikes.Count > 1) {
                            this.spikes.RemoveAt(0);
                        }
                    } else {
                        // Falls ein Ausbruch am laufen ist, sind dessen Spikes
                        // bereits im Ausbruch gespeichert.
                        this.spikes.Clear();
                    }
                }
            }

            // In BurstFuture "speichert der Analysealrogithmus einen Zustand"
            // als Wartestelle für weitere Spikes im passenden Zeitfenster.
            if (this.burstStarted && this.burstFuture is null &&
                    !this.IsInsideMergeInterval(spikeAnalysisTo)) {
                // No candidate is pending and the data reach beyond the merge interval, so nothing
                // can merge any more and the current burst is final.
                this.CreateNewBurst();
                this.FinishBurst();
            }

            // Falls die Analyse den Zeitrahmen des Ausbruchs verlassen hat,
            // aber noch im Verschmelzungszeitraum liegt, wird auf einen
            // folgenden Ausbruch gewartet.
            if (!this.burstStarted &&
                !this.PointerIsInsideTimeFrame(spikeAnalysisTo) &&
                this.IsInsideMergeInterval(spikeAnalysisTo)) {
                // Example: To 1000, MaxEndInterSpikeInterval 100, MaxMergeInterval 500 start the
                // waiting for analysis times 1100 to 1500.
                this.burstStarted = true;
            }

            // Notifies about new "finished" bursts
            if (this.analysTo - this.resultsTo > this.Settings.NotificationInterval) {
                // The gap must exceed NotificationInterval strictly; Finish notifies regardless.
                this.ResultsPass();
            }
        }

        private bool Isspike(
            Burst lastBurst, long? lastTimeStamp, long currentTimeStamp) {

            // This only opens a new burst: with an existing burst or no previous spike it returns
            // false.
            if (lastBurst != null || lastTimeStamp is null) {
                return false;
            } else {
                long timeDifference
                    = currentTimeStamp - (long)lastTimeStamp;
                return timeDifference
                    <= this.Settings.MaxStartInterSpikeInterval;
            }
        }

        private void AddSpike(ref Burst lastBurst,
            long lastTimeStamp, long currentTimeStamp) {
            // Replaces whatever the reference held with a fresh burst made of the two spikes.
            lastBurst = new Burst {
                ChannelID = ID
            };

            lastBurst.AddSpikeTimeStamp(lastTimeStamp);
            lastBurst.AddSpikeTimeStamp(currentTimeStamp);
        }

        private bool IsBurst(Burst lastBurst, long currentTimeStamp) {
            // A missing or empty burst is never extended.
            if (lastBurst is null || lastBurst.NumberOfSpikes <= 0) {
                return false;
            } else {
                return currentTimeStamp - lastBurst.To
                    <= this.Settings.MaxEndInterSpikeInterval;
            }
        }

        private void AddSpike(ref Burst lastBurst, long currentTimeStamp) {
            // The burst must not be null; this is only called after IsBurst has confirmed one.
            lastBurst.AddSpikeTimeStamp(currentTimeStamp);
        }

        /// <summary>
        /// Only called once burstFuture is valid, so burstFuture.From is read without a null check.
        /// </summary>
        private void FinishsBurst() {
            if (this.burstCurrent is null) {
                return;
            }

            // Ergänzt ggf. burstCurrent um nachfolgende Spikes aus dem
            // spikes-Array - eigentlich nur, wenn ein BurstFuture vorhanden ist
            foreach (Spike spike in this.spikes) {
                // Fügt alle zeitlich nach dem letzten Spike des letzten Burst
                // eingetroffenen Spikes hinzu, die auch zeitlich vor dem
                // frühesten Spike des BurstFuture eingetroffen sind.
                if (spike != null &&
                    spike.TimeStamp > this.burstCurrent.To &&
                    spike.TimeStamp < this.burstFuture.From) {
                    this.burstCurrent.AddSpikeTimeStamp(spike.TimeStamp);
                }
            }

            // Alle Spikes im Bursts "mergen"
            if (this.burstFuture?.SpikeTimeStamps != null) {
                foreach (long timestamp in this.burstFuture.SpikeTimeStamps) {
                    this.burstCurrent.AddSpikeTimeStamp(timestamp);
                }
            }
        }

        /// <summary>
        /// Checks if the point in time lies within the merge interval after
        /// a valid current burst.
        /// </summary>
        /// <param name="point"> The point in time to check. </param>
        /// <returns>
        /// Flag if the point in time lies within the merge interval.
        /// </returns>
        private bool IsInsideMergeInterval(long point) {
            // Requires a valid current burst; the bound is inclusive, e.g. To 1000 and
            // MaxMergeInterval 500 still accept 1500.
            return this.IsValidBurst(this.burstCurrent)
                && point <= this.burstCurrent.To + this.Settings.MaxMergeInterval;
        }

        /// <summary>
        /// Checks if burst is still inside the timeframe of the burst.
        /// </summary>
        /// <param name="point"> The point in time to check. </param>
        /// <returns>
        /// Flag if burst is still inside the timeframe of the burst.
        /// </returns>
        private bool PointerIsInsideTimeFrame(long point) {
            if (this.burstCurrent is null) {
                return false;
            }

            // Strict comparison: To 1000 with MaxEndInterSpikeInterval 100 gives true up to 1099
            // and false from 1100.
            return this.burstCurrent.To
                + this.Settings.MaxEndInterSpikeInterval > point;
        }

        /// <summary>
        /// Resets attributes for a new Burst to be developped.
        /// </summary>
        private void CreateNewBurst() {
            // Clears only the waiting state and candidate; the current burst stays.
            this.burstStarted = false;
            this.burstFuture = null;
        }

        /// <summary>
        /// Moves a copy of the current burst to the finished bursts if it is
        /// valid and remembers its end as lastBurstStart. Resets the current
        /// burst.
        /// </summary>
        private void FinishBurst() {
            if (this.IsValidBurst(this.burstCurrent)) {
                // A deep copy is stored, so the finished entry shares no state with the object
                // ResultsPass may have handed out as the developing burst.
                Burst lastBurstFinished = new Burst();
                lastBurstFinished.DeepCopy(this.burstCurrent);
                this.burstsFinished.Add(lastBurstFinished);
                // lastBurstStart receives the end (To) of the finished burst.
                this.lastBurstStart = this.lastBurstStart = lastBurstFinished.To;
            }

            // Invalid bursts are discarded here without being reported.
            this.burstCurrent = null;
        }

        private bool IsValidBurst(Burst lastBurst) {

            if (lastBurst is null) {
                return false;
            } else {
                // Both limits are inclusive.
                return lastBurst.NumberOfSpikes
                        >= this.Settings.MinNumberOfSpikesInBurst
                    && lastBurst.Duration >= this.Settings.MinBurstDuration;
            }
        }

        /// <summary>
        /// Sends results to notify clients.
        /// </summary>
        private void ResultsPass() {
            // Finished bursts reach Results only during an experiment, yet the event below still
            // reports them.
            if (this.experimentRunning && this.burstsFinished.Count > 0) {
                this.Results.Bursts.AddRange(this.burstsFinished);
            }

            Burst burstCurrentCopy = null;

            if (this.IsValidBurst(this.burstCurrent)) {
                // The live object is passed, not a copy, so it keeps changing after the event.
                burstCurrentCopy = this.burstCurrent;
            }

            // Handlers get the same list that is cleared below, so they must copy it during the
            // call.
            this.EvtAnalysis?.Invoke(new AnalysisEventArgs(
                this.ID, this.burstsFinished, burstCurrentCopy,
                this.analysTo)
            );
            // resultsTo advances even when nothing was reported.
            this.resultsTo = this.analysTo;

            this.burstsFinished.Clear();
        }

        /// <summary>
        /// Finishes the analysis.
        /// </summary>
        public void Finish() {
            // No spikes were ever added; both values become 0 so the final notification reports 0.
            if (this.resultsTo == -1) {
                this.analysTo = 0;
                this.resultsTo = 0;
            }

            if (this.burstStarted) {
                // A pending merge candidate is abandoned; only the current burst is emitted.
                this.CreateNewBurst();
            }

            this.FinishBurst();

            // Always notifies once at the end, whatever NotificationInterval says.
            this.ResultsPass();

            if (this.experimentRunning) {
                this.FinishExperiment();
            }

            // Kept spikes stay in the list until the next StartAnalysis clears them.
            this.analysRunning = false;
        }
    }
}
