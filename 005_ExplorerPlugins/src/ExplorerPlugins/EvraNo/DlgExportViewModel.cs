/*
 * Edits an ExportSettings object that the caller passes in, so every change made through the bound
 * properties lands directly in the caller's instance. The export command opens a save-file dialog.
 * If the user confirms, it raises EvtExport with the chosen path and that same settings object.
 * The subscriber is expected to call StartExport before writing and EndExport afterwards. Between
 * the two calls the export action is disabled and the in-progress UI is shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ExplorerPlugins.EvraNo.Export;
using Microsoft.Win32;
using WpfTools.MVVM;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// View model of the Spike Explorer's export dialog: edits the <see cref="ExportSettings"/>, asks for the file
    /// and raises <see cref="EvtExport"/>; the explorer runs the export between <see cref="StartExport"/> and <see cref="EndExport"/>.
    /// </summary>
    public class DlgExportViewModel : ViewModelBase
    {
        public class ExportEventArgs : EventArgs
        {
            public ExportEventArgs(string fileName, ExportSettings exportSettings)
            {
                FileName = fileName;
                ExportSettings = exportSettings;
            }

            public string FileName { get; }
            public ExportSettings ExportSettings { get; }
        }

        private readonly ExportSettings exportSettings;
        private readonly string pathToDataFiles;
        private bool isExportActionEnabled = true;

        public event EventHandler<ExportEventArgs> EvtExport;

        public ICommand CmdExport { get; }

        public bool IsSingleColumn
        {
            // The two-valued layout enum is exposed as a boolean: true is SingleColumn, false is
            // GroupedByEvent.
            get => exportSettings.ExportColumnLayout == enExportColumnLayout.SingleColumn;
            set
            {
                exportSettings.ExportColumnLayout = value ? enExportColumnLayout.SingleColumn : enExportColumnLayout.GroupedByEvent;
                OnChanged(nameof(IsSingleColumn));
                // IsGroupedByEvent is computed from IsSingleColumn, so both radio-style bindings
                // need the notification.
                OnChanged(nameof(IsGroupedByEvent));
            }
        }

        public bool IsGroupedByEvent
        {
            get => !IsSingleColumn;
            // Setting grouped to true stores SingleColumn = false, which routes through the setter
            // above and its notifications.
            set => IsSingleColumn = !value;
        }

        public bool ExportDuration
        {
            get => exportSettings.ExportDuration == enExportEventDuration.Duration;
            set
            {
                // True selects Duration, false StartStop; with StartStop the handler writes stop
                // times as separate columns for events that have a duration.
                exportSettings.ExportDuration = value ? enExportEventDuration.Duration : enExportEventDuration.StartStop;
                OnChanged(nameof(ExportDuration));
            }
        }

        public bool IsExportActionEnabled
        {
            get => isExportActionEnabled;
            set
            {
                isExportActionEnabled = value;
                OnChanged(nameof(IsExportActionEnabled));
                // ExportingUiVisibility has no field of its own and is derived from this flag, so
                // it is notified here.
                OnChanged(nameof(ExportingUiVisibility));
            }
        }

        /// <summary>
        /// Collapsed while the action is enabled and Visible while an export runs (flag false).
        /// </summary>
        public Visibility ExportingUiVisibility => isExportActionEnabled ? Visibility.Collapsed : Visibility.Visible;

        public DlgExportViewModel(ExportSettings exportSettings, string pathToDataFiles)
        {
            this.exportSettings = exportSettings;
            this.pathToDataFiles = pathToDataFiles;
            CmdExport = new ActionCommand(DoExport, CanDoExport);
        }

        private bool CanDoExport(object parameter)
        {
            return isExportActionEnabled;
        }

        private void DoExport(object parameter)
        {
            var dialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Spike Explorer Timestamp Export (*.txt)|*.txt",
                InitialDirectory = pathToDataFiles,
                OverwritePrompt = true
            };

            // ShowDialog returns a nullable bool; cancelling gives false, so no export is raised.
            if (dialog.ShowDialog() == true)
            {
                // With no subscriber the null-conditional call does nothing and the dialog has no
                // effect.
                EvtExport?.Invoke(this, new ExportEventArgs(dialog.FileName, exportSettings));
            }
        }

        public void StartExport()
        {
            // Disables the action for the duration of the export; EndExport restores it.
            IsExportActionEnabled = false;
        }

        public void EndExport()
        {
            IsExportActionEnabled = true;
        }
    }
}
