/*
 * Connects a sweep analyzer to its display and parameter-display view models and turns user
 * actions into events. Without an analyzer, the constructor builds only preview view models, with
 * no commands and no settings. With an analyzer, it takes the settings and builds both child view
 * models from them. A channel selection from the parameter display is kept as at most one entry,
 * which feeds SelectedChannelsString and the export-selected command. Both export commands raise
 * EvtExportResults with a de-duplicated parameter list. PairedPulse does not change the settings
 * itself; it raises EvtNumberOfRoisChanged and leaves the handler to apply the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CommonInstruments.CommonSweepAnalyzer;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.SweepAnalyzerDisplay;
using BranelorDisplayControls.SweepAnalyzerParameterDisplay;
using Branelor.MeaConfigurations;
using CaldaNor;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class SweepAnalyzerViewModel : ViewModelBase
    {
        /// <summary>
        /// Ordered by hardware ID first and then by name, through Tuple's default comparison.
        /// </summary>
        private readonly SortedSet<Tuple<int, string>> selectedChannelsForExport;

        public SweepAnalyzerDisplayViewModel sweepAnalyzerDisplayViewModel;
        public SweepAnalyzerParameterDisplayViewModel SweepAnalyzerParameterDisplayViewModel { get; set; }

        /// <summary>
        /// Set only when an analyzer is passed to the constructor.
        /// </summary>
        protected internal SweepAnalyzerSettings sweepAnalyzerSettings;

        private string userDefinedInstrumentName;


        /// <summary>
        /// An explicit delegate field lets OnEvtExportResults invoke the event directly.
        /// </summary>
        private Action<SweepExportEventArgs> evtExportResults;

        public event Action<SweepExportEventArgs> EvtExportResults
        {
            add => evtExportResults += value;
            remove => evtExportResults -= value;
        }

        public ICommand CmdExportResults { get; set; }
        public ICommand CmdExportSelectedChannel { get; set; }

        public List<ParameterInfo> SelectedParametersForExport { get; private set; }

        public string UserDefinedInstrumentName
        {
            get
            {
                return userDefinedInstrumentName ?? "Sweep Analyzer";
            }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
                // The shortened name is derived from this one, so both properties are notified.
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }

        public string ShortenedUserDefinedInstrumentName
        {
            // Computed on every read from the full name, with a limit of 16.
            get { return StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 16); }
        }


        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        public string SelectedChannelsString
        {
            get
            {
                // Joins the names in set order with "; " between them, for example "A1; B2".
                // IsLast keeps the separator off the end, and an empty set gives an empty string.
                var sb = new StringBuilder();
                foreach (var element in selectedChannelsForExport.WithIndex())
                {
                    sb.Append(element.Value.Item2);
                    if (!element.IsLast)
                    {
                        sb.Append("; ");
                    }
                }
                return sb.ToString();
            }
        }

        public bool PairedPulse
        {
            get
            {
                return
                    this.sweepAnalyzerSettings.NumberOfRois == 2;
            }
            set
            {
                int newNumberOfRois;
                if (value) // paired
                {
                    newNumberOfRois = 2;
                }
                else
                {
                    newNumberOfRois = 1;
                }

                // Raises the event only when the count would change. The getter reflects the
                // change only after a handler updates NumberOfRois.
                if (newNumberOfRois != this.sweepAnalyzerSettings.NumberOfRois)
                {
                    this.OnEvtNumberOfRoisChanged(newNumberOfRois);
                }
            }
        }



        public SweepAnalyzerViewModel() : this(null) { }

        public SweepAnalyzerViewModel(SweepAnalyzerBase sweepAnalyzer)
        {
            if (sweepAnalyzer == null)
            {
                //for previewing the custom control
                sweepAnalyzerDisplayViewModel = new SweepAnalyzerDisplayViewModel();
                SweepAnalyzerParameterDisplayViewModel = new SweepAnalyzerParameterDisplayViewModel();
                userDefinedInstrumentName = "Contoso Sweep Analyzer";
            }
            else
            {
                // All is true and no channel list is passed. The command can run only while
                // IsEnabled is true.
                CmdExportResults = new ActionCommand(
                    obj => OnEvtExportResults(new SweepExportEventArgs(true, null, this.MakeListOfUsedAnalyzerParameterProperties())),
                    obj => this.IsEnabled);

                // Passes a list copied from the set and needs at least one selected channel.
                CmdExportSelectedChannel = new ActionCommand(
                    obj => OnEvtExportResults(new SweepExportEventArgs(false, selectedChannelsForExport.ToList(), this.MakeListOfUsedAnalyzerParameterProperties())),
                    obj => selectedChannelsForExport.Count > 0 && this.IsEnabled);

                sweepAnalyzerSettings = sweepAnalyzer.SweepAnalyzerSettings;
                this.sweepAnalyzerDisplayViewModel = new SweepAnalyzerDisplayViewModel(sweepAnalyzerSettings.SweepAnalyzerDisplaySettings);
                SweepAnalyzerParameterDisplayViewModel = new SweepAnalyzerParameterDisplayViewModel(this.sweepAnalyzerSettings.NumberOfRois, sweepAnalyzerSettings.SweepAnalyzerParameterDisplaySettings);
            }

            IsEnabled = true;

            // Created after the commands, which is fine because their lambdas read this field only
            // when they run.
            this.selectedChannelsForExport = new SortedSet<Tuple<int, string>>();

            // Clears the set before adding, so at most one channel is ever selected. An event
            // whose Item1 is false only deselects.
            SweepAnalyzerParameterDisplayViewModel.EvtChannelSelectedForExport += e =>
            {
                this.selectedChannelsForExport.Clear();

                if (e.Item1)
                {
                    this.selectedChannelsForExport.Add(new Tuple<int, string>(e.Item2.HardwareID, e.Item3));
                }

                this.OnChanged("SelectedChannelsString");
            };

            // The default export selection is entry 2 of ParametersList, so the list must hold at
            // least three entries or this throws ArgumentOutOfRangeException.
            SelectedParametersForExport = new List<ParameterInfo> { SweepAnalyzerParameterDisplayViewModel.ParametersList[2] };
        }

        private Action<int> evtNumberOfRoisChanged;

        public event Action<int> EvtNumberOfRoisChanged
        {
            add => evtNumberOfRoisChanged += value;
            remove => evtNumberOfRoisChanged -= value;
        }

        public void SetLayout(bool reinitialize, int arrayIndex, string arrayName,
            Dictionary<int, List<Roi>> roiMap, MeaLayout meaLayout)
        {
            this.sweepAnalyzerDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), roiMap);
            // The ROI count comes from the first channel's list, so an empty roiMap makes First()
            // throw InvalidOperationException.
            SweepAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout, roiMap.First().Value.Count);
        }

        protected virtual void OnEvtExportResults(SweepExportEventArgs obj)
        {
            this.evtExportResults?.Invoke(obj);
        }

        protected virtual void OnEvtNumberOfRoisChanged(int numberOfRois)
        {
            this.evtNumberOfRoisChanged?.Invoke(numberOfRois);
            // Raised after the handlers have run, so bindings re-read the export parameters after
            // the ROI count change.
            OnChanged("SelectedParametersForExport");
        }

        /// <summary>
        /// Merges the parameters of every selected entry, dropping repeats and keeping first-seen
        /// order. For example, [A, B] and [B, C] give [A, B, C].
        /// </summary>
        private List<EnSweepAnalyzerParameter> MakeListOfUsedAnalyzerParameterProperties()
        {
            var analyzerParameterProperties = new List<EnSweepAnalyzerParameter>();

            foreach (var paramObj in SelectedParametersForExport)
            {
                foreach (var prop in paramObj.Parameters)
                {
                    if (!analyzerParameterProperties.Contains(prop))
                    {
                        analyzerParameterProperties.Add(prop);
                    }
                }
            }
            return analyzerParameterProperties;
        }
    }

    /// <summary>
    /// When All is true, SelectedChannels is null from CmdExportResults. Otherwise it lists the
    /// chosen channels.
    /// </summary>
    public class SweepExportEventArgs
    {
        public bool All { get; private set; }

        /// <summary>
        /// List with hardware ID and custom name for the selected channels.
        /// </summary>
        public List<Tuple<int, string>> SelectedChannels { get; private set; }

        public List<EnSweepAnalyzerParameter> SelectedSweepAnalyzerParameters { get; private set; }

        public SweepExportEventArgs(bool all, List<Tuple<int, string>> selectedChannels, List<EnSweepAnalyzerParameter> selectedSweepAnalyzerParameters)
        {
            SelectedChannels = selectedChannels;
            SelectedSweepAnalyzerParameters = selectedSweepAnalyzerParameters;
            All = all;
        }
    }
}
