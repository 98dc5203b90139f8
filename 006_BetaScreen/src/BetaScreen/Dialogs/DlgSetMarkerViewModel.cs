/*
 * Wraps one PropertyMarker and exposes two commands that forward to its Confirm and Cancel
 * methods. The dialog's closing handler runs the cancel command whenever the window closes without
 * a DialogResult.
 */
using System.Windows.Input;
using WpfTools.MVVM;

namespace BetaScreen.Dialogs
{
    public class DlgSetMarkerViewModel : WpfTools.MVVM.ViewModelBase
    {
        // marker data
        private readonly PropertyMarker _marker;
        public PropertyMarker Marker => _marker;

        // commands
        private readonly ICommand _cmdConfirm;
        private readonly ICommand _cmdCancel;

        public ICommand CmdConfirm => _cmdConfirm;
        public ICommand CmdCancel => _cmdCancel;

        /// <summary>
        /// The parameterless constructor chains to the main one with a marker built from (-1, -1,
        /// 0L, 0L), so the commands always have a marker to forward to.
        /// </summary>
        public DlgSetMarkerViewModel() : this(new PropertyMarker(-1, -1, 0L, 0L)) {}

        public DlgSetMarkerViewModel(PropertyMarker marker)
        {
            _marker = marker;
            _cmdConfirm = new ActionCommand(confirm, canConfirm);
            _cmdCancel = new ActionCommand(cancel, canCancel);
        }

        private void confirm(object obj)
        {
            // The null-conditional call skips the forward when the constructor received a null
            // marker.
            Marker?.Confirm();
        }

        /// <summary>
        /// Both can-execute checks return true, so the commands never disable their buttons.
        /// </summary>
        private bool canConfirm(object arg)
        {
            return true;
        }

        private void cancel(object obj)
        {
            Marker?.Cancel();
        }

        private bool canCancel(object arg)
        {
            return true;
        }
    }
}
