namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Start and stop time of an event in µs.
    /// </summary>
    internal struct TimeRange {
        public TimeRange(long start, long stop) {
            Start = start;
            Stop = stop;
        }

        public long Start { get; }
        public long Stop { get; }
        /// <summary>
        /// Zero for point events, negative if stop lies before start.
        /// </summary>
        public long Duration => Stop - Start;
    }
}
