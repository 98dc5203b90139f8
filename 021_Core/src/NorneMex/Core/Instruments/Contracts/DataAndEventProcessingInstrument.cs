/*
 * Passes event-bundle-from-file arguments from a public entry point to a virtual hook, which does
 * nothing unless a derived instrument overrides it.
 */
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Instruments.Contracts
{
    public abstract class DataAndEventProcessingInstrument : DataProcessingInstrument
    {
        public void OnEvtExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
        {
            HandleExplorerEventDataFromFile(args);
        }

        protected virtual void HandleExplorerEventDataFromFile(EventBundlesFromFileEventArgs args) {}
    }
}
