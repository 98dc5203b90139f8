namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument that runs a process of its own (e.g. an experiment) besides the data processing.
    /// </summary>
    public interface IInternalProcessFlowInstrument
    {
        /// <summary>
        /// Tells whether the instrument's own process is running.
        /// </summary>
        /// <param name="message">Why the process is running, for the user</param>
        bool IsInternalProcessRunning(out string message);
    }
}
