/*
 * View model for the export dialog. It exposes the event list, the two selected events,
 * pre/post/timeout values with switchable units, and an export command. Changing ExportMethod
 * writes through to the shared DlgExportSettings, re-picks default selections and refreshes the
 * dependent UI properties. The command checks time limits, asks for a file name, then calls
 * RawDataExplorer.Export on a BackgroundWorker. IsExportActionEnabled stays false during the run,
 * which blocks closing the dialog and shows the busy UI until the completion handler restores it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ExplorerPlugins.Common.ExplorerEvents;
using BranelorDisplayControls.EventExplorerDisplay;
using WpfTools.MVVM;

namespace ExplorerPlugins.ValreMex.ExportDialog
{
    internal class DlgExportViewModel : ViewModelBase
    {
        private readonly DlgExportSettings dlgExportSettings;
        private readonly RawDataExplorer rawDataExplorer;
        private bool isExportActionEnabled;
        private int branelorSpinnerState;
        private string exportFileName;

        /// <summary>
        /// Must be assigned before ExportMethod is set or the command's CanExecute runs, since
        /// AdjustSelectedItems and CanDoAsciiExport read its Count.
        /// </summary>
        private ObservableCollection<EventPlotData> eventPlotItems;
        private EventPlotData selectedEventPlotItem1;
        private EventPlotData selectedEventPlotItem2;

        public ObservableCollection<EventPlotData> EventPlotItems
        {
            get => eventPlotItems;
            set
            {
                eventPlotItems = value;
                AdjustSelectedItems();
            }
        }

        /// <summary>
        /// Picks default selections for the current method. Single-event methods take the first
        /// item and clear the second. The paired method takes the first two items, e.g. [A, B, C]
        /// gives A and B; with fewer than two items both are cleared.
        /// </summary>
        private void AdjustSelectedItems()
        {
            switch (ExportMethod)
            {
                case EnExportMethod.AroundEvents:
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.EventTimestamps:
                    SelectedEventPlotItem1 = eventPlotItems.Count > 0 ? eventPlotItems[0] : null;
                    break;
                case EnExportMethod.BetweenPairedEvents:
                    if (eventPlotItems.Count > 1)
                    {
                        SelectedEventPlotItem1 = eventPlotItems[0];
                        SelectedEventPlotItem2 = eventPlotItems[1];
                        // Returning here skips the reset of the second selection below, so the
                        // paired pick is kept.
                        return;
                    }
                    SelectedEventPlotItem1 = null;
                    break;
                default:
                    SelectedEventPlotItem1 = null;
                    break;
            }

            SelectedEventPlotItem2 = null;
        }

        public EventPlotData SelectedEventPlotItem1
        {
            get => selectedEventPlotItem1;
            set
            {
                selectedEventPlotItem1 = value;
                OnChanged("SelectedEventPlotItem1");
            }
        }

        public EventPlotData SelectedEventPlotItem2
        {
            get => selectedEventPlotItem2;
            set
            {
                selectedEventPlotItem2 = value;
                OnChanged("SelectedEventPlotItem2");
            }
        }

        /// <summary>
        /// Bound export command; CanDoAsciiExport decides whether it can run.
        /// </summary>
        public ICommand CmdAsciiExport { get; set; }

        public EnExportMethod ExportMethod
        {
            // Stored in the shared settings object, so the chosen method is visible to whoever
            // supplied DlgExportSettings.
            get { return dlgExportSettings.ExportMethod; }
            set
            {
                dlgExportSettings.ExportMethod = value;
                AdjustSelectedItems();

                // These derived properties depend on ExportMethod, so they are notified whenever
                // it changes.
                OnChanged("RawDataConfigEnabled");
                OnChanged("Event1Name");
                OnChanged("Event2Visibility");
            }
        }

        public bool IsExportActionEnabled
        {
            get => isExportActionEnabled;
            set
            {
                isExportActionEnabled = value;
                OnChanged("IsExportActionEnabled");
                OnChanged("ExportingUiVisibility");
            }
        }

        /// <summary>
        /// Visible only while an export runs, i.e. while the enable flag is false.
        /// </summary>
        public Visibility ExportingUiVisibility => isExportActionEnabled ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Raw-data settings are disabled for the timestamp-only export method.
        /// </summary>
        public bool RawDataConfigEnabled => ExportMethod != EnExportMethod.EventTimestamps;

        public long PreTime
        {
            get => dlgExportSettings.PreTimeUnits.Time;
            set => dlgExportSettings.PreTimeUnits.Time = value;
        }

        public string PreTimeUnit
        {
            get => dlgExportSettings.PreTimeUnits.Unit;
            set
            {
                // The current Time is read before the unit changes and written back afterwards, so
                // the entered number is reapplied under the newly selected unit.
                long time = dlgExportSettings.PreTimeUnits.Time;
                dlgExportSettings.PreTimeUnits.SelectedUnit = value;
                dlgExportSettings.PreTimeUnits.Time = time;
            }
        }

        public List<string> AvailablePreTimeUnits => dlgExportSettings.PreTimeUnits.UnitNames;

        public long PostTime
        {
            get => dlgExportSettings.PostTimeUnits.Time;
            set => dlgExportSettings.PostTimeUnits.Time = value;
        }

        public string PostTimeUnit
        {
            get => dlgExportSettings.PostTimeUnits.Unit;
            set
            {
                long time = dlgExportSettings.PostTimeUnits.Time;
                dlgExportSettings.PostTimeUnits.SelectedUnit = value;
                dlgExportSettings.PostTimeUnits.Time = time;
            }
        }

        public List<string> AvailablePostTimeUnits => dlgExportSettings.PostTimeUnits.UnitNames;

        public long Timeout
        {
            get => dlgExportSettings.TimeoutUnits.Time;
            set => dlgExportSettings.TimeoutUnits.Time = value;
        }

        public string TimeoutUnit
        {
            get => dlgExportSettings.TimeoutUnits.Unit;
            set
            {
                long time = dlgExportSettings.TimeoutUnits.Time;
                dlgExportSettings.TimeoutUnits.SelectedUnit = value;
                dlgExportSettings.TimeoutUnits.Time = time;
            }
        }

        public List<string> AvailableTimeoutUnits => dlgExportSettings.TimeoutUnits.UnitNames;

        /// <summary>
        /// Set to 1 when an export starts and back to 0 when it completes.
        /// </summary>
        public int BranelorSpinnerState
        {
            get => branelorSpinnerState;
            set
            {
                branelorSpinnerState = value;
                OnChanged("BranelorSpinnerState");
            }
        }

        public string Event1Name => ExportMethod == EnExportMethod.BetweenPairedEvents ? "Event 1" : "Event";

        public Visibility Event2Visibility =>
            ExportMethod == EnExportMethod.BetweenPairedEvents ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Creates default settings and no RawDataExplorer. DoAsciiExport reads rawDataExplorer, so
        /// exporting requires the two-argument constructor.
        /// </summary>
        public DlgExportViewModel()
        {
            dlgExportSettings = new DlgExportSettings();
            Initialize();
        }

        public DlgExportViewModel(DlgExportSettings dlgExportSettings, RawDataExplorer rawDataExplorer)
        {
            this.dlgExportSettings = dlgExportSettings;
            this.rawDataExplorer = rawDataExplorer;

            Initialize();
        }

        private void Initialize()
        {
            CmdAsciiExport = new ActionCommand(DoAsciiExport, CanDoAsciiExport);
            // The field is set directly, so no change notification is raised during construction;
            // true means idle.
            isExportActionEnabled = true;
        }

        private bool CanDoAsciiExport(object parameter)
        {
            // The paired method needs at least two items because each list must hold a different
            // event; the other methods need one.
            switch (ExportMethod)
            {
                case EnExportMethod.AroundEvents:
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.EventTimestamps:
                    return eventPlotItems.Count > 0;
                case EnExportMethod.BetweenPairedEvents:
                    return eventPlotItems.Count > 1;
                default:
                    return false;
            }
        }

        private void DoAsciiExport(object parameter)
        {
            // The limit is 10 s in nanoseconds (10^10, beyond int range, hence the long cast). The
            // comparison uses nanoseconds, so it holds whichever unit is selected.
            const long maxPreTime = 10 * 1000 * 1000 * (long)1000;
            if (dlgExportSettings.PreTimeUnits.TimeInNanoSeconds > maxPreTime)
            {
                MessageBox.Show("Enter a pre time smaller or equal 10 s", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            // Likewise 30 s, which is 3 × 10^10 ns.
            const long maxPostTime = 30L * 1000 * 1000 * 1000;
            if (dlgExportSettings.PostTimeUnits.TimeInNanoSeconds > maxPostTime)
            {
                MessageBox.Show("Enter a post time smaller or equal 30 s", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            exportFileName = EventRelatedExport.GetFileNameToSave(rawDataExplorer.RawDataExplorerSettings.PathToDataFiles);
            // A null or empty name ends the command without starting an export.
            if (string.IsNullOrEmpty(exportFileName))
            {
                return;
            }

            // RunWorkerAsync returns at once, so the finally block restores the cursor right after
            // the worker starts, not when the export ends.
            try
            {
                BranelorSpinnerState = 1;
                // Turning this off blocks DlgExport from closing and makes ExportingUiVisibility
                // show the busy UI.
                IsExportActionEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += BackgroundWorkerDoWork;
                backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
                backgroundWorker.RunWorkerAsync();
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it. Any exception thrown in
            // BackgroundWorkerDoWork arrives here as e.Error and is shown in a message box.
            BranelorSpinnerState = 0;
            IsExportActionEnabled = true;
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on the worker thread and reads the selections and settings as they are at that
            // moment. Each coordinate pair X1/X2 is cast to long for ExportEvent.
            var event1Name = SelectedEventPlotItem1.EventName;
            var events1 = SelectedEventPlotItem1.EventCoordinatesList
                .Select(x => new ExportEvent((long)x.X1, (long)x.X2))
                .ToList();

            var event1Args = new ExportEventData(event1Name, events1);


            ExportEventData event2Args;
            // Only the paired method exports a second event list; every other method passes null.
            switch (ExportMethod)
            {
                case EnExportMethod.BetweenPairedEvents:
                {
                    var event2Name = SelectedEventPlotItem2.EventName;
                    var events2 = SelectedEventPlotItem2.EventCoordinatesList
                        .Select(x => new ExportEvent((long)x.X1, (long)x.X2))
                        .ToList();

                    event2Args= new ExportEventData(event2Name, events2);
                    break;
                }
                default:
                    event2Args = null;
                    break;
            }

            // All three durations are passed in nanoseconds. The file name comes from the field
            // set before the worker started.
            var eventArgs = new ExplorerExportEventArgs(dlgExportSettings.ExportMethod,
                dlgExportSettings.PreTimeUnits.TimeInNanoSeconds, dlgExportSettings.PostTimeUnits.TimeInNanoSeconds,
                dlgExportSettings.TimeoutUnits.TimeInNanoSeconds, event1Args, event2Args) { FileName = exportFileName };
            rawDataExplorer.Export(eventArgs);
        }
    }
}
