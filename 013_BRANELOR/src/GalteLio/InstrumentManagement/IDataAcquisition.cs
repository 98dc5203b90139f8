/*
 * Starts acquisition and reports the outcome as a ResultTuple; also stops acquisition and handles
 * shutdown.
 */
using CaldaNor;

namespace GalteLio.InstrumentManagement
{
    public interface IDataAcquisition
    {
        ResultTuple StartDataAcquisition();

        void StopDataAcquisition();

        void HandleShutdown();
    }
}
