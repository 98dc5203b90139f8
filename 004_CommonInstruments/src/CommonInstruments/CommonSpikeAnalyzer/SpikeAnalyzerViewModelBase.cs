/*
 * WPF view model for the spike analyzer panel. It holds three offline display view models
 * (per-spike, binned and interval histogram) and tracks the selected tab. It lets the user edit
 * the bin length as a number plus a unit, and each edit is written back to the instrument settings
 * in nanoseconds. The parameterless constructor builds an instance with no instrument: only the
 * display view models, a fixed name and IsEnabled are set, so the export command, the unit list
 * and the bin time members stay unset. Export only raises EvtExportResults, and a subscriber does
 * the actual work.
 */
using BranelorDisplayControls.SpikeAnalyzerOfflineDisplay;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using GalteLio.UserInteraction;
using WpfTools.MVVM;
using System;
using System.Windows.Input;
using CaldaNor;
using System.Collections.Generic;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Converts between the number shown in the selected unit and nanoseconds; the units are
        /// filled in by the instrument constructor.
        /// </summary>
        private readonly Units binTimeUnits;

        protected readonly SpikeAnalyzerBase spikeAnalyzer;
        public SpikeAnalyzerOfflineDisplayViewModel SpikeAnalyzerOfflineBinDisplayViewModel { get; set; }
        public SpikeAnalyzerOfflineHistoDisplayViewModel SpikeAnalyzerOfflineHistoDisplayViewModel { get; set; }
        public List<string> AvailableBinTimeUnits { get { return binTimeUnits.UnitNames; } }
        
        public SpikeAnalyzerViewModelBase()
            : this(null)
        {
        }

        private bool isEnabled;
        protected SpikeAnalyzerViewModelBase(SpikeAnalyzerBase spikeAnalyzer)
        {
            if (spikeAnalyzer == null)
            {
                this.SpikeAnalyzerOfflineDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(true);
                // A fixed name is set here, so the getter's fallback name is not used for this
                // instance.
                this.userDefinedInstrumentName = "Contoso Spike Analyzer";
                this.SpikeAnalyzerOfflineBinDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(false);
                SpikeAnalyzerOfflineHistoDisplayViewModel = new SpikeAnalyzerOfflineHistoDisplayViewModel();
                this.IsEnabled = true;
                return;
            }

            // The command can run only while IsEnabled is true; running it raises
            // EvtExportResults.
            this.CmdExportResults = new ActionCommand(new Action<object>(ExportDetectorResults), new Func<object,bool>(CanExecuteWriteResults));

            // The per-spike display offers interval and frequency; the bin display below offers
            // frequency and count.
            var noBinList = new List<EnAllSpikeAnalyzerParameter>() {
                                 EnAllSpikeAnalyzerParameter.Isi,
                                 EnAllSpikeAnalyzerParameter.Frequency
                              };

            var binList = new List<EnAllSpikeAnalyzerParameter>() {
                                 EnAllSpikeAnalyzerParameter.Frequency,
                                 EnAllSpikeAnalyzerParameter.Number
                              };
          
            this.SpikeAnalyzerOfflineDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(noBinList, 
                                                                spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerDisplaySettings, true);
            this.SpikeAnalyzerOfflineBinDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(binList, 
                                                                spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerBinDisplaySettings, false);
            this.SpikeAnalyzerOfflineHistoDisplayViewModel = new SpikeAnalyzerOfflineHistoDisplayViewModel();
            this.spikeAnalyzer = spikeAnalyzer;

            this.binTimeUnits = new Units();
            // Each factor is nanoseconds per unit: 1 h = 3,600,000,000,000 ns and 1 ms = 1,000,000
            // ns.
            this.binTimeUnits.Add(new Unit("h", 3600000000000));
            this.binTimeUnits.Add(new Unit("min", 60000000000));
            this.binTimeUnits.Add(new Unit("s", 1000000000));
            this.binTimeUnits.Add(new Unit("ms", 1000000));
            this.binTimeUnits.TimeInNanoSeconds = spikeAnalyzer.SpikeAnalyzerSettings.BinTime;

            this.IsEnabled = true;
        }

        public SpikeAnalyzerOfflineDisplayViewModel SpikeAnalyzerOfflineDisplayViewModel
        {
            get;
            set;
        }

        private int selectedSpikeAnalyzerTabIndex;
        public int SelectedSpikeAnalyzerTabIndex
        {
            get { return selectedSpikeAnalyzerTabIndex; }
            // The visibility flags are derived from the index, so their change notifications are
            // raised here as well.
            set { selectedSpikeAnalyzerTabIndex = value; OnChanged("SelectedSpikeAnalyzerTabIndex"); OnChanged("IsHistogramTabVisible"); OnChanged("IsBinTabVisible"); }
        }

        public bool IsHistogramTabVisible
        {
            // Tab index 2 is the histogram and index 1 the bin view.
            get { return (SelectedSpikeAnalyzerTabIndex == 2); }
        }

        public bool IsBinTabVisible
        {
            get { return (SelectedSpikeAnalyzerTabIndex == 1); }
        }

        public string BinTimeUnit
        {
            get { return this.binTimeUnits.Unit; }
            set
            {
                // The displayed number is saved before the unit changes and restored afterwards,
                // and the resulting nanosecond value is pushed to the settings.
                long time = this.binTimeUnits.Time;
                this.binTimeUnits.SelectedUnit = value;
                this.binTimeUnits.Time = time;
                this.spikeAnalyzer.SpikeAnalyzerSettings.BinTime = this.binTimeUnits.TimeInNanoSeconds;
            }
        }

        public long BinTime
        {
            get { return this.binTimeUnits.Time; }
            set
            {
                this.binTimeUnits.Time = value;
                // The settings are updated at once; no change notification is raised for BinTime
                // here.
                this.spikeAnalyzer.SpikeAnalyzerSettings.BinTime = this.binTimeUnits.TimeInNanoSeconds;
            }
        }

        public ICommand CmdExportResults { get; set; }
        private string userDefinedInstrumentName;

        public string UserDefinedInstrumentName
        {
            get 
            { 
                // A null name falls back to a default label.
                return userDefinedInstrumentName==null? "Spike Analyzer" : userDefinedInstrumentName; 
            }
            set
            {
                // Both the name and its shortened form are notified, because the shortened form is
                // computed from the name.
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }
        public string ShortenedUserDefinedInstrumentName
        {
            get
            {
                // The name is cut to 16 characters with ellipses by StringTools.
                return StringTools.TruncateWithEllipses(this.UserDefinedInstrumentName, 16);
            }
        }



        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set 
            {
                this.isEnabled = value;
                this.OnChanged("IsEnabled");
            }
        }

        public event Action EvtExportResults;

        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // The same layout is passed to all three display view models.
            this.SpikeAnalyzerOfflineDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            this.SpikeAnalyzerOfflineBinDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            this.SpikeAnalyzerOfflineHistoDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        private bool CanExecuteWriteResults(object param)
        {
            return this.IsEnabled;
        }

        private void ExportDetectorResults(object param)
        {
            if (EvtExportResults != null)
                EvtExportResults();
        }

        /// <summary>
        /// Only the unit converter changes here. The settings are not written and no change
        /// notification is raised, so the caller must handle both.
        /// </summary>
        public void SetBinTime(long timeInNanoSeconds)
        {
            this.binTimeUnits.TimeInNanoSeconds = timeInNanoSeconds;
        }
    }
}
