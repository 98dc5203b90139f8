/*
 * Turns view-model requests into modal dialogs. On each DataContext change it detaches from the
 * previous HeadstageControlPanelViewModel and attaches to the new one, so only the current view
 * model can open dialogs. Requests are queued on the dispatcher. There, a compound request either
 * shows the next-compound dialog during treatment or toggles the experiment, and a marker request
 * shows the marker dialog.
 */
using System.Windows;
using System.Windows.Controls;
using BetaScreen.Dialogs;

namespace BetaScreen
{
    /// <summary>
    /// Interaction logic for HeadstageControlPanelUI.xaml
    /// </summary>
    public partial class HeadstageControlPanelUI : UserControl
    {
        public HeadstageControlPanelUI()
        {
            InitializeComponent();

            DataContextChanged += HeadstageControlPanelUI_DataContextChanged;
        }

        void HeadstageControlPanelUI_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first stops a replaced view model from still opening dialogs through
            // this control.
            if (e.OldValue is HeadstageControlPanelViewModel oldDataContext)
            {
                oldDataContext.EvtApplyCompoundRequired -= DataContext_EvtApplyCompoundRequired;
                oldDataContext.EvtDefineMarkerRequired -= DataContext_EvtDefineMarkerRequired;
            }

            if (e.NewValue is HeadstageControlPanelViewModel newDataContext)
            {
                newDataContext.EvtApplyCompoundRequired += DataContext_EvtApplyCompoundRequired;
                newDataContext.EvtDefineMarkerRequired += DataContext_EvtDefineMarkerRequired;
            }
        }

        private void DataContext_EvtApplyCompoundRequired(HeadstageControlPanelViewModel.ApplyCompoundRequiredEventArgs e)
        {
            var parent = this;
            // InvokeAsync queues the work on the UI thread, so the event can be raised from
            // another thread and the raiser does not wait for the dialog.
            Dispatcher.InvokeAsync(() =>
            {
                // The view model is read again when the queued work runs, because DataContext may
                // have changed or been cleared in the meantime.
                HeadstageControlPanelViewModel vm = parent.DataContext as HeadstageControlPanelViewModel;
                if (vm != null)
                {
                    if (vm.CurrentPhase == InfoPhase.enPhase.Treatment)
                    {
                        DlgNextCompound dlg =
                            new DlgNextCompound()
                            {
                                DataContext = new DlgNextCompoundViewModel(e.Compound, e.InfoHeadstage,
                                    e.AllowCompoundEdit),
                                Topmost = true,
                                ShowInTaskbar = true,
                                WindowStartupLocation = WindowStartupLocation.CenterScreen
                            };
                        dlg.ShowDialog();
                        // Only an explicit confirmation advances the phase, and closing or
                        // cancelling the dialog leaves the phase as it is.
                        if (dlg.DialogResult == true)
                        {
                            vm.CmdNextPhase.Execute(parent);
                        }
                    }
                    else
                    {
                        // Outside the treatment phase, the request starts or stops the experiment
                        // without showing a dialog.
                        vm.CmdStartStopExperiment.Execute(parent);
                    }
                }
            });
        }

        private void DataContext_EvtDefineMarkerRequired(PropertyMarker newMarker)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var dlg = new DlgSetMarker()
                {
                    DataContext = new DlgSetMarkerViewModel(newMarker),
                    Topmost = true,
                    ShowInTaskbar = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // The dialog result is not read here.
                dlg.ShowDialog();
            });
        }
    }
}
