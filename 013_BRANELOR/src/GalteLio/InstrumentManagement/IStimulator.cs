/*
 * Contract to download a stimulus by ID, start all stimulators or stop stimulation, each reporting
 * a ResultTuple.
 */
using CaldaNor;

namespace GalteLio.InstrumentManagement
{
    public interface IStimulator
    {
        ResultTuple DownloadStimulation(int stimulusId);

        ResultTuple StartAllStimulators();

        ResultTuple StopStimulation();

        void HandleCloseDown();

        void SetStimulationToolStimulatorConnected(bool connected);
    }
}
