/*
 * One row in the SMART event file selection. Its command opens a CSV picker and stores the file's
 * name and folder, then GetSmartEvents reads the file. Validity is set to 1 when the report type
 * matches EventType, 2 for a wrong type or a read error, and 3 for an invalid file, with
 * ValidityInfo holding the text. A valid file also marks the row selected and fills TrialInfos
 * with an "All" entry plus one entry per trial.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using CaldaNor;
using Microsoft.Win32;
using SmartBRANELORInterface;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    public class SmartEventFileRecord : ViewModelBase
    {

        private string fileName;
        private int validity;
        private bool selected;
        private TrialInfo selectedTrialInfo;
        private string validityInfo;

        public SmartEventFileRecord()
        {
            CmdOpenFileSelectionDialog = new ActionCommand(OpenFileSelectionDialog, OnCanOpenFileSelectionDialog);
            TrialInfos = new ObservableCollection<TrialInfo>();
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                OnChanged(nameof(Selected));
            }
        }

        public string EventType { get; set; }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnChanged(nameof(FileName));
            }
        }

        public string FilePath { get; set; }

        public int Validity
        {
            get { return validity; }
            set
            {
                validity = value;
                OnChanged(nameof(Validity));
                // ValidityInfo is notified too, so bound validity text refreshes.
                OnChanged(nameof(ValidityInfo));
            }
        }

        public string ValidityInfo
        {
            get { return validityInfo; }
            set
            {
                validityInfo = value;
                OnChanged(nameof(ValidityInfo));
            }
        }

        public bool IsActive { get; set; }
        public ObservableCollection<TrialInfo> TrialInfos { get; set; }

        public TrialInfo SelectedTrialInfo
        {
            get { return selectedTrialInfo; }
            set
            {
                selectedTrialInfo = value;
                OnChanged(nameof(SelectedTrialInfo));
            }
        }

        public ICommand CmdOpenFileSelectionDialog { get; set; }

        private bool OnCanOpenFileSelectionDialog(object arg)
        {
            return true;
        }

        private void OpenFileSelectionDialog(object arg)
        {
            var dlg = new OpenFileDialog
            {
                Filter = @"SMART Report Files (.csv)|*.csv|All files (*.*)|*.*"
            };

            // The command parameter gives the starting folder; a null or empty value keeps the
            // dialog's default.
            var initialDirectory = (string)arg;

            if (!string.IsNullOrEmpty(initialDirectory)) dlg.InitialDirectory = initialDirectory;

            if (dlg.ShowDialog() != true) return;

            FileName = Path.GetFileName(dlg.FileName);
            FilePath = Path.GetDirectoryName(dlg.FileName);

            // The full path is passed here, and Path.Combine returns a rooted second argument as
            // is. Validate passes only the name and relies on FilePath.
            GetSmartEvents(dlg.FileName);
        }

        private void GetSmartEvents(string filename)
        {
            var smartEvents = new SmartEvents();

            try
            {
                var smartEventFileName = Path.Combine(FilePath, filename);
                var eventsValid = smartEvents.ValidateFile(smartEventFileName);

                if (eventsValid)
                {
                    smartEvents.BRANELORGuid = Guid.NewGuid();
                    smartEvents.GetSmartEventsFromFile(smartEventFileName);

                    var reportType = smartEvents.GetFileHeader(smartEventFileName, "#")
                        .ReportType;

                    // The report type from the "#" header is compared case-sensitively to the
                    // expected EventType.
                    if (reportType == EventType)
                        Validity = 1;
                    else
                    {
                        // A wrong report type still marks the row selected and loads its trials;
                        // only an invalid file (3) skips that step.
                        Validity = 2;
                        ValidityInfo = "Wrong Report Type: Expected: " + EventType + ", Report type in file: " +
                                       reportType;
                    }


                    Selected = true;

                    var numberOfTrials = smartEvents.GetNumberOfTrials();

                    TrialInfos.Clear();
                    // ID -1 is the value TrialInfo.AllTrials checks for.
                    TrialInfos.Add(new TrialInfo(-1, "All"));

                    for (var i = 0; i < numberOfTrials; i++)
                    {
                        // Trials are numbered from 1. Example: 3 trials give the IDs -1, 1, 2 and
                        // 3.
                        var name = smartEvents.GetTrialName(i + 1);
                        var tI = new TrialInfo(i + 1, name);
                        TrialInfos.Add(tI);
                    }

                    // With zero trials the list holds only "All", and SelectedTrialInfo keeps its
                    // earlier value.
                    if (numberOfTrials > 0) SelectedTrialInfo = TrialInfos[0];
                }
                else
                {
                    Validity = 3;
                    ValidityInfo = "Invalid file";
                }
            }
            catch (Exception e)
            {
                // Any read error counts as validity 2. Fields set before the error keep their new
                // values.
                Validity = 2;
                ValidityInfo = e.Message;
            }
            finally
            {
                // SmartEvents is disposed on every path, including after an exception.
                smartEvents.Dispose();
            }
        }

        public void Validate()
        {
            GetSmartEvents(fileName);
        }

        public void SelectTrial(int trialID)
        {
            foreach (var trialInfo in TrialInfos)
            {
                // The first match wins; an unknown ID leaves the selection unchanged.
                if (trialInfo.TrialID != trialID) continue;

                SelectedTrialInfo = trialInfo;
                break;
            }
        }
    }
}
