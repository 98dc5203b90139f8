namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// SuspendingProcess has the same value as PausingProcess. A PausingProcess event is therefore
    /// handled as suspension in InstrumentControl, and both names print identically.
    /// </summary>
    public enum EnDaqStatus
    {
        StartingProcess = 0,
        RunningState    = 1,
        ResumingProcess = 2,
        ResumedState    = 3,
        PausingProcess  = 4,
        PausedState     = 5,
        StoppingProcess = 6,
        StoppedStateNormal    = 7,
        StoppedStateError = 8,

        // the instrument control suspends the data processing instruments under this name
        SuspendingProcess = PausingProcess
    }

    /// <summary>
    /// Status change of the data acquisition, raised by IHardwareDataAcquisition.EvtStatusChanged
    /// </summary>
    public class DaqStatusChangedEventArgs
    {
        /// <summary>
        /// Create a new DaqStatusChangedEventArgs
        /// </summary>
        /// <param name="status">New status of the data acquisition</param>
        /// <param name="timeStamp">Time stamp of the status change in microseconds</param>
        public DaqStatusChangedEventArgs(EnDaqStatus status, long timeStamp)
        {
            // TimeStamp is in microseconds. InstrumentControl multiplies it by 1000 before passing
            // it on to resume.
            Status = status;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// New status of the data acquisition
        /// </summary>
        public EnDaqStatus Status { get; }

        /// <summary>
        /// Time stamp of the status change in microseconds
        /// </summary>
        public long TimeStamp { get; }
    }
}
