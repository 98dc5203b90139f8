namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Manual is the default. DataSource turns off the recorder start/stop trigger. DedicatedTimer
    /// turns off both that trigger and the timer of the data acquisition.
    /// </summary>
    public enum EnExperimentTimer
    {
        Manual        = 0,
        DataSource    = 1,
        DedicatedTimer = 2
    }

    /// <summary>
    /// Experiment timer of an instrument was enabled or disabled, raised by IExperimentTimer.EvtTimerEnabled
    /// </summary>
    public class ExperimentTimerChangedEventArgs
    {
        /// <summary>
        /// Create a new ExperimentTimerChangedEventArgs
        /// </summary>
        /// <param name="isEnabled">True when the timer was enabled</param>
        /// <param name="experimentTimer">The timer that controls the experiment when enabled</param>
        public ExperimentTimerChangedEventArgs(bool isEnabled, EnExperimentTimer experimentTimer)
        {
            IsEnabled = isEnabled;
            ExperimentTimer = experimentTimer;
        }

        /// <summary>
        /// True when the timer was enabled
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// The timer that controls the experiment when enabled
        /// </summary>
        public EnExperimentTimer ExperimentTimer { get; }
    }
}
