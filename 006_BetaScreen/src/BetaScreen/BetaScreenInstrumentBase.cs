using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;

using NorneMex.Core;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using WelraTra.Helper;

using System.Windows;
using System.Windows.Shapes;

namespace BetaScreen
{
	/// <summary>
	/// The constructor's flag fixes the mode for the lifetime of the instance: it decides which
	/// event port is created and whether data goes to ExplorerControl or to the headstage controls.
	/// </summary>
	public abstract class BetaScreenInstrumentBase : DataAndEventProcessingInstrument
	{
		/// <summary>
		/// Raised after the controls are rebuilt, by InitializeControls or
		/// InitializeDemoDataAndExplorerControls, with the layout they were built from; that layout
		/// may be null.
		/// </summary>
		public event Action<MeaLayoutEventArgs> EvtMeaLayoutChanged;
		public class MeaLayoutEventArgs : EventArgs
		{
			private readonly MeaLayout meaLayout;
			public MeaLayout MeaLayout { get { return meaLayout; } }

			public MeaLayoutEventArgs(MeaLayout meaLayout)
			{
				this.meaLayout = meaLayout;
			}
		}

		/// <summary>
		/// Forwarded from HandleConnectedMEAExperimentState after any experiment events for the
		/// transition have been sent, so subscribers see the state only once the output port has
		/// it.
		/// </summary>
		public event Action<ControlExperiment.StateEventArgs> EvtExperimentState;

		/// <summary>
		/// Casts the base Settings, so it is null whenever Settings holds another type; the
		/// constructor assigns a SettingsBetaScreen first so it is non-null from then on.
		/// </summary>
		public SettingsBetaScreen BetaScreenSettings
		{
			get
			{
				return Settings as SettingsBetaScreen;
			}

			private set
			{
				Settings = value;
			}
		}

		/// <summary>
		/// Constructed with -1 until InitializeControls replaces it with an explorer for the
		/// selected array index of a connected offline stream.
		/// </summary>
		public ControlExplorer ExplorerControl { get; private set; } = new ControlExplorer(-1);
		/// <summary>
		/// Filled only by InitializeDemoDataAndExplorerControls; entries are added under the
		/// headstage ID and read back by array index, which agree because each headstage is
		/// constructed with its array index.
		/// </summary>
		private readonly Dictionary<int, ControlHeadstage> controls = new Dictionary<int, ControlHeadstage>();
		public System.Collections.Generic.IReadOnlyDictionary<int, ControlHeadstage> Controls => controls;
		private BetaScreenViewModel viewModel;
		/// <summary>
		/// Set by SetSettingsFromXmlString and cleared at the end of LoadUI; while it is set,
		/// LoadUI does not switch to demo mode, so a window opened after a settings load stays out
		/// of demo mode.
		/// </summary>
		private bool instrumentWindowWasClosedOnStopRecording;
		/// <summary>
		/// Snapshot of per-experiment settings; a headstage created later for a matching array
		/// index copies its user configuration from here, so user choices survive a rebuild of the
		/// controls.
		/// </summary>
		private Dictionary<int, SettingsExperiment> settingsFromChannelMap;
		/// <summary>
		/// Builds a new dictionary on every read, mapping each headstage ID to its current phase;
		/// online DoContinuousWork passes it to the displays with each packet.
		/// </summary>
		public Dictionary<int, InfoPhase.enPhase> CurrentExperimentPhases
		{
			get
			{
				Dictionary<int, InfoPhase.enPhase> result = new Dictionary<int, InfoPhase.enPhase>();
				foreach (ControlHeadstage control in Controls.Values)
				{
					result.Add(control.ID, control.ControlExperiment.CurrentPhase);
				}

				return result;
			}
		}

		public bool IsOfflineInstrument => isOfflineInstrument;

		private DataGenerator dataGenerator = new DataGenerator();
		/// <summary>
		/// Written by LoadUI and by stream-connect handling and read in the data callbacks;
		/// volatile makes each read see the latest write across threads.
		/// </summary>
		private volatile bool isDemoDataEnabled;
		/// <summary>
		/// Items 1 and 2 are the keys used with Ports.GetDataInPort and GetDataOutPort to find
		/// these ports again; item 3 is the stream name.
		/// </summary>
		protected readonly (EnStreamType, EnStreamSpecificType, string) rawDataStreamAttributes = (EnStreamType.Analog, EnStreamSpecificType.Analog, "Raw Data");
		protected readonly (EnStreamType, EnStreamSpecificType, string) eventStreamAttributes= (EnStreamType.Event, EnStreamSpecificType.Event, "Events");

		private InfoStreamAnalog infoInputStream;

		private DeviceID deviceID;
		/// <summary>
		/// The input variant is used only for the offline trigger in port and the other only for
		/// the online data out port; the StreamID of eventStreamSettings is the one stamped on
		/// every outgoing event and progress message.
		/// </summary>
		private StreamSettings eventStreamSettings, eventStreamSettingsInput;
		private long currentRecordingOffsetInMicroSeconds = 0;

		/// <summary>
		/// Viewport values are in microseconds; the default of 1,000,000 is one second.
		/// </summary>
		private long currentViewportIntervalDurationInMicroSeconds = 1000000;
		/// <summary>
		/// Set from the explorer's recording offset and duration; when not null they take priority
		/// over the viewport values in DoStartDataProcessing.
		/// </summary>
		private long? currentRecordingOffsetInMicroSecondsOverwrite, recordingDurationInMicroSecondsOverwrite;

		private DataDisplays.DownSampler downSampler;

		protected const string logFileNameAddition = "Beta-Screen Log";
		protected const string resultFileNameAddition = "Beta-Screen Analysis";
		protected string exportDataPath = "";
		protected string logFileName = "";
		protected string resultFileName = "";
		protected Dictionary<int, int> mapChannelIdToTimestampId;
		protected Dictionary<int, int> mapChannelIdToSegmentId;

		protected BetaScreenInstrumentBase(bool isOfflineTool)
		{
			isOfflineInstrument = isOfflineTool;
			// The down sampler mode follows the instrument mode and is never changed later.
			downSampler = new DataDisplays.DownSampler(IsOfflineInstrument ? DataDisplays.enDownSamplingMode.Offline : DataDisplays.enDownSamplingMode.Acquisition);

			viewModel = new BetaScreenViewModel(this);

			mapChannelIdToTimestampId = new Dictionary<int, int>();
			mapChannelIdToSegmentId = new Dictionary<int, int>();

			// A fresh SettingsBetaScreen is assigned before any port or control work, so
			// BetaScreenSettings can be dereferenced by every later handler.
			Settings = new SettingsBetaScreen();

			// Export target is an "Exports" subfolder of the user's Personal folder; the log and
			// the result export are both written below it.
			exportDataPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Exports");

			UpdateResultAndLogFileNames();
			InitializeStreams();
		}

		/// <summary>
		/// Both names use one DateTime.Now reading, so the log and the analysis export of one run
		/// carry the same timestamp; no file extension is added here.
		/// </summary>
		private void UpdateResultAndLogFileNames()
		{
			{
				DateTime now = DateTime.Now;
				logFileName = $"{ControlBase.DateTimeToString(now)} Beta-Screen Log";
				resultFileName = $"{ControlBase.DateTimeToString(now)} Beta-Screen Analysis";
			}
		}

		/// <summary>
		/// Builds one linear array of five channels: IDs 0 to 4 and labels "B1;1" to "B1;5" (for
		/// example column index 2 gives ID 2 and label "B1;3"). A dynamic layout is then derived
		/// from it and the controls are rebuilt for that layout. The channels become the input
		/// stream info. With demo enabled, each headstage is filled with predefined results and a
		/// matching cycle log.
		/// </summary>
		private void InitializeDemoData(bool demoIsEnabled)
		{
			var meaLayout = new MultiLinearLayoutInfo();

			var infoStreamAnalog = new InfoStreamAnalog();

			for (int multiLinearElectrodeArrayIndex = 0; multiLinearElectrodeArrayIndex < 1; ++multiLinearElectrodeArrayIndex)
			{
				List<MultiLinearLayoutInfo.MultiLinearChannel> linearArray = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
				for (int colIndex = 0; colIndex < 5; ++colIndex)
				{
					int id = multiLinearElectrodeArrayIndex * 32 + colIndex;
					int firstChannelNo = multiLinearElectrodeArrayIndex * 32;
					string label = $"B{multiLinearElectrodeArrayIndex + 1};{colIndex + 1}";

					var linearChannel = new MultiLinearLayoutInfo.MultiLinearChannel(id, firstChannelNo, label, MeaElectrode.EnElectrodeType.STG);
					linearArray.Add(linearChannel);

					InfoChannel infoChannel = new InfoChannel();
					infoChannel.ID = id;
					infoChannel.GroupID = multiLinearElectrodeArrayIndex;
					infoChannel.Label = label;
					infoChannel.Tick = 100;
					infoChannel.ConversionFactor = 59605;
					infoChannel.ADCBits = 24;
					infoChannel.ADZero = 0;
					infoChannel.Unit = new Unit(enUnit.AmpereRMS, -12);
					infoStreamAnalog.Entities.Add(infoChannel);
				}

				meaLayout.Add((multiLinearElectrodeArrayIndex + 1).ToString(), linearArray);
			}

			DataSourceMeaConfiguration dataSourceMeaConfiguration = new DataSourceMeaConfiguration();


			DeviceID toy = new DeviceID();
			toy.VendorID = 0x1E26;
			toy.ProductID = 0xC588;
			toy.PropDeviceConfig = new PropertyDeviceConfig();
			toy.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.Unknown;

			dataSourceMeaConfiguration.Load(toy, @"Pluggable_BRANELOR_TempControl_MEAS1BRANELOR5_BETA_Screen.mcsmea");
			// The layout may be null or lack valid multi-well info; both the rebuild below and the
			// demo block check for that.
			MeaLayout multiLinearLayoutInfo = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "2001~60 Electrode StrainGauge - Center at Marker", "2001~60 Electrode StrainGauge - Center at Marker", meaLayout, true);

			// Controls are rebuilt before SetInputStreamInfo so the new headstages receive the
			// demo stream info.
			InitializeDemoDataAndExplorerControls(new DeviceID { SerialNumber = "Beta09U08" }, multiLinearLayoutInfo);

			SetInputStreamInfo(infoStreamAnalog);

			if (demoIsEnabled && multiLinearLayoutInfo != null && multiLinearLayoutInfo.HasValidMultiWellInfo)
			{
				foreach (ElectrodeArrayInfo electrodeArrayInfo in multiLinearLayoutInfo.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
				{
					if (electrodeArrayInfo.IsPlaceholder)
					{
						continue;
					}
					// Negative array indexes are clamped to 0, the same key
					// InitializeDemoDataAndExplorerControls used when creating the control.
					int arrayIndex = System.Math.Max(0, electrodeArrayInfo.ArrayIndex);
					controls[arrayIndex].Analyzer.InitDemoResults(controls[arrayIndex].Settings.PredefinedSeries);
					//create predefined cycle log
					long startOffset = 0;
					// 300 seconds per cycle is 300,000,000 µs; cycles are laid back to back, so
					// cycle 2 runs from 600,000,000 to 900,000,000.
					long duration = (300 /*seconds per cycle*/ * 1000000);
					// One cycle is created per predefined measurement result, so the log and the
					// demo results line up by index.
					for (int cycleNumber = 0; cycleNumber < controls[arrayIndex].Analyzer.Results.MetaPerMeasurement.Count; ++cycleNumber)
					{
						InfoCycle cycleLogEntry = new InfoCycle(cycleNumber);
						cycleLogEntry.StartPhase(InfoPhase.enPhase.Measurement, startOffset);
						cycleLogEntry.FinishPhase(InfoPhase.enPhase.Measurement, startOffset + duration);
						controls[arrayIndex].ControlExperiment.Log.ExperimentCycles.Add(cycleNumber, cycleLogEntry);
						startOffset += duration;
					}
				}
			}

			// Called after the controls exist, so one event definition per headstage and event
			// kind is generated.
			UpdateOutputInfoStreamAnalog();
		}

		/// <summary>
		/// Generator packets are processed only while demo mode is on; once a real stream connects
		/// and the flag drops, late packets are discarded.
		/// </summary>
		private void HandleDataGeneratorData(DataPacketEventArgs e)
		{
			if (isDemoDataEnabled)
			{
				DoContinuousWork(e);
			}
		}

		/// <summary>
		/// When stopping, the generator is halted before processing ends. When starting, processing
		/// starts before the generator, so the first generated packet already finds the headstages
		/// started.
		/// </summary>
		private void HandleDemoDataStartStop()
		{
			if (dataGenerator.IsRunning)
			{
				dataGenerator.Stop();
				DoStopDataProcessing();
			}
			else
			{
				DoStartDataProcessing(new StartDataProcessingEventArgs(0, 0, false));
				dataGenerator.Start();
			}
		}

		/// <summary>
		/// Creates the single raw data in port. Offline, the event stream becomes a trigger in port
		/// that accepts several sources. Online, it becomes a data out port instead, so offline
		/// instruments have no event out port and every event sender here uses a null-conditional
		/// call on it.
		/// </summary>
		protected void InitializeStreams()
		{
			StreamSettings rawOut = new StreamSettings(rawDataStreamAttributes.Item1, rawDataStreamAttributes.Item2, rawDataStreamAttributes.Item3, true);
			InfoStreamAnalog inRawInfo;
			inRawInfo = new InfoStreamAnalog();
			rawOut.InfoStream = inRawInfo;

			AddDataInPort(rawOut);

			eventStreamSettingsInput = new StreamSettings(eventStreamAttributes.Item1, eventStreamAttributes.Item2, eventStreamAttributes.Item3, true);
			InfoStreamEvent eventInfo = new InfoStreamEvent();
			eventInfo.DataSubType = enEventSubType.Running;
			eventStreamSettingsInput.InfoStream = eventInfo;

			eventStreamSettings = new StreamSettings(eventStreamAttributes.Item1, eventStreamAttributes.Item2, eventStreamAttributes.Item3, true);
			eventInfo = new InfoStreamEvent();
			eventInfo.DataSubType = enEventSubType.Running;
			eventStreamSettings.InfoStream = eventInfo;

			if (IsOfflineInstrument)
			{
				AddTriggerInPort(eventStreamSettingsInput, EnPortMultiplicity.Multiple);
			}
			else
			{
				AddDataOutPort(eventStreamSettings);
			}
		}

		/// <summary>
		/// Experiment info from the file is applied before the base handler runs, so the explorer
		/// holds the file's log when base processing continues.
		/// </summary>
		protected override void HandleExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
		{
			UpdateExperimentFromFile(args);
			base.HandleExplorerEventDataFromFile(args);
		}

		private void UpdateExperimentFromFile(EventBundlesFromFileEventArgs e = null)
		{
			// The viewport is reset to zero unless the event data belongs to the log already
			// loaded; a null argument always resets it.
			if (e == null || e.FileGuid != ExplorerControl.ExperimentLogFromFile.GUID)
			{
				viewModel.SetExplorerXAxisPosition(0, 0);
			}
			ExplorerControl.UpdateExperimentData(e);

			// A null log path means no experiment log came with the file, and the view model is
			// told so with empty values.
			if (ExplorerControl.ExperimentLogFromFile.Path != null)
			{
				viewModel.SetLogFileInfo(true, ExplorerControl.ExperimentLogFromFile.Path, ExplorerControl.ExperimentLogFromFile.DateTimeStart);
			}
			else
			{
				viewModel.SetLogFileInfo(false, string.Empty, DateTime.MinValue);
			}

			viewModel.NotifyPropertiesChanged();
		}

		protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs args)
		{
			// Offset and range drive later offline starts; the two nullable recording values
			// override them in DoStartDataProcessing when present.
			currentRecordingOffsetInMicroSeconds = args.Offset;
			currentViewportIntervalDurationInMicroSeconds = args.Range;
			currentRecordingOffsetInMicroSecondsOverwrite = args.RecordingOffset;
			recordingDurationInMicroSecondsOverwrite = args.RecordingDuration;
			base.HandleEvtExplorerXAxisPosition(args);
		}

		protected override void HandleExplorerStarted(long startTime)
		{
			// The down sampler and the displays are cleared before a file is replayed so data from
			// a previous replay does not mix in.
			downSampler.Reset();
			viewModel.ClearRawDataDisplays(false);
			viewModel.SetExplorerXAxisPosition(currentRecordingOffsetInMicroSeconds, currentViewportIntervalDurationInMicroSeconds);
			// The cycles are copied into a SortedDictionary, giving the view model its own copy
			// ordered by cycle number.
			viewModel.SetExplorerExperimentPhases(new SortedDictionary<int, InfoCycle>(ExplorerControl.ExperimentLogFromFile.ExperimentCycles));
			ExplorerControl.StartDataProcessing();
			base.HandleExplorerStarted(startTime);
		}

		protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
		{
			DataPacketEventArgs dataPacketEventArgs = dataEventArgs as DataPacketEventArgs;
			// The pattern case only matches a non-null DataPacketEventArgs; other data event kinds
			// go straight to the base handler.
			switch (dataPacketEventArgs)
			{
				case var _ when (dataPacketEventArgs != null):
					viewModel.AddElectrodeData(dataPacketEventArgs.DataPacket, null, null);
					ExplorerControl.AddElectrodeData(dataPacketEventArgs.DataPacket);
					break;
			}

			base.HandleExplorerDataPacket(dataEventArgs);
		}

		protected override void HandleExplorerFinished()
		{
			ExplorerControl.StopDataProcessing();
			base.HandleExplorerFinished();
		}

		/// <summary>
		/// Returns the first stream settings of the raw data in port, or null when nothing is
		/// connected; start, stop and continuous work use that null as "no raw stream".
		/// </summary>
		protected StreamSettings GetRawDataInPortStreamSettings()
		{
			DataInPort inport = Ports.GetDataInPort(rawDataStreamAttributes.Item1, rawDataStreamAttributes.Item2);
			if (inport.InPortStreamSettings?.Count > 0)
			{
				return inport.InPortStreamSettings[0];
			}
			return null;
		}

		#region UI SpecificCode
		/// <summary>
		/// The settings element is taken as the first child node of the parsed XML. The flag set
		/// here keeps the next LoadUI out of demo mode.
		/// </summary>
		public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
		{
			//inform UI that currentlymodifications are comming from library and not from UI
			instrumentWindowWasClosedOnStopRecording = true;

			var resultTuple = SettingsBetaScreen.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SettingsBetaScreen settings);

			BetaScreenSettings = settings;
			// Copying the experiment settings here lets controls built on a later stream connect
			// pick up the loaded user configuration.
			settingsFromChannelMap = new Dictionary<int, SettingsExperiment>(settings.ExperimentSettings);

			UserDefinedInstrumentName = BetaScreenSettings.UserDefinedName;
			if (viewModel != null)
			{
				viewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
				viewModel.NotifyPropertiesChanged();
			}

			return resultTuple;
		}

		protected override FrameworkElement LoadUI()
		{
			// Demo mode needs all four conditions: online instrument, no settings load just
			// before, simulation mode, and no raw stream connected.
			if (!IsOfflineInstrument && !instrumentWindowWasClosedOnStopRecording && GlobalEnvironment?.SimulationMode == true && null == GetRawDataInPortStreamSettings())
			{
				isDemoDataEnabled = true;
				InitializeDemoData(true);
				// A new generator replaces the one from field initialisation, and only this
				// instance has the data handler attached.
				dataGenerator = new DataGenerator();
				dataGenerator.EvtData += HandleDataGeneratorData;
				viewModel.EvtDemoDataStartStop += HandleDemoDataStartStop;
				viewModel.DemoMode = isDemoDataEnabled;
			}
			BetaScreenUI betaScreenUI = new BetaScreenUI();
			betaScreenUI.DataContext = viewModel;
			betaScreenUI.RawDataZoomDisplay.DataContext = viewModel.RawDataZoomDisplayViewModel;
			betaScreenUI.TemperatureControlDisplay.DataContext = viewModel.TemperatureControlsViewModel;
			instrumentWindowWasClosedOnStopRecording = false;
			return betaScreenUI;
		}

		/// <summary>
		/// Without demo mode and without a raw stream, this returns OK and changes nothing.
		/// Offline, it sets up the explorer for replay of the current time window. Online, it
		/// starts every headstage. Both paths end in DoResumeDataProcessing(0), which only returns
		/// OK.
		/// </summary>
		protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
		{
			if (!isDemoDataEnabled)
			{
				StreamSettings rawDataInPortStreamSettings = GetRawDataInPortStreamSettings();
				switch (rawDataInPortStreamSettings)
				{
					case null:
						return ResultTuple.CreateOkTuple();
				}
			}

			viewModel.IsDataAcquisitionRunning = true;
			viewModel.ZoomDisplayPaused = false;

			downSampler.Reset();

			switch (IsOfflineInstrument)
			{
				case true:
					viewModel.ClearRawDataDisplays(false);
					// The explicit recording offset and duration win over the viewport values when
					// the explorer supplied them.
					long startTimeInMicroSeconds = currentRecordingOffsetInMicroSecondsOverwrite ?? currentRecordingOffsetInMicroSeconds;
					long recordingDurationInMicroSeconds = (recordingDurationInMicroSecondsOverwrite ?? currentViewportIntervalDurationInMicroSeconds);
					// The microsecond span is converted to whole seconds by truncation: start
					// 2,000,000 and duration 62,000,000 give 60, while any span under 1,000,000 µs
					// gives 0.
					downSampler.SetVariableFrequency((long)((recordingDurationInMicroSeconds - startTimeInMicroSeconds) * 0.000001));
					viewModel.SetExplorerXAxisPosition(startTimeInMicroSeconds, recordingDurationInMicroSeconds);
					viewModel.SetExplorerExperimentPhases(new SortedDictionary<int, InfoCycle>(ExplorerControl.ExperimentLogFromFile.ExperimentCycles));
					viewModel.SetExplorerMarkers(new SortedDictionary<int, PropertyMarker>(ExplorerControl.ExperimentLogFromFile.Markers));
					ExplorerControl.StartDataProcessing();
					// ROIs are read after ExplorerControl.StartDataProcessing and copied into a
					// new list for the view model.
					viewModel.SetExplorerROIs(new List<Analysis.Interval>(ExplorerControl.Analyzer.ROIs));
					break;
				default:
					// Online clears with true and offline with false; the offline path then sets
					// the x-axis window from the file.
					viewModel.ClearRawDataDisplays(true);
					foreach (ControlHeadstage control in Controls.Values)
					{
						control.StartDataProcessing();
					}
					break;
			}
			DoResumeDataProcessing(0);
			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Mirrors the start path, including the early OK return when no raw stream is connected
		/// outside demo mode.
		/// </summary>
		protected override ResultTuple DoStopDataProcessing()
		{
			if (!isDemoDataEnabled)
			{
				StreamSettings rawDataInPortStreamSettings = GetRawDataInPortStreamSettings();
				switch (rawDataInPortStreamSettings)
				{
					case null:
						return ResultTuple.CreateOkTuple();
				}
			}

			switch (IsOfflineInstrument)
			{
				case true:
					{
						ExplorerControl.StopDataProcessing();
					}
					break;
				default:
					{
						foreach (ControlHeadstage control in Controls.Values)
						{
							control.StopDataProcessing();
						}
					}
					break;
			}
			//also stop acquisition on file data
			viewModel.IsDataAcquisitionRunning = false;
			viewModel.ZoomDisplayPaused = true;
			// Marks new results for export once processing stops.
			viewModel.NewResultsForExport = true;
			return ResultTuple.CreateOkTuple();
		}

		protected override ResultTuple DoSuspendDataProcessing()
		{
			return ResultTuple.CreateOkTuple();
		}

		protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
		{
			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Outside demo mode, data is dropped when no raw stream is connected or acquisition has
		/// been canceled. Stop packets are passed on and end that stream in the progress handler.
		/// Data packets are sent to the explorer or to every headstage, then to the displays, with
		/// first-data and progress messages that carry the packet's end timestamp.
		/// </summary>
		protected override void DoContinuousWork(DataEventArgs data)
		{
			if (!isDemoDataEnabled)
			{
				StreamSettings rawDataInPortStreamSettings = GetRawDataInPortStreamSettings();
				switch (rawDataInPortStreamSettings)
				{
					case null:
						return;
				}

				if (IsDataAcquisitionCanceled)
				{
					return;
				}
			}

			var dataoutPort = Ports.GetDataOutPort(eventStreamAttributes.Item1, eventStreamAttributes.Item2);
			switch (data)
			{
				case StopPacketEventsArgs stopPacketEventArgs:
					dataoutPort?.SendEvtStopPacket(stopPacketEventArgs);
					// The stream is marked finished even when there is no event out port, as in
					// offline mode.
					progressHandler.SetStreamFinished(stopPacketEventArgs.StreamID);
					break;

				case DataPacketEventArgs dataPacketEventArgs:
					if (null != dataoutPort)
					{
						// As written, this first-data message goes out with every data packet,
						// before the packet is processed.
						dataoutPort.SendEvtFirstData(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, eventStreamSettings.StreamID));
					}

					if (IsOfflineInstrument)
					{
						ExplorerControl.AddElectrodeData(dataPacketEventArgs.DataPacket);
						UpdateDisplays(dataPacketEventArgs.DataPacket, null);
					}
					else
					{
						foreach (ControlHeadstage control in Controls.Values)
						{
							control.AddElectrodeData(dataPacketEventArgs.DataPacket);
						}
						// Online displays also get each headstage's current phase for this packet.
						UpdateDisplays(dataPacketEventArgs.DataPacket, CurrentExperimentPhases);
					}
					if (null != dataoutPort)
					{
						dataoutPort.SendEvtProgress(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, eventStreamSettings.StreamID));
					}

					break;
			}
		}

		/// <summary>
		/// Maps a phase transition to an ordered series of experiment events, all with the
		/// transition's timestamp. The experiment must have an entry in ExperimentSettings. An
		/// unchanged phase is only forwarded. In non-running states, transitions other than the
		/// listed stop transitions return early and are not forwarded. Modes that are neither
		/// cycle-based nor Basic send no events but still forward the state.
		/// </summary>
		private void HandleConnectedMEAExperimentState(ControlExperiment.StateEventArgs e)
		{
			bool isExperimentModeWithCyclesAndPhases = PropertyExperimentFlow.IsExperimentModeWithCyclesAndPhases(BetaScreenSettings.ExperimentSettings[e.ExperimentID].ExperimentFlow.ExperimentMode);

			if (e.CurrentPhase == e.PreviousPhase)
			{
				EvtExperimentState?.Invoke(e);
				return;
			}

			switch (isExperimentModeWithCyclesAndPhases)
			{
				case true:
					{
						switch (e.CurrentState)
						{
							case ControlExperiment.enExperimentState.Running:
								if (e.PreviousPhase == InfoPhase.enPhase.Idle && e.CurrentPhase == InfoPhase.enPhase.ApplyCompound)
								{
									//write timestamp == 0 at the beginning
									UpdateResultAndLogFileNames();

									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ExperimentStart, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.CycleStart, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ApplyStart, e.TimestampInMicroSeconds);
								}
								else if (e.PreviousPhase == InfoPhase.enPhase.ApplyCompound && e.CurrentPhase == InfoPhase.enPhase.WashIn)
								{
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ApplyStop, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.WashInStart, e.TimestampInMicroSeconds);
								}
								else if (e.PreviousPhase == InfoPhase.enPhase.ApplyCompound && e.CurrentPhase == InfoPhase.enPhase.Measurement)
								{
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ApplyStop, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.MeasurementStart, e.TimestampInMicroSeconds);
								}
								else if (e.PreviousPhase == InfoPhase.enPhase.WashIn && e.CurrentPhase == InfoPhase.enPhase.Measurement)
								{
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.WashInStop, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.MeasurementStart, e.TimestampInMicroSeconds);
								}
								else if (e.PreviousPhase == InfoPhase.enPhase.Measurement && e.CurrentPhase == InfoPhase.enPhase.ApplyCompound)
								{
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.MeasurementStop, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.CycleStop, e.TimestampInMicroSeconds);

									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.CycleStart, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ApplyStart, e.TimestampInMicroSeconds);
								}
								break;

							default:
								// Leaving any active phase for Idle closes that phase, the cycle
								// and the experiment, then writes the log and the result export;
								// ExperimentStop is sent before the files are written.
								if ((e.PreviousPhase == InfoPhase.enPhase.ApplyCompound || e.PreviousPhase == InfoPhase.enPhase.WashIn || e.PreviousPhase == InfoPhase.enPhase.Measurement)
									&& e.CurrentPhase == InfoPhase.enPhase.Idle)
								{
									if (e.PreviousPhase == InfoPhase.enPhase.ApplyCompound)
									{
										SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ApplyStop, e.TimestampInMicroSeconds);
									}
									else if (e.PreviousPhase == InfoPhase.enPhase.WashIn)
									{
										SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.WashInStop, e.TimestampInMicroSeconds);
									}
									else if (e.PreviousPhase == InfoPhase.enPhase.Measurement)
									{
										SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.MeasurementStop, e.TimestampInMicroSeconds);
									}

									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.CycleStop, e.TimestampInMicroSeconds);
									SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ExperimentStop, e.TimestampInMicroSeconds);
									UpdateLogFile(e.ExperimentID);
									UpdateLecsDatFile(e.ExperimentID);
								}
								else
								{
									return;
								}

								break;
						}
					}

					break;
				default:
					switch (BetaScreenSettings.ExperimentSettings[e.ExperimentID].ExperimentFlow.ExperimentMode)
					{
						case PropertyExperimentFlow.enExperimentMode.Basic:

							switch (e.CurrentState)
							{
								case ControlExperiment.enExperimentState.Running:
									// Basic mode has no cycles, so only ExperimentStart and
									// ExperimentStop are emitted, on Idle to Measurement and back.
									if (e.PreviousPhase == InfoPhase.enPhase.Idle && e.CurrentPhase == InfoPhase.enPhase.Measurement)
									{
										//write timestamp == 0 at the beginning
										UpdateResultAndLogFileNames();

										SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ExperimentStart, e.TimestampInMicroSeconds);
									}
									break;

								default:
									if (e.PreviousPhase == InfoPhase.enPhase.Measurement
										&& e.CurrentPhase == InfoPhase.enPhase.Idle)
									{
										SendEvtDataExperimentEvent(e.ExperimentID, EventDefinitions.enExperimentEvent.ExperimentStop, e.TimestampInMicroSeconds);
										UpdateLogFile(e.ExperimentID);
										UpdateLecsDatFile(e.ExperimentID);
									}
									else
									{
										return;
									}
									break;
							}
							break;
						default:
							break;
					}
					break;
			}
			EvtExperimentState?.Invoke(e);
		}

		/// <summary>
		/// The event ID encodes the experiment ID and the event kind. The experiment ID is decoded
		/// from it again to pick the headstage whose log GUID, turned into an int array, rides with
		/// the event. A headstage must exist for that ID. The same DataEvent goes out as both an
		/// event timestamp and a trigger timestamp.
		/// </summary>
		private void SendEvtDataExperimentEvent(int experimentID, EventDefinitions.enExperimentEvent experimentEvent, long timeStampInMicroSeconds)
		{
			int eventID = EventDefinitions.GetEventID(experimentID, experimentEvent);
			// ExperimentStop is the only event flagged as the last one.
			bool isLastEvent = experimentEvent == EventDefinitions.enExperimentEvent.ExperimentStop;
			int experimentIDFromEventID = EventDefinitions.GetExperimentID(eventID, null);

			int[] logId = NorneMex.Utilities.GuidConverter.GuidToIntArray(Controls[experimentIDFromEventID].ControlExperiment.Log.GUID);

			DataEvent<int> dataEvent = new DataEvent<int>(eventID, timeStampInMicroSeconds, 0, isLastEvent, logId);

			var outPort = Ports.GetDataOutPort(eventStreamAttributes.Item1, eventStreamAttributes.Item2);

			outPort?.SendEvtNewEventTimestamps(new EventTimestampsEventArgs(eventStreamSettings.StreamID, dataEvent));

			outPort?.SendEvtNewTriggerTimestamps(new TriggerTimestampsEventArgs(eventStreamSettings.StreamID, dataEvent));
		}

		/// <summary>
		/// Writes the experiment log XML to the Exports folder under the current log name;
		/// experiments without a headstage are skipped.
		/// </summary>
		private void UpdateLogFile(int experimentID)
		{
			if (Controls.ContainsKey(experimentID))
			{
				Controls[experimentID].ControlExperiment.Log.WriteXml(System.IO.Path.Combine(exportDataPath, logFileName));
			}
		}

		/// <summary>
		/// Exports the analyzer results, a copy of its ROIs and the experiment log under the
		/// current result name; experiments without a headstage are skipped.
		/// </summary>
		private void UpdateLecsDatFile(int experimentID)
		{
			if (Controls.ContainsKey(experimentID))
			{
				var results = Controls[experimentID].Analyzer.Results;
				var log = Controls[experimentID].ControlExperiment.Log;
				var rois = new List<Analysis.Interval>(Controls[experimentID].Analyzer.ROIs);
				Export.ExportToExcel(results, rois, log, System.IO.Path.Combine(exportDataPath, resultFileName), null);
			}
		}

		/// <summary>
		/// Runs only while the instrument window is open, so the down sampler is not fed while the
		/// window is closed. Downsampling happens on the calling thread, and the view model update
		/// is queued to the UI thread without waiting, with the packet and phases captured by the
		/// lambda.
		/// </summary>
		private void UpdateDisplays(RawDataPacket<int> dataPacket, Dictionary<int, InfoPhase.enPhase> experimentPhases = null)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				var downSampledData = downSampler.DoDownSampling(dataPacket);
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).AddElectrodeData(dataPacket, downSampledData, experimentPhases)));
			}
		}

		/// <summary>
		/// The marker is shown at once, but its Marker event is sent only on confirmation. Either
		/// outcome detaches both local handlers, so each marker produces at most one event, stamped
		/// with its DAQ timestamp.
		/// </summary>
		private void HandleControlExperimentMarker(ControlExperiment.MarkerEventArgs e)
		{
			void handleMarkerConfirmed(PropertyMarker m)
			{
				m.EvtConfirmed -= handleMarkerConfirmed;
				m.EvtCancelled -= handleMarkerCancelled;

				SendEvtDataExperimentEvent(m.ExperimentID, EventDefinitions.enExperimentEvent.Marker, m.TimeStampDacq);
			}

			void handleMarkerCancelled(PropertyMarker m)
			{
				m.EvtConfirmed -= handleMarkerConfirmed;
				m.EvtCancelled -= handleMarkerCancelled;
			}

			e.Marker.EvtConfirmed += handleMarkerConfirmed;
			e.Marker.EvtCancelled += handleMarkerCancelled;

			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).AddExperimentMarker(e.ExperimentID, e.Marker)));
			}
		}

		private void HandleControlExperimentRoi(ControlExperiment.RoiEventArgs e)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).AddRoi(e.ExperimentID, e.From, e.To)));
			}
		}

		/// <summary>
		/// This and the handlers below adapt analyzer and explorer events to view model calls; each
		/// drops the update while the instrument window is closed.
		/// </summary>
		private void HandleSpikeDetectorThresholds(Analysis.SpikeDetector.ThresholdEventArgs e)
		{
			RaiseSpikeDetectorThresholds(e.ID, e.ThresholdRising, e.ThresholFalling);
		}

		private void RaiseSpikeDetectorThresholds(int id, int thresholdRising, int thresholdFalling)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).SetSpikeDetectorThresholds(id, thresholdRising, thresholdFalling)));
			}
		}

		private void HandleSpikeDetectorSpikes(Analysis.SpikeDetector.AnalysisEventArgs e)
		{
			RaiseSpikeDetectorSpikes(e.ID, e.NewSpikes);
		}

		private void RaiseSpikeDetectorSpikes(int id, List<Analysis.Spike> newSpikes)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).AddSpikes(id, newSpikes)));
			}
		}

		private void HandleBurstAnalyzerBursts(Analysis.BurstAnalyzer.AnalysisEventArgs e)
		{
			RaiseBurstAnalyzerBursts(e.ID, e.Bursts, e.DeveloppingBurst);
		}

		private void RaiseBurstAnalyzerBursts(int id, List<Analysis.Burst> newBursts, Analysis.Burst developingBurst)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).AddBursts(id, newBursts, developingBurst)));
			}
		}

		private void HandleExplorerRois(List<Analysis.Interval> rois)
		{
			if (BetaScreenSettings.IsInstrumentWindowOpen)
			{
				BetaScreenUI betaScreenUI = UI as BetaScreenUI;
				// Offline ROIs are shown under the current explorer's ID.
				UIAction.BeginInvoke(new Action(() => ((BetaScreenViewModel)betaScreenUI.DataContext).SetROIs(ExplorerControl.ID, rois)));
			}
		}

		/// <summary>
		/// Offline setup: handlers are detached from the previous explorer before it is replaced,
		/// and the settings map then holds only the new explorer's settings. Electrodes come from
		/// the layout for the selected array index, or an empty list without a layout.
		/// </summary>
		private void InitializeControls(StreamSettings streamSettings)
		{
			int numberOfExperiments = BetaScreenSettings.ExperimentSettings.Count;
			if (numberOfExperiments > 0)
			{
				ExplorerControl.Analyzer.EvtNewThresholds -= HandleSpikeDetectorThresholds;
				ExplorerControl.Analyzer.EvtNewSpikes -= HandleSpikeDetectorSpikes;
				ExplorerControl.Analyzer.EvtNewBursts -= HandleBurstAnalyzerBursts;
				ExplorerControl.EvtROIs -= HandleExplorerRois;

				BetaScreenSettings.ExperimentSettings.Clear();
			}
			ExplorerControl = new ControlExplorer(streamSettings.SelectedArrayIndex);
			ExplorerControl.Analyzer.EvtNewThresholds += HandleSpikeDetectorThresholds;
			ExplorerControl.Analyzer.EvtNewSpikes += HandleSpikeDetectorSpikes;
			ExplorerControl.Analyzer.EvtNewBursts += HandleBurstAnalyzerBursts;
			ExplorerControl.EvtROIs += HandleExplorerRois;

			BetaScreenSettings.ExperimentSettings.Add(ExplorerControl.ID, ExplorerControl.Settings);

			List<MeaElectrode> explorerElectrodes = new List<MeaElectrode>();
			if (streamSettings?.MeaLayout?.Electrodes(streamSettings.SelectedArrayIndex).Count > 0)
			{
				explorerElectrodes.AddRange(new List<MeaElectrode>(streamSettings.MeaLayout.Electrodes(streamSettings.SelectedArrayIndex)));
			}
			ExplorerControl.SetElectrodes(explorerElectrodes);

			EvtMeaLayoutChanged?.Invoke(new MeaLayoutEventArgs(streamSettings?.MeaLayout));
		}

		/// <summary>
		/// Online setup: old headstages are disconnected from temperature control and from every
		/// handler, then one headstage is built per non-placeholder array. A null or invalid layout
		/// leaves no controls and empty settings, though the event is still raised.
		/// </summary>
		private void InitializeDemoDataAndExplorerControls(DeviceID deviceID, MeaLayout meaLayout)
		{
			foreach (ControlHeadstage control in Controls.Values)
			{
				control.TemperatureControl.Disconnect();
				control.ControlExperiment.EvtState -= HandleConnectedMEAExperimentState;
				control.ControlExperiment.EvtMarker -= HandleControlExperimentMarker;
				control.ControlExperiment.EvtRoiFromMarker -= HandleControlExperimentRoi;
				control.Analyzer.EvtNewThresholds -= HandleSpikeDetectorThresholds;
				control.Analyzer.EvtNewSpikes -= HandleSpikeDetectorSpikes;
				control.Analyzer.EvtNewBursts -= HandleBurstAnalyzerBursts;
			}

			controls.Clear();
			BetaScreenSettings.ExperimentSettings.Clear();

			if (meaLayout != null && meaLayout.HasValidMultiWellInfo)
			{
				foreach (ElectrodeArrayInfo electrodeArrayInfo in meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
				{
					if (electrodeArrayInfo.IsPlaceholder)
					{
						continue;
					}

					int arrayIndex = System.Math.Max(0, electrodeArrayInfo.ArrayIndex);

					List<MeaElectrode> electrodes = new List<MeaElectrode>(meaLayout.Electrodes(arrayIndex));

					// Two arrays that clamp to the same index share one control; the later array's
					// electrodes replace the earlier ones.
					if (!Controls.ContainsKey(arrayIndex))
					{
						ControlHeadstage controlHeadstage = new ControlHeadstage(arrayIndex);
						if (settingsFromChannelMap != null && settingsFromChannelMap.ContainsKey(arrayIndex))
						{
							controlHeadstage.Settings.CopyUserConfigFrom(settingsFromChannelMap[arrayIndex]);
						}

						// The device is bound only when a global environment exists; the hardware
						// info is set in every case.
						if (GlobalEnvironment != null)
						{
							controlHeadstage.SetDevice(deviceID, GlobalEnvironment.InstanceIndex);
						}
						controlHeadstage.SetAdditionalHardwareInfo(deviceID, meaLayout, arrayIndex, electrodeArrayInfo.ArrayName, electrodes, isDemoDataEnabled);

						controlHeadstage.ControlExperiment.EvtState += HandleConnectedMEAExperimentState;
						controlHeadstage.ControlExperiment.EvtMarker += HandleControlExperimentMarker;
						controlHeadstage.ControlExperiment.EvtRoiFromMarker += HandleControlExperimentRoi;
						controlHeadstage.Analyzer.EvtNewThresholds += HandleSpikeDetectorThresholds;
						controlHeadstage.Analyzer.EvtNewSpikes += HandleSpikeDetectorSpikes;
						controlHeadstage.Analyzer.EvtNewBursts += HandleBurstAnalyzerBursts;
						controls.Add(controlHeadstage.ID, controlHeadstage);
						BetaScreenSettings.ExperimentSettings.Add(controlHeadstage.ID, controlHeadstage.Settings);
					}
					controls[arrayIndex].SetElectrodes(electrodes);
				}

				// The snapshot is refreshed only after a valid layout was processed, so the last
				// good user configuration is kept otherwise.
				settingsFromChannelMap = new Dictionary<int, SettingsExperiment>(BetaScreenSettings.ExperimentSettings);
			}

			EvtMeaLayoutChanged?.Invoke(new MeaLayoutEventArgs(meaLayout));
		}

		/// <summary>
		/// Copies the channel state map, the layout, the device ID and the selected array index
		/// from the input settings to the event out port, and announces the change as coming from
		/// the instrument. Offline there is no out port and nothing happens. The input settings
		/// must be SampledDataStreamSettings for the array index read.
		/// </summary>
		private void InStreamSettingsChanged(StreamSettingsChangedEventArgs e)
		{
			var outPort = Ports.GetDataOutPort(eventStreamAttributes.Item1, eventStreamAttributes.Item2);
			switch (outPort)
			{
				case null:
					break;

				default:
					outPort.OutPortStreamSettings.ChannelStateMap = e.StreamSettings.ChannelStateMap != null ? e.StreamSettings.ChannelStateMap.Copy() : null;
					outPort.OutPortStreamSettings.MeaLayout = e.StreamSettings.MeaLayout;
					outPort.OutPortStreamSettings.DeviceID = e.StreamSettings.DeviceID;
					outPort.OutPortStreamSettings.SelectedArrayIndex = (e.StreamSettings as SampledDataStreamSettings).SelectedArrayIndex;
					StreamSettingsChangedEventArgs outEv = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.SetChannelMapInfoFromInstrument);
					outEv.SourcePort.SendEvtStreamSettingsChanged(outEv);
					break;
			}
		}

		/// <summary>
		/// Rebuilds the event stream description from scratch. The labels and stream GUIDs are
		/// reset, and the source stream is Guid.Empty when no raw stream is connected. Each
		/// headstage gets one definition per event kind other than Undefined, labelled like
		/// "&lt;serial&gt;;ExperimentStart". IDs come from the same GetEventID used when sending,
		/// so receivers can match events to definitions.
		/// </summary>
		private void UpdateOutputInfoStreamAnalog()
		{
			SampledDataStreamSettings rawDataStreamSettings = GetRawDataInPortStreamSettings() as SampledDataStreamSettings;
			Branelor.DataStream.StreamItems<InfoEvent> entities = (eventStreamSettings.InfoStream as InfoStreamEvent).Entities;
			{
				entities.Clear();
			}
			{
				SetInfoStreamLabel(eventStreamSettings);
				eventStreamSettings.InfoStream.Stream = eventStreamSettings.StreamID.Guid;
				if (null != rawDataStreamSettings?.StreamID)
				{
					eventStreamSettings.InfoStream.SourceStream = rawDataStreamSettings.StreamID.Guid;
				}
				else
				{
					eventStreamSettings.InfoStream.SourceStream = Guid.Empty;
				}

				eventStreamSettings.InfoStream.StreamType = enStreamType.Events;
			}
			{
				(eventStreamSettings.InfoStream as InfoStreamEvent).DataSubType = enEventSubType.Running;
			}

			foreach (ControlHeadstage control in Controls.Values)
			{
				foreach (EventDefinitions.enExperimentEvent ee in
						(EventDefinitions.enExperimentEvent[])Enum.GetValues(typeof(EventDefinitions.enExperimentEvent)))
				{
					if (ee == EventDefinitions.enExperimentEvent.Undefined)
					{
						continue;
					}
					{
						var infoEvent = new InfoEvent();
						infoEvent.ID = EventDefinitions.GetEventID(control.ID, ee);
						infoEvent.Label = control.HeadstageInfo.Serial + ";" + ee;
						infoEvent.SourceChannels.Clear();
						infoEvent.GroupID = control.ID;
						infoEvent.RawDataType = enRawDataType.Byte;
						(eventStreamSettings.InfoStream as InfoStreamEvent).Entities.Add(infoEvent);
					}
				}
			}
		}

		/// <summary>
		/// Offline, only the explorer receives the stream info; online, every current headstage
		/// does. Controls built later need another call. The down sampler and the view model always
		/// get it.
		/// </summary>
		private void SetInputStreamInfo(InfoStreamAnalog infoStream)
		{
			if (IsOfflineInstrument)
			{
				ExplorerControl.SetInputStreamInfo(infoStream);
			}
			else
			{
				foreach (ControlHeadstage control in Controls.Values)
				{
					control.SetInputStreamInfo(infoStream);
				}
			}
			downSampler.SetInputStreamInfo(infoStream);
			viewModel.SetInputStreamInfo(infoStream);
		}

		/// <summary>
		/// Stores the input info stream, which must be an InfoStreamAnalog, then dispatches on the
		/// action. notifyOutPort is always set to true.
		/// </summary>
		public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
		{
			infoInputStream = (InfoStreamAnalog)args.StreamSettings.InfoStream;
			switch (changedAction)
			{
				case EnStreamSettingsChangedAction.SetInitialChannelMapInfoFromDevice:
					HandleInitialChannelMapInfoFromDevice(deviceID, args);
					break;

				case EnStreamSettingsChangedAction.StreamConnected:
					HandleStreamConnected(args);
					break;

				case EnStreamSettingsChangedAction.StreamRemoved:
					HandleStreamDeleted(args.StreamSettings.StreamID);
					break;

				case EnStreamSettingsChangedAction.UpdateStreamInfo:
					SetInputStreamInfo(infoInputStream);
					break;

				case EnStreamSettingsChangedAction.UpdateMeaLayout:
					SetInputStreamInfo(infoInputStream);
					break;

				// A channel map update acts as a refresh when the first headstage's temperature
				// control is connected, and otherwise as a first-time setup using the stored
				// device ID. A missing map is treated as a removal when connected and ignored when
				// not.
				case EnStreamSettingsChangedAction.UpdateChannelMapInfo:
					var channelStateMap = args.StreamSettings.ChannelStateMap;
					if (channelStateMap != null)
					{
						if (Controls.Count > 0 && Controls.Values.First().TemperatureControl.Settings.IsConnected)
						{
							SetInputStreamInfo(infoInputStream);
							progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
						}
						else
						{
							HandleInitialChannelMapInfoFromDevice(this.deviceID, args);
						}
					}
					else if (Controls.Count > 0 && Controls.Values.First().TemperatureControl.Settings.IsConnected)
					{
						HandleStreamDeleted(args.StreamSettings.StreamID);
					}
					break;
			}
			notifyOutPort = true;
		}

		#region eventHandlingBasedOnStreamSettingsAction 
		/// <summary>
		/// Leaves demo mode first if it is on and resets the explorer's experiment info. The device
		/// ID must be stored before HandleStreamConnected, whose online path reads the field and
		/// not the argument. The stream is then registered with the progress handler.
		/// </summary>
		private void HandleInitialChannelMapInfoFromDevice(DeviceID deviceID, StreamSettingsChangedEventArgs args)
		{
			switch (isDemoDataEnabled)
			{
				case false:
					break;

				default:
					HandleDataGeneratorDataStreamConnected();
					break;
			}

			UpdateExperimentFromFile(null);
			this.deviceID = deviceID;
			HandleStreamConnected(args);
			progressHandler.AddStream(args.StreamSettings);
		}

		/// <summary>
		/// The flag is cleared before the generator stops so packets still in flight are discarded.
		/// A running demo is then wound down: running experiments are toggled off, processing stops
		/// and the demo results are cleared.
		/// </summary>
		private void HandleDataGeneratorDataStreamConnected()
		{
			isDemoDataEnabled = false;
			if (dataGenerator.IsRunning)
			{
				dataGenerator.Stop();

				foreach (ControlHeadstage control in Controls.Values)
				{
					if (control.ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Running)
					{
						control.ControlExperiment.StartStopExperiment();
					}
					control.StopDataProcessing();
					control.Analyzer.Results.Clear();
				}
			}
			viewModel.DemoMode = false;
		}

		/// <summary>
		/// Offline builds the explorer; online rebuilds the headstages and the event definitions.
		/// Both then pass on the info stream stored by HandleInPortStreamSettingsChanged and update
		/// the out port settings.
		/// </summary>
		private void HandleStreamConnected(StreamSettingsChangedEventArgs args)
		{
			switch (IsOfflineInstrument)
			{
				case true:
					InitializeControls(args.StreamSettings);
					break;

				default:
					var meaLayout = args.StreamSettings.MeaLayout;
					var deviceId = deviceID;
					InitializeDemoDataAndExplorerControls(deviceId, meaLayout);
					UpdateOutputInfoStreamAnalog();
					break;
			}
			SetInputStreamInfo(infoInputStream);
			InStreamSettingsChanged(args);
		}

		/// <summary>
		/// Disconnects every headstage from temperature control and drops the stream from progress
		/// tracking; the controls themselves stay in the dictionary.
		/// </summary>
		private void HandleStreamDeleted(StreamID streamID)
		{
			foreach (ControlHeadstage control in Controls.Values)
			{
				control.TemperatureControl.Disconnect();
			}
			progressHandler.RemoveStream(streamID);
		}
		#endregion
		#endregion
	}
}
