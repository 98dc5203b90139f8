/*
 * Backs the dialog for picking a saved experiment setup. It copies the given file list into an
 * observable collection and preselects the first entry, and it sets an error text when the list is
 * empty or the rack directory is missing. Sort clicks go through a command back to the owning
 * dialog, and the dialog reads the choice through the two getters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using CommonGui;
using WpfTools.MVVM;

namespace AnalyzerMain.LoadSaveExperiment
{
    public class DlgLoadAnalyzerSetupViewModel
    {
        /// <summary>
        /// The view whose SortColumn method receives each column header clicked in the list.
        /// </summary>
        private readonly DlgLoadAnalyzerSetup dlgLoadAnalyzerSetup;
        public ObservableCollection<ExperimentFileInfo> AvailableExperimentInfos { get; set; }

        public ExperimentFileInfo SelectedFileInfo { get; set; }

        public string RackFileDirectory { get; private set; }

        public string ErrorText { get; private set; }

        public ICommand CmdSortColumn { get; set; }

        public DlgLoadAnalyzerSetupViewModel(string rackFileDirectory, List<ExperimentFileInfo> availableExperimentFiles, DlgLoadAnalyzerSetup dlg)
        {
            dlgLoadAnalyzerSetup = dlg;
            AvailableExperimentInfos = new ObservableCollection<ExperimentFileInfo>(availableExperimentFiles);
            if (AvailableExperimentInfos.Count > 0)
            {
                SelectedFileInfo = AvailableExperimentInfos[0];
            }
            else
            {
                ErrorText = "No Experiment Setup files found";
            }
            RackFileDirectory = rackFileDirectory;
            // This check runs after the list check, so a missing directory replaces the empty-list
            // message.
            if (!Directory.Exists(rackFileDirectory))
                ErrorText = "Directory does not exist. Change in the Options dialog";

            CmdSortColumn = new ActionCommand(SortColumn, CanSortColumn);
        }

        private bool CanSortColumn(object param)
        {
            return true;
        }

        private void SortColumn(object columnHeader)
        {
            dlgLoadAnalyzerSetup.SortColumn((string)columnHeader);
        }

        public string GetFileName()
        {
            // SelectedFileInfo is null when the list was empty at construction or when it is set
            // to null from outside.
            if (SelectedFileInfo == null) return string.Empty;
            return SelectedFileInfo.FileName;
        }

        public string GetDescription()
        {
            if (SelectedFileInfo == null) return string.Empty;
            return SelectedFileInfo.Description;
        }
    }
}
