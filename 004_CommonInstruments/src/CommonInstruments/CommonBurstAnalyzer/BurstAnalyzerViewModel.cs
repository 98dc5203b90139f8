using BranelorDisplayControls.BurstAnalyzerDisplay;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;
using BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay;
using GalteLio.Parameter;
using Branelor.NeuroTools;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WpfTools.MVVM;
using Branelor.MeaConfigurations;
using CaldaNor;
using CommonInstruments.CommonBurstAnalyzer.Accessories;

namespace CommonInstruments.CommonBurstAnalyzer
{
	/// <summary>
	/// The view model for the burst analyzer.
	/// </summary>
	public class BurstAnalyzerViewModel : ViewModelBase
	{
		/// <summary>
		/// Instance of the burst analyzer
		/// </summary>
		private readonly BurstAnalyzerBase burstAnalyzer;

		/// <summary>
		/// Holds the instance of a BurstAnalyzerDisplayViewModel
		/// </summary>
		public BurstAnalyzerDisplayViewModel BurstAnalyzerDisplayViewModel { get; }

		/// <summary>
		/// Holds the instance of a BurstAnalyzerParameterViewModel
		/// </summary>
		public BurstAnalyzerParameterDisplayViewModel BurstAnalyzerParameterDisplayViewModel { get; }

		/// <summary>
		/// Holds the instance of a NetworkBurstAnalyzerParameterViewModel
		/// </summary>
		public NetworkBurstAnalyzerParameterDisplayViewModel NetworkBurstAnalyzerParameterDisplayViewModel { get; }

		private bool isEnabled;
		private string userDefinedInstrumentName;

		/// <summary>
		/// Constructor. Do not use default constructor when there is a burst analyzer instance available!
		/// </summary>
		public BurstAnalyzerViewModel() : this(null)
		{
		}

		/// <summary>
		/// Constructor. This class behaves depending on the availability of the burstAnalyzer instance. If none is defined values can be
		/// set but these will not propagate to the instrument. When an instrument is available the settings propagate at the time the try changes the values.
		/// </summary>
		/// <param name="burstAnalyzer"></param>
		public BurstAnalyzerViewModel(BurstAnalyzerBase burstAnalyzer)
		{
			//Create a burst analyzer without instance
			if (burstAnalyzer == null)
			{
				// The three display view models must exist before BurstAnalyzerSettings is
				// assigned, because its setter calls SetDisplaySettings on each of them.
				BurstAnalyzerDisplayViewModel = new BurstAnalyzerDisplayViewModel();
				BurstAnalyzerParameterDisplayViewModel = new BurstAnalyzerParameterDisplayViewModel();
				NetworkBurstAnalyzerParameterDisplayViewModel = new NetworkBurstAnalyzerParameterDisplayViewModel();
				BurstAnalyzerSettings = new BurstAnalyzerSettings();
				// Without an analyzer the name is preset; with one it stays null and the getter
				// falls back to its default text.
				userDefinedInstrumentName = "Demo Burst Analyzer";
			}
			//Create a burst analyzer with a burst analyzer instance
			else
			{
				// CmdExportResults is only assigned in this branch. Its can-execute check reads
				// exportViewModel lazily, and that field is only set further down.
				CmdExportResults = new ActionCommand(AnalysisResultsExportClicked, AnalysisResultExportCanExecute);

				BurstAnalyzerDisplayViewModel = new BurstAnalyzerDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.BurstAnalyzerDisplaySettings);
				BurstAnalyzerParameterDisplayViewModel = new BurstAnalyzerParameterDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings);
				NetworkBurstAnalyzerParameterDisplayViewModel = new NetworkBurstAnalyzerParameterDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings);
				// The display view models already received these settings in their constructors.
				// This setter hands them over again through SetDisplaySettings.
				BurstAnalyzerSettings = burstAnalyzer.BurstAnalyzerSettings;
				this.burstAnalyzer = burstAnalyzer;
			}

			// The modes are listed in the order they are added here.
			AvailableSpikeCountModes = new ObservableCollection<NetworkBurstDetectorAlgorithm.enSpikeCountMode>();
			AvailableSpikeCountModes.Add(NetworkBurstDetectorAlgorithm.enSpikeCountMode.enSpikeCountModePerChannel);
			AvailableSpikeCountModes.Add(NetworkBurstDetectorAlgorithm.enSpikeCountMode.enSpikeCountModeInNetworkBurst);

			exportViewModel = new BurstAsciiExportDialogViewModel();

			IsEnabled = true;
		}

		private BurstAnalyzerSettings burstAnalyzerSettings;

		/// <summary>
		/// Gets or sets the current settings of the burst analyzer
		/// </summary>
		public BurstAnalyzerSettings BurstAnalyzerSettings
		{
			// The getter is private, so outside code can replace the settings but never read them
			// back through this view model.
			private get => burstAnalyzerSettings;

			set
			{
				burstAnalyzerSettings = value;

				BurstAnalyzerDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.BurstAnalyzerDisplaySettings);
				// The parameter display gets the settings' own list. The network display gets a
				// ToList copy, so changes it makes to its list do not reach AnalyzerParameters.
				BurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings, burstAnalyzerSettings.AnalyzerParameters);
				NetworkBurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings, burstAnalyzerSettings.AnalyzerParameters.ToList());
			}
		}

		/// <summary>
		/// Gets or sets the settings-defined instrument name
		/// </summary>
		public string UserDefinedInstrumentName
		{
			// Null falls back to the default text, so bindings never receive null.
			get => userDefinedInstrumentName ?? "Burst Analyzer";
			set
			{
				userDefinedInstrumentName = value;
				OnChanged("UserDefinedInstrumentName");
				// The shortened name is computed from this value, so it has to be notified too.
				OnChanged("ShortenedUserDefinedInstrumentName");
			}
		}

		/// <summary>
		/// Gets or sets a shortened version of the settings-defined instrument name
		/// </summary>
		public string ShortenedUserDefinedInstrumentName =>
			StringTools.TruncateWithEllipses(this.UserDefinedInstrumentName, 16);

		/// <summary>
		/// Gets or sets a bool switch to enable the analyzer UI items (e.g. when signals are streamed in)
		/// </summary>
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

		/// <summary>
		/// Command to export the currently available analysis results.
		/// </summary>
		public ICommand CmdExportResults { get; set; }

		/// <summary>
		/// Informes about change of the detector settings, triggers property changed event.
		/// </summary>
		public int SelectedArrayIndex
		{
			// This property is write-only and ignores the value. Setting it makes bindings re-read
			// every detector-backed property after the detector settings change.
			set
			{
				OnChanged("MaxIntervalStart");
				OnChanged("MaxIntervalEnd");
				OnChanged("MinIntervalBetween");
				OnChanged("MinDuration");
				OnChanged("MinNumberOfSpikesInBurst");
				OnChanged("MinChannelsActive");
				OnChanged("MinSimultaneousChannels");
				OnChanged("SpikeCountMode");
			}
		}

		private BurstDetectorSettings BurstAlgorithmSettings
		{
			// Only the first entry is read or written. An empty dictionary yields null, and the
			// properties below dereference the result directly, so at least one entry is required.
			get => this.BurstAnalyzerSettings.DetectorSettings.Any()
					? this.BurstAnalyzerSettings.DetectorSettings.Values.First()
					: null;
		}

		private NetworkBurstDetectorSettings NetworkAlgorithmSettings
		{
			get => this.BurstAnalyzerSettings.NetworkBurstDetectorSettings.Any()
					? this.BurstAnalyzerSettings.NetworkBurstDetectorSettings.Values.First()
					: null;
		}

		/// <summary>
		/// Gets or sets the maximum interval start in µs
		/// </summary>
		public long MaxIntervalStart
		{
			// The view works in units 1000 times coarser than the stored value. Integer division
			// truncates: a stored 1500 reads as 1, and writing 1 stores 1000.
			get { return this.BurstAlgorithmSettings.MaxIntervalStart / 1000; }
			set
			{
				this.BurstAlgorithmSettings.MaxIntervalStart = value * 1000;
			}
		}

		/// <summary>
		/// Gets or sets the maximum interval end in µs
		/// </summary>
		public long MaxIntervalEnd
		{
			get { return this.BurstAlgorithmSettings.MaxIntervalEnd / 1000; }
			set
			{
				this.BurstAlgorithmSettings.MaxIntervalEnd = value * 1000;
			}
		}

		/// <summary>
		/// Gets or sets the minimal interval between spikes in µs
		/// </summary>
		public long MinIntervalBetween
		{
			get { return this.BurstAlgorithmSettings.MinIntervalBetween / 1000; }
			set
			{
				this.BurstAlgorithmSettings.MinIntervalBetween = value * 1000;
			}
		}

		/// <summary>
		/// Gets or sets the minimal burst duration in µs
		/// </summary>
		public long MinDuration
		{
			get { return this.BurstAlgorithmSettings.MinDuration / 1000; }
			set
			{
				this.BurstAlgorithmSettings.MinDuration = value * 1000;
			}
		}

		/// <summary>
		/// Gets or sets the minimal number of spikes in a burst
		/// </summary>
		public int MinNumberOfSpikesInBurst
		{
			// Unlike the interval properties, the spike count is passed through unscaled.
			get { return this.BurstAlgorithmSettings.MinSpikeCount; }
			set { this.BurstAlgorithmSettings.MinSpikeCount = value; }
		}

		/// <summary>
		/// Gets or sets the minimal number of channels that shall be active
		/// </summary>
		public int MinChannelsActive
		{
			get { return this.NetworkAlgorithmSettings.MinChannelsActive; }
			set { this.NetworkAlgorithmSettings.MinChannelsActive = value; }
		}

		/// <summary>
		/// Gets or sets the number of channels that shall be active in the near area
		/// </summary>
		public int MinSimultaneousChannels
		{
			get { return this.NetworkAlgorithmSettings.MinSimultaneousChannels; }
			set { this.NetworkAlgorithmSettings.MinSimultaneousChannels = value; }
		}

		/// <summary>
		/// Gets or sets a value indicates if the results must be exported.
		/// </summary>
		public bool ExportAnalyzerResults
		{
			get { return this.BurstAnalyzerSettings.ExportAnalyzerResults; }
			set { this.BurstAnalyzerSettings.ExportAnalyzerResults = value; }
		}

		/// <summary>
		/// Gets or sets the spike count detection mode
		/// </summary>
		public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
		{
			get
			{
				return NetworkAlgorithmSettings.SpikeCountMode;
			}
			set
			{
				NetworkAlgorithmSettings.SpikeCountMode = value;
			}
		}

		/// <summary>
		/// Gets available spike count modes
		/// </summary>
		public ObservableCollection<NetworkBurstDetectorAlgorithm.enSpikeCountMode> AvailableSpikeCountModes { get; }

		/// <summary>
		/// The event arguments for the export event
		/// </summary>
		public class ExportEventArgs : EventArgs
		{
			/// <summary>
			/// Gets or sets the the configuration for the ascii export.
			/// </summary>
			public BurstAsciiExportConfig Config { get; set; }

			/// <summary>
			/// Constructor.
			/// </summary>
			public ExportEventArgs(BurstAsciiExportConfig config)
			{
				this.Config = config;
			}
		}

		/// <summary>
		/// One instance serves as DataContext for every dialog opened, so its state carries over
		/// from one export to the next.
		/// </summary>
		private BurstAsciiExportDialogViewModel exportViewModel;

		private bool AnalysisResultExportCanExecute(object obj)
		{
			// This depends on HasLayout, so SetLayout has to raise CanExecuteChanged after the
			// layout changes.
			return IsEnabled && exportViewModel.HasLayout();
		}

		private void AnalysisResultsExportClicked(object obj)
		{
			// Checked again because Execute can be invoked without a preceding CanExecute.
			if (exportViewModel.HasLayout())
			{
				BurstAsciiExportDialog result = new BurstAsciiExportDialog()
				{
					DataContext = exportViewModel,
				};

				var isDialogAccepted = result.ShowDialog();
				// ShowDialog returns a nullable bool. Both null and false count as cancel.
				if (isDialogAccepted is true)
				{
					// The config is built from the dialog view model after the dialog closes, and
					// the event fires only when the dialog was accepted.
					this.EvtExportResults?.Invoke(this, new ExportEventArgs(BurstAsciiExportConfig.CreateFromViewModel(exportViewModel)));
				}
			}
		}

		/// <summary>
		/// Notifies that results shall be exported.
		/// </summary>
		public event EventHandler<ExportEventArgs> EvtExportResults;

		/// <summary>
		/// Sets the layout and reinitializes the analyzer UI part.
		/// </summary>
		/// <param name="reinitialize">reinitialize if true</param>
		/// <param name="arrayIndex">Array ID of the selected layout</param>
		/// <param name="meaLayout">Mea layout with a selected array</param>
		public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
		{
			// When reinitialize is false the displays keep their current layout and only the
			// export side is updated.
			if (reinitialize)
			{
				this.BurstAnalyzerDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
				this.BurstAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
				this.NetworkBurstAnalyzerParameterDisplayViewModel.SetLayout(arrayIndex);
			}

			// This runs regardless of reinitialize, and the command refresh must follow it because
			// can-execute reads the export layout.
			exportViewModel.SetLayout(meaLayout, arrayIndex);
			((ActionCommand)CmdExportResults).RaiseCanExecuteChanged();
		}
	}
}
