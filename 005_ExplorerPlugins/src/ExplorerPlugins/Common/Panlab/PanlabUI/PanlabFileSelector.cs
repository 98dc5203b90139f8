/*
 * Shows the SMART event file selection dialog modally for the given files. Only a true dialog
 * result gives an OK result; a cancel or close gives a failure result.
 */
using CaldaNor;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    public class PanlabFileSelector
    {
        public static ResultTuple SelectSmartEventFiles(PanlabSmartEventFiles eventFiles)
        {
            var vm = new DlgSelectSmartEventFilesViewModel(eventFiles);
            var dialog = new DlgSelectSmartEventFiles(vm);
            var result = dialog.ShowDialog();


            if (result == true) return ResultTuple.CreateOkTuple();

            return ResultTuple.CreateFailTuple("Selection of SMART event files canceled");
        }
    }
}
