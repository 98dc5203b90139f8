using CaldaNor;
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument that processes the data arriving at its in-ports, as the host starts, stops,
    /// suspends and resumes it (implemented by DataProcessingInstrument).
    /// </summary>
    public interface IDataProcessingInstrument
    {
        ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args);

        ResultTuple StopDataProcessing();

        ResultTuple SuspendDataProcessing();

        /// <summary>
        /// Takes the current time in nanoseconds when processing continues after
        /// SuspendDataProcessing.
        /// </summary>
        ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds);

        bool InstrumentFinishedInAnalyzerMode();
    }
}
