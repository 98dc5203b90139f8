/*
 * Keeps a registry of instruments and a registry of data and sync connections between them, and
 * drives their shared lifecycle. Adding an instrument attaches event handlers and, depending on
 * the device kind, creates hidden default connections. Removing one disconnects it first and then
 * unregisters it. Connections go through port objects: loops are refused, port compatibility is
 * checked, and only then is the connection recorded and the input port notified. Starting
 * acquisition starts every data-processing instrument first (the recorder also gets the serialized
 * experiment) and the data source last. Stopping runs the other way round. The timer mode and the
 * recorder-enabled flag are shared state that gate the recorder's start/stop trigger and the
 * stimulators' user input.
 */
namespace GalteLio.InstrumentManagement
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Xml.Linq;

	using GalteLio.Parameter;
	using GalteLio.Persistance;

	using NorneMex.Core.ExtensionDefinitions;
	using NorneMex.Core.Instruments.Accessories;
	using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
	using NorneMex.Core.Instruments.Contracts;
	using NorneMex.Core.Ports;
	using NorneMex.Core.Streams;

	using Branelor.DeviceTools;
	using CaldaNor;

	public class InstrumentControl
	{
		/// <summary>
		/// Separates the unique name from the device-ID part in composite names.
		/// GetInstrumentNameWithDeviceID builds such names and the two helpers below split them on
		/// this value, so changing it stops existing composite names from parsing.
		/// </summary>
		private static string NameWithDeviceIDSeparator = "___";

		/// <summary>
		/// Within this class it is written by the constructor (false) and by StartDataAnalysis
		/// (from the acquisition result). StartDataAcquisition does not update it.
		/// </summary>
		public bool IsDataAcquisitionStarted { get; set; }

		public bool IsRecorderStarted { get; set; }

		/// <summary>
		/// Manual is the constructor's default. It is also the fallback when a timer is disabled or
		/// when the hardware data acquisition is removed while in DataSource mode.
		/// </summary>
		public bool IsExperimentTimerManual => experimentTimer == EnExperimentTimer.Manual;

		/// <summary>
		/// Registry of (metadata, instrument) pairs. Most lookups below, such as the recorder, the
		/// stimulators and the data acquisition, go through it, so an instrument must be added here
		/// before those lookups can find it.
		/// </summary>
		readonly private Instruments instruments;
		/// <summary>
		/// Registry of data and sync connections. It is used for loop detection, for persistence to
		/// XML and for finding an instrument's connections on removal.
		/// </summary>
		readonly private Connections connections;

		/// <summary>
		/// Current experiment timer mode, changed after construction through SetExperimentTimer.
		/// AddInstrument reads it to decide whether a new data acquisition may run its own timer.
		/// </summary>
		private EnExperimentTimer experimentTimer;
		/// <summary>
		/// Mirrors the last value passed to EnableRecorder, but only while a recorder exists. Start
		/// and stop of data acquisition read it to lock or unlock stimulator user input.
		/// </summary>
		private bool recorderEnabled;

		/// <summary>
		/// Starts with empty registries, acquisition not started, Manual timer, and recorderEnabled
		/// left at its default of false.
		/// </summary>
		public InstrumentControl()
		{
			instruments = new Instruments();
			connections = new Connections();
			IsDataAcquisitionStarted = false;
			experimentTimer = EnExperimentTimer.Manual;
		}

		/// <summary>
		/// With a device ID, "Rec" becomes "Rec___" followed by the device ID's name-conforming
		/// string, which may include the headstage serial number. With a null device ID the unique
		/// name is returned unchanged.
		/// </summary>
		public static string GetInstrumentNameWithDeviceID(DeviceID deviceID, string uniqueName, string headstageSerialNumber = null)
		{
			var nameWithDeviceID = uniqueName;
			if (deviceID != null)
			{
				nameWithDeviceID += NameWithDeviceIDSeparator + deviceID.ToNameConformingString(headstageSerialNumber);
			}

			return nameWithDeviceID;
		}

		/// <summary>
		/// If the name starts with prefix, every occurrence of prefix plus separator is removed,
		/// not only the leading one: "Dev___A" with prefix "Dev" gives "A". A name that starts with
		/// prefix but has no separator comes back unchanged, and a null name throws.
		/// </summary>
		public static string GetRawNameWithDeviceID(string nameWithDeviceID, string prefix)
		{
			return nameWithDeviceID.StartsWith(prefix)
					   ? nameWithDeviceID.Replace(prefix + NameWithDeviceIDSeparator, string.Empty)
					   : nameWithDeviceID;
		}

		/// <summary>
		/// Returns the text before the first separator, so "Dev___A___B" gives "Dev". A name
		/// without a separator is returned whole.
		/// </summary>
		public static string GetPrefixFromNameWithDeviceID(string nameWithDeviceID)
		{
			var result = nameWithDeviceID.Contains(NameWithDeviceIDSeparator)
							 ? nameWithDeviceID.Substring(0, nameWithDeviceID.IndexOf(NameWithDeviceIDSeparator))
							 : nameWithDeviceID;

			return result;
		}

		#region Adding and deleting
		/// <summary>
		/// When fromSerialize is false the instrument is new: it gets the next instance number for
		/// its extension Guid and the extension's display name. Hidden recorder connections are
		/// created for it. When restoring, the ID and name come from saved data and those recorder
		/// connections are skipped, but the stimulator connections further down are still created.
		/// The only failure returned is a missing Settings object.
		/// </summary>
		public ResultTuple AddInstrument(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrument, bool fromSerialize, DeviceID devID = null)
		{
			var resultTuple = ResultTuple.CreateOkTuple();

			if (!fromSerialize)
			{
				// set the ID's of the instruments
				var branelorInstrument = instrument.Item2;
				var metaData = instrument.Item1;
				// Instance numbers are counted per extension Guid. RemoveInstrument hands the
				// number back through InstanceManager.RemoveInstance.
				var id = InstanceManager.NextInstance(instrument.Item1.Guid);
				branelorInstrument.SetID(metaData, id);
			}

			// Returning here happens before the instrument is registered or any handler is
			// attached.
			if (instrument.Item2.Settings == null)
			{
				resultTuple = ResultTuple.CreateFailTuple("Instrument Settings object is not initialized");
				return resultTuple;
			}

			if (!fromSerialize)
			{
				// set the name in settings to match the name of the extension
				instrument.Item2.Settings.UserDefinedName = instrument.Item1.DisplayName;
			}

			// Registered before the wiring below, because the later lookups
			// (GetRecorderInstrument, GetHardwareDataAcquisition, GetDataAcquisition) query this
			// registry.
			this.instruments.Add(instrument);

			// A data acquisition must implement IHardwareDataAcquisition, ICapableOfLayoutChange
			// and IExperimentTimer. The as-casts below are dereferenced without null checks.
			if (Instruments.IsDataAcquisition(instrument))
			{
				// subscribe to layout, array, status and timer changes of the data acquisition instrument
				var iDataAcq = instrument.Item2 as IHardwareDataAcquisition;
				var iDynamicInstanceInstrument = instrument.Item2 as ICapableOfLayoutChange;
				iDynamicInstanceInstrument.EvtMeaLayoutChanged += InstrumentControl_EvtMeaLayoutChanged;
				iDynamicInstanceInstrument.EvtMeaArrayChanged += InstrumentControl_EvtMeaArrayChanged;
				iDataAcq.EvtStatusChanged += IDataAcq_EvtStatusChanged;

				var iExpTimer = instrument.Item2 as IExperimentTimer;
				iExpTimer.EvtTimerEnabled += IExpTimer_EvtTimerEnabled;
				// The acquisition may run its own timer unless DedicatedTimer mode is already
				// active. This matches what SetExperimentTimer does on a later mode change.
				iExpTimer.AllowTimer(experimentTimer != EnExperimentTimer.DedicatedTimer);

				// For a W2100 device, headstage changes are forwarded to the W2100 stimulator. If
				// a recorder already exists and this is a new instrument, two hidden connections
				// into the recorder are created: digital out and external event changes. The
				// results and hidden flags of those calls are discarded.
				if (devID.IsW2100Device())
				{
					var w2100Stimulator = instrument.Item2 as IDaqW2100Stimulator;
					w2100Stimulator.EvtW2100HeadstageChanged += IDaqW2100Stimulator_w2100HeadstageChanged;

					if (HasRecorder())
					{
						var recorder = this.instruments.GetRecorderInstrument();
						if (!fromSerialize)
						{
							bool hidden;
							var resultDigitalOut = ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.Analog, EnStreamSpecificType.HwDigitalOutW2100, recorder, devID, out hidden);
							var resultExtEventChange = ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.Framelike, EnStreamSpecificType.ExtEventChange, recorder, devID, out hidden);
						}
					}
				}
				else if (devID.IsTbsiDevice())
				{
					if (HasRecorder())
					{
						var recorder = this.instruments.GetRecorderInstrument();
						if (!fromSerialize)
						{
							bool hidden;
							var resultFrameTimes = ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.Analog, EnStreamSpecificType.HwAnalog, recorder, devID, out hidden);
						}
					}
				}
			}

			// For MEA2100-family and SCU devices the data acquisition's MEA2100 digital-out stream
			// is wired into the stimulator, and the stimulator's status is relayed back. A null
			// device ID is passed, so ConnectPorts uses the data acquisition's own device ID.
			if (Instruments.IsMea2100Stimulator(instrument))
			{
				var dataAcquisition = this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument;
				if (devID.IsMea21Device() || devID.IsMea21LiteDevice() || devID.IsMea21_256Device() || devID.IsScuDevice())
				{
					bool hidden;
					var resultOutStimulus = ConnectDataProcessingInstruments(dataAcquisition, EnStreamType.Analog, EnStreamSpecificType.HwDigitalOutMea2100, instrument.Item2, null, out hidden);
					(instrument.Item2 as IMea2100Stimulator).EvtStatusChanged += InstrumentControl_EvtStatusChanged;
				}
			}

			// The ME2100 SCU stimulator is wired with its own digital-out stream type, without any
			// device-kind check.
			if (Instruments.IsME2100ScuStimulator(instrument))
			{
				var dataAcquisition = this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument;
				bool hidden;
				var resultOutStimulus = ConnectDataProcessingInstruments(dataAcquisition, EnStreamType.Analog, EnStreamSpecificType.HwDigitalOutMe2100of30, instrument.Item2, null, out hidden);
			}

			// The W2100 stimulator is wired to the data acquisition's HwDigitalOutMea2100 stream,
			// again without a device-kind check.
			if (Instruments.IsW2100Stimulator(instrument))
			{
				var dataAcquisition = this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument;

				bool hidden;
				var resultOutStimulus = ConnectDataProcessingInstruments(dataAcquisition, EnStreamType.Analog, EnStreamSpecificType.HwDigitalOutMea2100, instrument.Item2, null, out hidden);
			}

			// The file-name handler forwards recorder file names to export instruments. The rest
			// mirrors the data-acquisition branch above: that branch covers a recorder that
			// already exists, and this one covers a recorder added after the data acquisition.
			if (instrument.Item2 is IRecorder)
			{
				(instrument.Item2 as IRecorder).EvtFileName += InstrumentControl_EvtFileName;

				if (HasHardwareDataAcquisition())
				{
					var iDevice = GetDataAcquisition() as IDevice;
					var devId = iDevice.GetDeviceID();
					if (devId.IsW2100Device())
					{
						if (!fromSerialize)
						{
							// W2100 digital outs
							bool hidden;
							var resultOutDevStatus = ConnectDataProcessingInstruments(this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument, EnStreamType.Analog, EnStreamSpecificType.HwDigitalOutW2100, instrument.Item2, null, out hidden);
							var resultExtEventChange = ConnectDataProcessingInstruments(this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument, EnStreamType.Framelike, EnStreamSpecificType.ExtEventChange, instrument.Item2, null, out hidden);
						}
					}

					else if (devId.IsTbsiDevice())
					{
						if (!fromSerialize)
						{
							// input events
							bool hidden;
							var resultInputEvents = ConnectDataProcessingInstruments(this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument, EnStreamType.Analog, EnStreamSpecificType.HwAnalog, instrument.Item2, null, out hidden);
						}
					}
				}
			}

			return resultTuple;
		}

		/// <summary>
		/// Passes the stimulators' combined running state to the hardware data acquisition, which
		/// must be registered and implement IHardwareDataAcquisition.
		/// </summary>
		private void InstrumentControl_EvtStatusChanged(StgStatusChangedEventArgs obj)
		{
			(this.instruments.GetHardwareDataAcquisition() as IHardwareDataAcquisition).SetIsStimulatorRunning(
				obj.AtLeastOneStimulatorIsRunning);
		}

		/// <summary>
		/// True when every data-processing instrument reports finished. With no such instruments
		/// the count is 0 == 0, so the result is true.
		/// </summary>
		public bool InstrumentsFinishedInAnalyzerMode()
		{
			var dataProcessings = this.instruments.GetDataProcessingInstruments();

			return dataProcessings.LongCount(procInstr => procInstr.InstrumentFinishedInAnalyzerMode()) == dataProcessings.Count;
		}

		public ISolnenorSuiteInstrument GetHardwareDataAcquisition()
		{
			return this.instruments.GetHardwareDataAcquisition() as ISolnenorSuiteInstrument;
		}

		/// <summary>
		/// The loop body runs at most once, and every path returns, so it acts as an "if the
		/// MEA2100 stimulator implements IMeaSelect" check. For multi-instance the connector index
		/// is the third argument; otherwise the array index is passed in both positions.
		/// </summary>
		private void InstrumentControl_EvtMeaArrayChanged(MeaArrayChangedEventArgs obj)
		{
			var stimulator = this.instruments.GetMea2100Stimulator() as IMeaSelect;
			while (stimulator is IMeaSelect meaSelect)
			{
				if (obj.IsMe2100MultiInstance)
				{
					meaSelect.SetSelectedMeaLayout(obj.Layout, obj.ArrayIndex, obj.ConnectorIndex);
					return;
				}

				meaSelect.SetSelectedMeaArray(obj.Layout, obj.ArrayIndex, obj.ArrayIndex);
				return;
			}
		}

		/// <summary>
		/// For SCU multi-instance devices the connector index comes from the device ID. Otherwise
		/// the selected array index doubles as the connector index.
		/// </summary>
		private void InstrumentControl_EvtMeaLayoutChanged(MeaLayoutChangedEventArgs obj)
		{
			var stimulator = this.instruments.GetMea2100Stimulator() as IMeaSelect;
			while (stimulator is IMeaSelect meaSelect)
			{
				if (obj.DeviceID.IsScuMultiInstance())
				{
					var connectorIndex = obj.DeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
					meaSelect.SetSelectedMeaLayout(obj.Layout, obj.SelectedArrayIndex, connectorIndex);
					return;
				}
				else
				{
					meaSelect.SetSelectedMeaLayout(obj.Layout, obj.SelectedArrayIndex, obj.SelectedArrayIndex);
					return;
				}
			}
		}

		/// <summary>
		/// The three statuses are handled independently. SuspendingProcess suspends every
		/// processor. ResumingProcess wakes the W2100 stimulator through a direct cast.
		/// ResumedState resumes every processor with the timestamp multiplied by 1000, so a
		/// TimeStamp of 3 is passed as 3000.
		/// </summary>
		private void IDataAcq_EvtStatusChanged(DaqStatusChangedEventArgs obj)
		{
			var status = obj.Status;
			if (status == EnDaqStatus.SuspendingProcess)
			{
				foreach (IDataProcessingInstrument procInstr in this.instruments.GetDataProcessingInstruments())
				{
					// suspend
					procInstr.SuspendDataProcessing();
				}
			}

			if (obj.Status == EnDaqStatus.ResumingProcess)
			{
				var w2100 = this.instruments.GetW2100Stimulator();
				if (w2100 != null)
				{
					((IW2100Stimulator)w2100).StartUpAfterSleepMode();
				}
			}

			if (obj.Status == EnDaqStatus.ResumedState)
			{
				foreach (IDataProcessingInstrument procInstr in this.instruments.GetDataProcessingInstruments())
				{
					// resume
					procInstr.ResumeDataProcessing(obj.TimeStamp * 1000);
				}
			}
		}

		/// <summary>
		/// Any disable falls back to Manual. SetExperimentTimer ignores a mode equal to the current
		/// one, so repeated events cause no extra notifications.
		/// </summary>
		private void IExpTimer_EvtTimerEnabled(ExperimentTimerChangedEventArgs obj)
		{
			if (obj.IsEnabled == true)
			{
				this.SetExperimentTimer(obj.ExperimentTimer);
			}
			else
			{
				// if timer was disabled, use manual mode
				this.SetExperimentTimer(EnExperimentTimer.Manual);
			}
		}

		/// <summary>
		/// Every registered instrument that implements IDataExportInstrument gets the recorder's
		/// file name as its export base name. All other instruments are skipped.
		/// </summary>
		private void InstrumentControl_EvtFileName(string fileName)
		{
			foreach (var instrument in this.instruments.InstrumentList)
			{
				var exportInstrument = instrument.Item2 as IDataExportInstrument;
				if (exportInstrument == null)
				{
					continue;
				}

				exportInstrument.SetExportFileNameBase(fileName);
			}
		}

		/// <summary>
		/// Each kind of stimulator present (MEA2100, ME2100 SCU, W2100) receives the tick. Absent
		/// kinds are skipped, and each while-with-break runs at most once.
		/// </summary>
		public void SetDataAcquisitionTickToStimulatorIfNecessary(long dataAcquisitionTick)
		{
			var stimulator = this.instruments.GetMea2100Stimulator() as IMea2100Stimulator;
			while (stimulator is IMea2100Stimulator)
			{
				stimulator.SetDataAcquisitionTick(dataAcquisitionTick);
				break;
			}

			var me2100of30Stimulator = this.instruments.GetME2100ScuStimulator() as IMea2100Stimulator;
			if (me2100of30Stimulator != null)
			{
				me2100of30Stimulator.SetDataAcquisitionTick(dataAcquisitionTick);
			}

			var w2100Stimulator = this.instruments.GetW2100Stimulator() as IW2100Stimulator;
			if (w2100Stimulator != null)
			{
				w2100Stimulator.SetDataAcquisitionTick(dataAcquisitionTick);
			}
		}

		/// <summary>
		/// Only the MEA2100 and W2100 stimulators receive the bit mapping here. The ME2100 SCU
		/// stimulator is not included, unlike in the tick method above.
		/// </summary>
		public void SetDigitalOutSelectionToStimulatorIfNecessary(List<BitInfo> bitInfos)
		{
			var stimulator = this.instruments.GetMea2100Stimulator() as IMea2100Stimulator;
			while (stimulator is IMea2100Stimulator)
			{
				stimulator.SetDigitalOutBitToStimulusID(bitInfos);
				break;
			}

			var w2100Stimulator = this.instruments.GetW2100Stimulator() as IW2100Stimulator;
			if (w2100Stimulator != null)
			{
				w2100Stimulator.SetDigitalOutBitToStimulusID(bitInfos);
			}
		}

		/// <summary>
		/// The loop acts as an if. The cast must succeed whenever a W2100 stimulator is registered.
		/// </summary>
		private void IDaqW2100Stimulator_w2100HeadstageChanged(W2100HeadstageChangedEventArgs obj)
		{
			var w2100Stimulator = this.instruments.GetW2100Stimulator();
			while (w2100Stimulator != null)
			{
				(w2100Stimulator as IW2100Stimulator).SetW2100StgInfos(obj.W2100StgInfo);
				break;
			}
		}


		/// <summary>
		/// Order matters. Connections are removed while the instrument is still registered, because
		/// DisconnectInstruments finds both ends through FindFromID and fails once either is gone.
		/// Then come device cleanup, OnRemove, release of the instance number, unregistering and
		/// clearing the name. A removed hardware data acquisition in DataSource mode switches the
		/// timer back to Manual.
		/// </summary>
		public void RemoveInstrument(ISolnenorSuiteInstrument instrument)
		{
			// Both lists are collected before disconnecting. Each DisconnectInstruments call
			// removes its connection from the registry.
			var availableConnections = this.connections.GetAllForInstrument(instrument.ID);
			var availableSyncConnections = this.connections.GetAllSyncConnectionsForInstrument(instrument.ID);

			foreach (var connection in availableConnections)
			{
				this.DisconnectInstruments(connection);
			}

			foreach (var connection in availableSyncConnections)
			{
				this.DisconnectInstruments(connection);
			}

			var device = instrument as IDevice;
			while (device != null)
			{
				device.HandleRemove();
				break;
			}

			instrument.OnRemove();

			InstanceManager.RemoveInstance(instrument.ID.Guid, instrument.ID.Instance);

			this.instruments.RemoveInstrument(instrument);

			instrument.SetUserDefinedName(String.Empty);

			// Switching to Manual re-enables the recorder's start/stop trigger and allows timers
			// on any remaining hardware data acquisition.
			if (instrument is IHardwareDataAcquisition && this.experimentTimer == EnExperimentTimer.DataSource)
			{
				this.SetExperimentTimer(EnExperimentTimer.Manual);
			}
		}

		#endregion Adding and deleting

		#region Connections

		/// <summary>
		/// Only records an already built connection in the registry. Port-side wiring for restored
		/// connections is done by ConnectDataProcessingInstrumentsFromConnection.
		/// </summary>
		public void AddConnection(Connection conn)
		{
			this.connections.AddExistingConnection(conn);
		}

		public void AddSyncConnection(SyncConnection conn)
		{
			this.connections.AddExistingSyncConnection(conn);
		}

		#endregion Connection

		#region DataAcquisition

		/// <summary>
		/// Starts the data acquisition instrument and all other data processing instruments.
		/// </summary>
		/// <param name="withRecorder">If true recorder instrument will be informed.</param>
		/// <returns>ResultTuple of the process.</returns>
		public ResultTuple StartDataAcquisition(bool withRecorder)
		{
			// EnableRecorder only changes recorderEnabled when a recorder exists. A value set to
			// true by an earlier call stays true even when withRecorder is false.
			if (withRecorder)
			{
				this.EnableRecorder(true);
			}

			// first start all instruments except data acquisition
			foreach (var procInstr in this.instruments.GetDataProcessingInstruments())
			{
				ResultTuple resultTuple;
				if (procInstr is IRecorder)
				{
					var recorder = procInstr as IRecorder;

					// Before it starts, the recorder receives a snapshot of the current
					// experiment: connection version, instrument, connection and sync-connection
					// XML, plus the settings HTML.
					var xDataInstrSettings = new SerializationXmlData(this.GetConnectionsVersion(),
						this.GetInstrumentXmlElements(),
						this.GetConnectionXmlElements(),
						this.GetSyncConnectionXmlElements());
					recorder.SetExperimentXmlString(PersistanceTools.GetXmlStringForExperimentElement(string.Empty, "Recorder generated", xDataInstrSettings));

					recorder.SetInstrumentXmlElements(this.GetInstrumentXmlElements());
					recorder.SetInstrumentSettingsHtml(this.GetInstrumentSettingsHtml());

					var dataAq = this.instruments.GetDataAcquisition();
					// A device source passes its device name and ID, and a replayer passes the
					// literal "Replayer". Any other source leaves the recorder's acquisition info
					// unset.
					if (dataAq is IDevice device)
					{
						recorder.SetDataAcquisitionInfo(device.GetDeviceID().DeviceName,
														device.GetDeviceID(),
														null);
					}
					else if (dataAq is IReplayer)
					{
						// no rerecording infos needed
						recorder.SetDataAcquisitionInfo("Replayer",
														null,
														null);
					}
					// The recorder receives withRecorder as its start flag, while every other
					// processor is started with true.
					resultTuple = procInstr.StartDataProcessing(withRecorder, null);
				}
				else
				{
					resultTuple = procInstr.StartDataProcessing(true, null);
				}

				// The first failure aborts the whole start. Later processors and the data
				// acquisition are not started, and processors already started are not stopped.
				if (!resultTuple.IsOK())
				{
					return resultTuple;
				}
			}

			// While recording is enabled, stimulator user input is locked. StopDataAcquisition
			// unlocks it under the same flag.
			if (recorderEnabled)
			{
				var stimulator = this.instruments.GetMea2100Stimulator();
				while (stimulator != null)
				{
					(stimulator as IMea2100Stimulator).EnableUserInput(false);
					break;
				}

				var me2100of30Stimulator = this.instruments.GetME2100ScuStimulator();
				while (me2100of30Stimulator != null)
				{
					(me2100of30Stimulator as IMea2100Stimulator).EnableUserInput(false);
					break;
				}
			}

			ResultTuple result;
			var dataAcquisition = this.instruments.GetDataAcquisition();
			// Without a data source this returns a failure, even though the processors above have
			// already been started.
			if (dataAcquisition != null)
			{
				// start data acquisition instrument
				result = dataAcquisition.StartDataAcquisition();
			}
			else
			{
				result = ResultTuple.CreateFailTuple("no data source");
			}

			return result;
		}

		/// <summary>
		/// Stops in the reverse order of starting: the source first so no new data arrives, then
		/// the processors, then stimulator input is unlocked. The result is OK whatever the
		/// individual stops did.
		/// </summary>
		public ResultTuple StopDataAcquisition()
		{
			var dataAcquisition = this.instruments.GetDataAcquisition();
			while (dataAcquisition != null)
			{
				dataAcquisition.StopDataAcquisition();
				break;
			}

			// stop data processing at all
			this.StopDataProcessing();

			if (this.recorderEnabled)
			{
				var stimulator = this.instruments.GetMea2100Stimulator();
				while (stimulator != null)
				{
					(stimulator as IMea2100Stimulator).EnableUserInput(true);
					break;
				}

				var me2100of30Stimulator = this.instruments.GetME2100ScuStimulator();
				while (me2100of30Stimulator != null)
				{
					(me2100of30Stimulator as IMea2100Stimulator).EnableUserInput(true);
					break;
				}
			}

			return ResultTuple.CreateOkTuple();
		}

		/// <summary>
		/// Stops the data processing in all instruments.
		/// </summary>
		private void StopDataProcessing()
		{
			foreach (var procInstr in this.instruments.GetDataProcessingInstruments())
			{
				procInstr.StopDataProcessing();
			}
		}

		/// <summary>
		/// An unchanged mode returns early without notifying anything. DataSource turns the
		/// recorder trigger off and leaves the acquisition's timer permission as it was. Manual
		/// turns the trigger on and allows the acquisition timer. DedicatedTimer forbids the
		/// acquisition timer and turns the trigger off.
		/// </summary>
		public void SetExperimentTimer(EnExperimentTimer expTimer)
		{
			if (this.experimentTimer == expTimer)
			{
				return;
			}

			this.experimentTimer = expTimer;

			var recorder = this.instruments.GetRecorder();
			var daq = this.instruments.GetHardwareDataAcquisition();

			switch (this.experimentTimer)
			{
				case EnExperimentTimer.DataSource:
					if (recorder != null)
					{
						recorder.EnableStartStopTrigger(false);
					}
					break;
				case EnExperimentTimer.Manual:
					if (recorder != null)
					{
						recorder.EnableStartStopTrigger(true);
					}
					if (daq != null && daq is IExperimentTimer)
					{
						(daq as IExperimentTimer).AllowTimer(true);
					}
					break;
				case EnExperimentTimer.DedicatedTimer:
					if (daq != null && daq is IExperimentTimer)
					{
						(daq as IExperimentTimer).AllowTimer(false);
					}
					if (recorder != null)
					{
						recorder.EnableStartStopTrigger(false);
					}
					break;
			}
		}

		/// <summary>
		/// Offline counterpart of StartDataAcquisition. It prepares a recorder if one is among the
		/// processors but does not start the processors, then starts the source and records the
		/// outcome in IsDataAcquisitionStarted.
		/// </summary>
		public ResultTuple StartDataAnalysis()
		{
			foreach (var procInstr in this.instruments.GetDataProcessingInstruments())
			{
				if (procInstr is IRecorder)
				{
					this.EnableRecorder(true);

					var recorder = procInstr as IRecorder;

					// Always true here, because the branch was entered through "is IRecorder".
					if (recorder != null)
					{
						var xDataInstrSettings = new SerializationXmlData(this.GetConnectionsVersion(),
							this.GetInstrumentXmlElements(),
							this.GetConnectionXmlElements(),
							this.GetSyncConnectionXmlElements());
						recorder.SetExperimentXmlString(PersistanceTools.GetXmlStringForExperimentElement(string.Empty, "Offline Recorder generated", xDataInstrSettings));

						recorder.SetInstrumentXmlElements(this.GetInstrumentXmlElements());
						recorder.SetInstrumentSettingsHtml(this.GetInstrumentSettingsHtml());
					}

					var dataAq = this.instruments.GetDataAcquisition();
					if (dataAq is IOfflineExplorer)
					{
						// get rerecording info of original file
						var offlineExplorer = dataAq as IOfflineExplorer;
						// Re-recorded data keeps the original file's device name, device ID and
						// re-recording infos, rather than describing the offline explorer itself.
						recorder.SetDataAcquisitionInfo(offlineExplorer.GetOriginalDeviceID().DeviceName,
														offlineExplorer.GetOriginalDeviceID(),
														offlineExplorer.ReRecordingInfos);

						// need to set original file name for the new recording of sweeps
						recorder.SetOriginalFileName(offlineExplorer.GetOriginalFileName());
					}
					else if (dataAq is IReplayer)
					{
						// no rerecording infos needed
						recorder.SetDataAcquisitionInfo("Replayer",
														null,
														null);
					}
				}
			}

			ResultTuple result;
			var instrument = this.instruments.GetDataAcquisition();
			if (instrument != null)
			{
				result = instrument.StartDataAcquisition();
				this.IsDataAcquisitionStarted = result.IsOK();
			}
			else
			{
				result = ResultTuple.CreateFailTuple("no data source");
			}

			return result;
		}

		public bool HasDataAcquisitionOrReplayer()
		{
			return this.instruments.GetDataAcquisition() != null;
		}

		public bool HasHardwareDataAcquisition()
		{
			return this.instruments.GetHardwareDataAcquisition() != null;
		}

		public bool HasExplorer()
		{
			return this.instruments.GetExplorer() != null;
		}

		public IOfflineExplorer GetExplorer()
		{
			return this.instruments.GetExplorer();
		}

		/// <summary>
		/// The MEA2100 stimulator takes precedence over the W2100 one. The ME2100 SCU stimulator is
		/// not considered here; GetMe2100ScuStimulator covers it.
		/// </summary>
		public IStimulator GetStimulator()
		{
			var mea2100Stimulator = this.instruments.GetMea2100Stimulator();
			while (mea2100Stimulator != null)
			{
				return mea2100Stimulator as IStimulator;
			}

			var w2100Stimulator = this.instruments.GetW2100Stimulator();
			while (w2100Stimulator != null)
			{
				return w2100Stimulator as IStimulator;
			}

			return null;
		}

		public IStimulator GetMe2100ScuStimulator()
		{
			var mea2100of30Stimulator = this.instruments.GetME2100ScuStimulator();
			while (mea2100of30Stimulator != null)
			{
				return mea2100of30Stimulator as IStimulator;
			}
			return null;
		}

		/// <summary>
		/// True when a registered ME2100 SCU stimulator exists and casts to IStimulator.
		/// </summary>
		public bool HasMe2100ScuStimulator()
		{
			return GetMe2100ScuStimulator() != null;
		}

		public bool HasReplayer()
		{
			return this.instruments.GetReplayer() != null;
		}

		#endregion Data Acquisition

		#region Recorder

		/// <summary>
		/// With no recorder registered, neither recorderEnabled nor anything else changes.
		/// </summary>
		public void EnableRecorder(bool enabled)
		{
			var recorder = this.instruments.GetRecorder();
			while (recorder != null)
			{
				this.recorderEnabled = enabled;
				recorder.EnableRecorder(enabled);
				break;
			}
		}

		/// <summary>
		/// Locks MEA2100 stimulator input before starting the recorder. It returns OK when there is
		/// no recorder, and otherwise returns the recorder's HandleStart result.
		/// </summary>
		public ResultTuple StartRecorderButtonPressed()
		{
			var handleUserInput = false;
			this.HandleEnableInstrumentsWhenRecording(handleUserInput);

			var result = ResultTuple.CreateOkTuple();
			var recorder = this.instruments.GetRecorder();
			while (recorder != null)
			{
				result = recorder.HandleStart(true);
				break;
			}
			return result;
		}

		public void HandleEnableInstrumentsWhenRecording(bool enable)
		{
			var stimulator = this.instruments.GetMea2100Stimulator();
			while (stimulator != null)
			{
				(stimulator as IMea2100Stimulator).EnableUserInput(enable);
				break;
			}
		}

		/// <summary>
		/// Stops the recorder, then unlocks MEA2100 stimulator input. HandleStop's outcome is not
		/// inspected, so the result is always OK.
		/// </summary>
		public ResultTuple StopRecorderButtonPressed()
		{
			var recorder = this.instruments.GetRecorder();
			while (recorder != null)
			{
				(recorder as IRecorder).HandleStop(true);
				break;
			}

			var handleUserInput = true;
			this.HandleEnableInstrumentsWhenRecording(handleUserInput);

			return ResultTuple.CreateOkTuple();
		}

		public void SetRecorderTimeFromStandyMode()
		{
			var recorder = this.instruments.GetRecorder();
			while (recorder != null)
			{
				(recorder as IRecorder).SetRecorderTimeFromStandyMode();
				break;
			}
		}

		public bool HasRecorder()
		{
			return this.instruments.GetRecorder() != null;
		}

		#endregion Recorder

		public void ThemeChanged(Theme oldTheme, Theme newTheme)
		{
			this.instruments.InstrumentList.ForEach(instrument => instrument.Item2.ThemeChanged(oldTheme, newTheme));
		}

		public List<Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>> GetInstruments()
		{
			return this.instruments.InstrumentList;
		}
		public List<Connection> GetConnections()
		{
			return this.connections.ConnectionList;
		}

		public List<SyncConnection> GetSyncConnections()
		{
			return this.connections.SyncConnectionList;
		}
		/// <summary>
		/// Links a data output of the given stream type to the input instrument's trigger port.
		/// Trigger links are never hidden. A null device ID makes ConnectPorts use the data
		/// acquisition's device ID.
		/// </summary>
		public ResultTuple ConnectTriggerInstruments(ISolnenorSuiteInstrument outInstrument, EnStreamType streamType, ISolnenorSuiteInstrument inInstrument, out bool connectionIsHidden)
		{
			var dataOut = outInstrument.Ports.GetDataOutPort(streamType);
			var triggerIn = inInstrument.Ports.GetTriggerInPort();
			connectionIsHidden = false;  // normally triggers are not hidden

			return this.ConnectPorts(outInstrument, dataOut, inInstrument, triggerIn, null, connectionIsHidden);
		}

		/// <summary>
		/// Returns the ConnectPorts result and reports through connectionIsHidden whether the link
		/// is one of the automatic, hidden kinds.
		/// </summary>
		public ResultTuple ConnectDataProcessingInstruments(ISolnenorSuiteInstrument outInstrument, EnStreamType streamType, EnStreamSpecificType streamSpecificType, ISolnenorSuiteInstrument inInstrument, DeviceID devID, out bool connectionIsHidden)
		{
			DataOutPort dataOut;
			InputPort dataIn;

			// Because && binds tighter than ||, this reads: (Framelike and ExtEventChange) or
			// Analog or HwDigitalIn or HwDigitalOut. These use specific-type ports, and the input
			// falls back to the generic port of the stream type when no specific port exists.
			if (streamType == EnStreamType.Framelike && streamSpecificType == EnStreamSpecificType.ExtEventChange || streamType == EnStreamType.Analog ||
				streamSpecificType == EnStreamSpecificType.HwDigitalIn || streamSpecificType == EnStreamSpecificType.HwDigitalOut)
			{
				dataOut = outInstrument.Ports.GetDataOutPort(streamType, streamSpecificType);
				dataIn = inInstrument.Ports.GetDataInPort(streamType, streamSpecificType) ?? inInstrument.Ports.GetDataInPort(streamType);
			}
			else
			{
				dataOut = outInstrument.Ports.GetDataOutPort(streamType);
				dataIn = inInstrument.Ports.GetDataInPort(streamType);
			}

			// Hidden when the link is Framelike ExtEventChange, or Analog with one of the three
			// hardware digital-out types, or HwAnalog on any stream type. For example, Analog with
			// HwDigitalOutW2100 is hidden, while Analog with HwDigitalIn is visible.
			connectionIsHidden = streamType == EnStreamType.Framelike && streamSpecificType == EnStreamSpecificType.ExtEventChange ||
								 streamType == EnStreamType.Analog && (streamSpecificType == EnStreamSpecificType.HwDigitalOutMea2100 || streamSpecificType == EnStreamSpecificType.HwDigitalOutMe2100of30 ||
								 streamSpecificType == EnStreamSpecificType.HwDigitalOutW2100) || streamSpecificType == EnStreamSpecificType.HwAnalog;

			return this.ConnectPorts(outInstrument, dataOut, inInstrument, dataIn, devID, connectionIsHidden);
		}

		/// <summary>
		/// Succeeds only if the out instrument has a sync output and the in instrument has a sync
		/// input. Otherwise it fails without touching the registry.
		/// </summary>
		public ResultTuple ConnectSyncInstruments(ISolnenorSuiteInstrument outInstrument, SyncPort.EnSyncPortType syncPortType, ISolnenorSuiteInstrument inInstrument, out bool connectionIsHidden)
		{
			var syncOut = outInstrument.SyncPorts.GetSyncOutPort();
			var syncIn = inInstrument.SyncPorts.GetSyncInPort();

			connectionIsHidden = false;

			if (syncOut != null && syncIn != null)
			{
				return this.ConnectSyncPorts(outInstrument, syncOut, inInstrument, syncIn, connectionIsHidden);
			}

			return ResultTuple.CreateFailTuple("Direction of connection not allowed");
		}

		/// <summary>
		/// The connection is recorded before the input port is told, and false marks it as a new
		/// link. The restore path passes true instead.
		/// </summary>
		private ResultTuple ConnectSyncPorts(ISolnenorSuiteInstrument outInstrument, SyncPort syncOut, ISolnenorSuiteInstrument inInstrument, SyncPort syncIn, bool connectionIsHidden)
		{
			var result = syncIn.CanConnectToSyncOutPort(syncOut);
			if (result.IsOK())
			{
				this.connections.AddSyncPortConnection(outInstrument, syncOut, inInstrument, syncIn, connectionIsHidden);
				syncIn.HandleConnectToOutPort(inInstrument, syncOut, false);
			}

			return result;
		}

		/// <summary>
		/// Refuses any link that LoopDetected reports before checking port compatibility. On
		/// success it stamps the device ID into the output stream settings, records the connection
		/// and then notifies the input port, which receives the same device ID.
		/// </summary>
		private ResultTuple ConnectPorts(ISolnenorSuiteInstrument outInstrument, DataOutPort dataOut, ISolnenorSuiteInstrument inInstrument, InputPort dataIn, DeviceID devID, bool connectionIsHidden)
		{
			if (this.connections.LoopDetected(outInstrument, inInstrument))
			{
				return ResultTuple.CreateFailTuple("A loop in the connections is not allowed");
			}

			var result = dataIn.CanConnectToOutPort(dataOut);
			if (result.IsOK())
			{
				var devIDvalue = devID ?? this.GetDataAcquisitionDeviceID();
				dataOut.OutPortStreamSettings.DeviceID = devIDvalue;
				this.connections.AddConnection(outInstrument, dataOut, inInstrument, dataIn, connectionIsHidden);

				dataIn.HandleConnectToOutPort(inInstrument, dataOut, false, devIDvalue);

				// A SweepExplorer feeding an OfflineSweepAnalyzer also gets their sync ports
				// linked implicitly. That sync link is not added to the sync-connection registry
				// here.
				if (outInstrument.ID.UniqueName.Equals("SweepExplorer") && inInstrument.ID.UniqueName.Equals("OfflineSweepAnalyzer"))
				{
					var outSyncPort = outInstrument.SyncPorts.GetSyncOutPort();
					var inSyncPort = inInstrument.SyncPorts.GetSyncInPort();

					inSyncPort.HandleConnectToOutPort(inInstrument, outSyncPort, true);
				}
			}

			return result;
		}

		public int GetNumberOfConnections()
		{
			return this.connections.GetNumberOfConnections();
		}

		/// <summary>
		/// Rebuilds port wiring for a saved connection by resolving both instruments by ID. The
		/// output port is matched by stream and specific type; the input port is the trigger port
		/// or the generic data port of the stream type. It does not add the connection to the
		/// registry itself.
		/// </summary>
		public ResultTuple ConnectDataProcessingInstrumentsFromConnection(Connection connection)
		{
			ResultTuple result;
			var outInstr = this.instruments.FindFromID(connection.OutInstrument);
			if (outInstr != null)
			{
				var inInstr = this.instruments.FindFromID(connection.InInstrument);
				if (inInstr != null)
				{
					var dataOut = outInstr.Ports.GetDataOutPort(connection.OutPortID.StreamType, connection.OutPortID.StreamSpecificType);
					if (dataOut != null)
					{
						InputPort dataIn;
						if (connection.InPortID.PortType == Port.EnPortType.Trigger)
						{
							dataIn = inInstr.Ports.GetTriggerInPort();
						}
						else
						{
							dataIn = inInstr.Ports.GetDataInPort(connection.InPortID.StreamType);
						}

						// The connection's IDs are replaced with those of the live objects before
						// the compatibility check, so they are refreshed even if the check then
						// fails.
						connection.InitializeFromSerialization(outInstr.ID, dataOut.ID, inInstr.ID, dataIn.ID, connection.IsHidden);

						result = dataIn.CanConnectToOutPort(dataOut);
						if (result.IsOK())
						{
							// true tells the input port that this is a restored link. The data
							// acquisition's device ID is passed along, and it may be null.
							dataIn.HandleConnectToOutPort(inInstr, dataOut, true, this.GetDataAcquisitionDeviceID());
						}
					}
					else
					{
						result = ResultTuple.CreateFailTuple("Wrong type for port stream");
					}
				}
				else
				{
					result = ResultTuple.CreateFailTuple("Could not find instrument");
				}
			}
			else
			{
				result = ResultTuple.CreateFailTuple("Could not find instrument");
			}
			return result;
		}


		/// <summary>
		/// Unlike the data path, no compatibility check is made. The result is OK whenever both
		/// instruments are found.
		/// </summary>
		public ResultTuple ConnectSyncInstrumentsFromConnection(SyncConnection connection)
		{
			ResultTuple result;
			var outInstr = this.instruments.FindFromID(connection.OutInstrument);
			if (outInstr != null)
			{
				var inInstr = this.instruments.FindFromID(connection.InInstrument);
				if (inInstr != null)
				{
					var syncOut = outInstr.SyncPorts.GetSyncOutPort();
					var syncIn = inInstr.SyncPorts.GetSyncInPort();

					syncIn.HandleConnectToOutPort(inInstr, syncOut, true);
					result = ResultTuple.CreateOkTuple();
				}
				else
				{
					result = ResultTuple.CreateFailTuple("Could not find instrument");
				}
			}
			else
			{
				result = ResultTuple.CreateFailTuple("Could not find instrument");
			}
			return result;
		}

		/// <summary>
		/// Null when no data acquisition is registered or when it does not implement IDevice.
		/// </summary>
		private DeviceID GetDataAcquisitionDeviceID()
		{
			return (this.instruments.GetDataAcquisition() as IDevice)?.GetDeviceID();
		}

		/// <summary>
		/// The connection must be in the registry and both ends must resolve. The input side is
		/// detached by out-port ID, then the output port and then the registry entry. A missing
		/// output port is only traced and still yields OK, leaving the connection registered.
		/// </summary>
		public ResultTuple DisconnectInstruments(Connection connection)
		{
			ResultTuple result;
			var outInstr = this.instruments.FindFromID(connection.OutInstrument);
			if (outInstr != null)
			{
				var inInstr = this.instruments.FindFromID(connection.InInstrument);
				if (inInstr != null && this.connections.ConnectionList.Contains(connection))
				{
					var dataOut = outInstr.Ports.GetDataOutPort(connection.OutPortID.StreamType, connection.OutPortID.StreamSpecificType);
					if (dataOut != null)
					{
						InputPort dataIn;

						if (connection.InPortID.PortType == Port.EnPortType.Trigger)
						{
							dataIn = inInstr.Ports.GetTriggerInPort();
						}
						else
						{
							dataIn = inInstr.Ports.GetDataInPort(connection.InPortID.StreamType);
						}

						dataIn.HandleDisconnectFromOutPort(connection.OutPortID);
						dataOut.RemoveOutgoingConnection();
						this.connections.RemoveConnection(connection);
					}
					else
					{
						Trace.TraceInformation("DisconnectInstruments did not remove connection because the outport was null");
					}
					result = ResultTuple.CreateOkTuple();
				}
				else
				{
					Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
					result = ResultTuple.CreateFailTuple("Could not find instrument");
				}
			}
			else
			{
				Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
				result = ResultTuple.CreateFailTuple("Could not find instrument");
			}
			return result;
		}

		/// <summary>
		/// Same sequence as the data overload, but using the single sync output and input of each
		/// instrument.
		/// </summary>
		public ResultTuple DisconnectInstruments(SyncConnection connection)
		{
			ResultTuple result;
			var outInstr = this.instruments.FindFromID(connection.OutInstrument);
			if (outInstr != null)
			{
				var inInstr = this.instruments.FindFromID(connection.InInstrument);
				if (inInstr != null && this.connections.SyncConnectionList.Contains(connection))
				{
					var syncOut = outInstr.SyncPorts.GetSyncOutPort();
					if (syncOut != null)
					{
						var syncIn = inInstr.SyncPorts.GetSyncInPort();

						syncIn.HandleDisconnectFromOutPort(connection.OutSyncPortID);
						syncOut.RemoveOutgoingConnection();
						this.connections.RemoveSyncConnection(connection);
					}
					else
					{
						Trace.TraceInformation("DisconnectInstruments did not remove connection because the outport was null");
					}
					result = ResultTuple.CreateOkTuple();
				}
				else
				{
					Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
					result = ResultTuple.CreateFailTuple("Could not find instrument");
				}
			}
			else
			{
				Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
				result = ResultTuple.CreateFailTuple("Could not find instrument");
			}
			return result;
		}

		public int GetNumberOfInstruments()
		{
			return this.instruments.InstrumentList.Count;
		}

		public List<XElement> GetInstrumentXmlElements()
		{
			return this.instruments.GetInstrumentXmlElements();
		}

		public List<XElement> GetConnectionXmlElements()
		{
			return this.connections.GetConnectionXmlElements();
		}

		public List<XElement> GetSyncConnectionXmlElements()
		{
			return this.connections.GetSyncConnectionXmlElements();
		}

		public List<string> GetInstrumentSettingsHtml()
		{
			return this.instruments.GetInstrumentSettingsHtml();
		}

		public int GetConnectionsVersion() => this.connections.Version;

		/// <summary>
		/// Starts every processor with the given event args. The individual results are ignored.
		/// </summary>
		public void StartDataProcessing(StartDataProcessingEventArgs args)
		{
			foreach (var procInstr in this.instruments.GetDataProcessingInstruments())
			{
				procInstr.StartDataProcessing(true, args);
			}
		}

		/// <summary>
		/// Scans the instruments in list order and returns the first one whose metadata category
		/// string matches DataSource.
		/// </summary>
		public ISolnenorSuiteInstrument GetDataAcquisition()
		{
			foreach (var instrumentInfo in this.instruments.InstrumentList)
			{
				if (instrumentInfo.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataSource))
				{
					return instrumentInfo.Item2;
				}
			}

			return null;
		}

		public ISolnenorSuiteInstrument GetReplayer()
		{
			foreach (var instrumentInfo in this.instruments.InstrumentList)
			{
				if (instrumentInfo.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Replayer))
				{
					return instrumentInfo.Item2;
				}
			}

			return null;
		}

		/// <summary>
		/// Collects the connections whose output port belongs to the first instrument in the
		/// Replayer category.
		/// </summary>
		public List<Connection> GetReplayerConnections()
		{
			var replayerConnections = new List<Connection>();
			var replayer = this.GetReplayer();
			foreach (var connection in this.connections.ConnectionList)
			{
				if (connection.OutPortID.ParentInstrument == replayer)
				{
					replayerConnections.Add(connection);
				}
			}

			return replayerConnections;
		}

		/// <summary>
		/// Uses the Source category, which is a different category from the DataSource one used by
		/// GetDataAcquisition.
		/// </summary>
		public ISolnenorSuiteInstrument GetDataSource()
		{
			foreach (var instrumentInfo in this.instruments.InstrumentList)
			{
				if (instrumentInfo.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Source))
				{
					return instrumentInfo.Item2;
				}
			}

			return null;
		}

		public List<Connection> GetDataSourceConnections()
		{
			var connectionsFound = new List<Connection>();

			var dataSource = this.GetDataSource();
			foreach (var connection in this.connections.ConnectionList)
			{
				if (connection.OutPortID.ParentInstrument == dataSource)
				{
					connectionsFound.Add(connection);
				}
			}

			return connectionsFound;
		}

		/// <summary>
		/// Narrows the Source-category connections to those whose output stream type equals
		/// streamType.
		/// </summary>
		public List<Connection> GetDataSourceConnections(EnStreamType streamType)
		{
			var connection = new List<Connection>();
			foreach (var conn in this.GetDataSourceConnections())
			{
				if (conn.OutPortID.StreamType == streamType)
				{
					connection.Add(conn);
				}
			}

			return connection;
		}

		public void RecorderDataFilePathChanged(string pathToRecorderDataFiles)
		{
			var recorder = this.instruments.GetRecorder();
			while (recorder != null)
			{
				recorder.SetDataPath(pathToRecorderDataFiles);
				break;
			}
		}

		public void ReplayerDataFilePathChanged(string pathToReplayerDataFiles)
		{
			var replayer = this.instruments.GetReplayer() as IReplayer;
			while (replayer != null)
			{
				replayer.SetDataPath(pathToReplayerDataFiles);
				break;
			}
		}

		/// <summary>
		/// Every registered instrument that implements IDataExportInstrument gets the new path, and
		/// all other instruments are skipped.
		/// </summary>
		public void DataExportInstrumentFilePathChanged(string pathToExportFiles)
		{
			foreach (var instrument in this.instruments.InstrumentList)
			{
				var exportInstrument = instrument.Item2 as IDataExportInstrument;
				while (exportInstrument != null)
				{
					exportInstrument.SetExportDataPath(pathToExportFiles);
					break;
				}
			}
		}

		/// <summary>
		/// Only drops the registry entry. Unlike DisconnectInstruments, neither port is detached.
		/// </summary>
		public void DeleteConnection(Connection connection)
		{
			this.connections.RemoveConnection(connection);
		}

		/// <summary>
		/// Does nothing when no recorder is registered.
		/// </summary>
		public void OverrideRecorderFileName(bool enableOverride, string fileName)
		{
			this.instruments.GetRecorder()?.OverrideFileNameCreation(enableOverride, fileName);
		}

		/// <summary>
		/// Passes the path to the stimulus files to all stimulators.
		/// </summary>
		/// <param name="appSettingsPathToStimulusFiles"></param>
		public void StimulusFilePathChanged(string appSettingsPathToStimulusFiles)
		{
			// Each of the three stimulator kinds that is present receives the path. Absent kinds
			// are skipped.
			var stimulator = this.instruments.GetMea2100Stimulator() as IMea2100Stimulator;
			while (stimulator is IMea2100Stimulator)
			{
				stimulator.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
				break;
			}

			var me2100of30Stimulator = this.instruments.GetME2100ScuStimulator() as IMea2100Stimulator;
			while (me2100of30Stimulator != null)
			{
				me2100of30Stimulator.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
				break;
			}

			var w2100Stimulator = this.instruments.GetW2100Stimulator() as IW2100Stimulator;
			while (w2100Stimulator != null)
			{
				w2100Stimulator.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
				break;
			}
		}
	}
}
