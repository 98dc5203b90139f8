/*
 * Read-only event data holding a single instrument, set once in the constructor.
 */
using NorneMex.Core.Instruments.Contracts;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExplorerFileOpenedEventArgs
    {
        public ISolnenorSuiteInstrument Instrument { get; }

        public ExplorerFileOpenedEventArgs(ISolnenorSuiteInstrument instrument)
        {
            Instrument = instrument;
        }
    }
}
