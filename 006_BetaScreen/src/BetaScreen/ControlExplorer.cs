using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Accessories;

using Xceed.Wpf;

using SciChart.Charting.Model.DataSeries;

using Branelor.DataStream;
using Branelor.MeaConfigurations;

namespace BetaScreen
{
	using BetaScreen.Analysis;


	/// <summary>
	/// Defines a control.
	/// </summary>
	public class ControlExplorer : ControlBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ControlExplorer"/> class.
		/// </summary>
		/// <param name="id">
		/// The unique Control Id.
		/// </param>
		public ControlExplorer(int id)
			: base(id)
		{
		    // The DAC log gets its own settings instance, while the file log shares this control's
		    // Settings.
		    _ExperimentLogFromDAC = new ExperimentLog(new SettingsExperiment(-1), true, null);
		    _ExperimentLogFromFile = new ExperimentLog(Settings, true, null);

			_DefaultROIs = new List<Interval>();
		}

		#region Events

		/// <summary>
		/// Occurs when the default ROI list is updated.
		/// </summary>
		public event Action<List<Interval>> EvtROIs;

		#endregion Events

 
		/// <summary>
		/// Gets the experiment log from file.
		/// </summary>
		/// <value>
		/// The experiment log from file.
		/// </value>
		public ExperimentLog ExperimentLogFromFile
		{
			get { return _ExperimentLogFromFile; }
		}

		/// <summary>
		/// Updates the electrode information in the log
		/// </summary>
		protected override void UpdateElectrodeInfo()
		{
			// Clearing first keeps electrodes removed from Electrodes out of the log.
			ExperimentLogFromFile.HardwareInfo.HeadstageInfo.Electrodes.Clear();
			foreach (KeyValuePair<int, MeaElectrode> electrode in Electrodes)
			{
				ExperimentLogFromFile.HardwareInfo.HeadstageInfo.Electrodes.Add(electrode.Key, electrode.Value);
			}
		}

		/// <summary>
		/// Updates the experiment.
		/// </summary>
		/// <param name="args">
		/// The <see cref="EventBundlesFromFileEventArgs"/> instance containing the event data.
		/// </param>
		public void UpdateExperimentData(EventBundlesFromFileEventArgs args)
		{
			if (args != null)
			{
				//Only update and read the log if it has changed
				if (ExperimentLogFromFile.GUID != args.FileGuid)
				{
					// Reset first so cycles and markers from the previous file do not mix with the
					// ones added below.
					ExperimentLogFromFile.Reset();

					ExperimentLogFromFile.ScanAndReadIfFound(Path.GetDirectoryName(args.FilePath), args.FileGuid);

					//Extract cycles from the info
					foreach (KeyValuePair<int, InfoCycle> cycle in ExtractExperimentCycles(args))
					{
						ExperimentLogFromFile.ExperimentCycles.Add(cycle.Key, cycle.Value);
					}
					//Extract markers from the info
					foreach (KeyValuePair<int, long> marker in ExtractMarkerTimingMicroSecs(args))
					{
						int index = marker.Key;
						long timeStampUs = marker.Value;
						// Stream markers are matched to log markers by position, and only markers
						// already read from the log get a time stamp. Extra stream markers are
						// dropped.
						if(ExperimentLogFromFile.Markers.ContainsKey(index))
						{
							ExperimentLogFromFile.Markers[index].SetExplorerTimeStamp(timeStampUs);
						}
					}

					// Clearing the flag forces UpdateDefaultROIs to rebuild and notify
					// subscribers.
					_DefaultROIsValid = false;
					UpdateDefaultROIs();
				}
			}
			else
			{
				// A null argument empties the ROIs and the log but raises no EvtROIs.
				_DefaultROIs.Clear();
				ExperimentLogFromFile.Reset();
			}
		}


		/// <summary>
		/// Updates the default ROIs.
		/// </summary>
		public void UpdateDefaultROIs()
		{
			if (_DefaultROIsValid == false)
			{
				_DefaultROIs.Clear();
				// The cast truncates any fraction of a microsecond.
				long durationMicroSecs = (long)(ExperimentLogFromFile.Duration.TotalSeconds * 1e6);
				_DefaultROIs.AddRange(ExtractDefaultROIs(Settings.Analysis.Statistics.DefaultRoiSize, ExperimentLogFromFile.Markers, durationMicroSecs, Settings.Analysis.SpikeDetector.Tick));
				// A local copy keeps the null check and the call on the same delegate. Handlers
				// receive the live list, not a copy.
				Action<List<Interval>> action = EvtROIs;
				if (action != null)
				{
					action(_DefaultROIs);
				}
			}
		}

		/// <summary>
		/// Extracts the marker timing in mu sec from the given experiment.
		/// </summary>
		/// <param name="e">The EventBundlesFromFileEventArgs.</param>
		/// <returns>
		/// The dictionary of markers.
		/// </returns>
		private Dictionary<int, long> ExtractMarkerTimingMicroSecs(EventBundlesFromFileEventArgs e)
		{
			Dictionary<int, long> Markers = new Dictionary<int, long>();

			// Recordings with other than one headstage yield no markers.
			int headstageCount = e.Events.Count;

			//This is only valid for single headstage recordings
			if (headstageCount == 1)
			{
				//Get number of flags to distinguish between different kinds of flags
				int numberOfFlags = e.Events[0].StreamInfo.Entities.Count;

				//Collect all the log entries
				foreach (KeyValuePair<int, List<DataEvent<int>>> info in e.Events[0].Events)
				{
					foreach (DataEvent<int> entry in info.Value)
					{
						//Only consider flags that correspond to markers
						if (EventDefinitions.GetEventType(entry.EventID, numberOfFlags) == EventDefinitions.enExperimentEvent.Marker)
						{
							// Keys are assigned in encounter order across the event groups, and
							// the time stamps are not sorted.
							Markers.Add(Markers.Count, entry.TimeStamp);
						}
					}
				}
			}
			return Markers;
		}


		/// <summary>
		/// Extracts the the experiment cycles from the given experiment.
		/// </summary>
		/// <param name="e">The EventBundlesFromFileEventArgs.</param>
		/// <returns>
		/// The dictionary of cycles.
		/// </returns>
		private Dictionary<int, InfoCycle> ExtractExperimentCycles(EventBundlesFromFileEventArgs e)
		{
			Dictionary<int, InfoCycle> Cycles = new Dictionary<int, InfoCycle>();

			int headstageCount = e.Events.Count;
			//This is only valid for single headstage recordings
			if (headstageCount == 1)
			{
				//Collect time stamps for all event types
				Dictionary<EventDefinitions.enExperimentEvent, List<long>> Dict = new Dictionary<EventDefinitions.enExperimentEvent, List<long>>();
				foreach (EventDefinitions.enExperimentEvent EventType in Enum.GetValues(typeof(EventDefinitions.enExperimentEvent)))
				{
					// Every enum value gets a list up front so the Dict[eventType] lookups below
					// never miss a key.
					Dict.Add(EventType, new List<long>());
				}
				//Collect all the log entries
				foreach (KeyValuePair<int, List<DataEvent<int>>> info in e.Events[0].Events)
				{
					int numberOfFlags = e.Events[0].StreamInfo.Entities.Count;
					foreach (DataEvent<int> entry in info.Value)
					{
						EventDefinitions.enExperimentEvent eventType = EventDefinitions.GetEventType(entry.EventID, numberOfFlags);
						Dict[eventType].Add(entry.TimeStamp);
					}
				}
				//Be sure all entries are in ascending time order
				foreach (List<long> TimStp in Dict.Values)
				{
					// Each event type's times are sorted separately, so the nth start pairs with
					// the nth stop by time, not by the order they were logged.
					TimStp.Sort();
				}
				//Get boundaries for cycles - Fill all boundaries or none in case of an error
				if ((Dict[EventDefinitions.enExperimentEvent.ExperimentStart].Count == 1) &&
					(Dict[EventDefinitions.enExperimentEvent.ExperimentStop].Count == 1) &&
					(Dict[EventDefinitions.enExperimentEvent.CycleStart].Count == Dict[EventDefinitions.enExperimentEvent.CycleStop].Count) &&
					(Dict[EventDefinitions.enExperimentEvent.ApplyStart].Count == Dict[EventDefinitions.enExperimentEvent.ApplyStop].Count) &&
					(Dict[EventDefinitions.enExperimentEvent.WashInStart].Count == Dict[EventDefinitions.enExperimentEvent.WashInStop].Count) &&
					(Dict[EventDefinitions.enExperimentEvent.MeasurementStart].Count == Dict[EventDefinitions.enExperimentEvent.MeasurementStop].Count))
				{
					//Only one experiment per file is supported here, so we can use a constant index
					for (int indexExperiment = 0; indexExperiment < Dict[EventDefinitions.enExperimentEvent.ExperimentStart].Count; indexExperiment++)
					{
						// Cycle indices follow start-time order. A phase is attached only when its
						// start count reaches this cycle, so later cycles may lack some phases.
						for (int indexCycle = 0; indexCycle < Dict[EventDefinitions.enExperimentEvent.CycleStart].Count; indexCycle++)
						{
							//Create a cycle
							InfoCycle infoCycle = new InfoCycle(indexCycle);

							//Add apply phase if available
							if (indexCycle < Dict[EventDefinitions.enExperimentEvent.ApplyStart].Count)
							{
								infoCycle.StartPhase(InfoPhase.enPhase.ApplyCompound, Dict[EventDefinitions.enExperimentEvent.ApplyStart][indexCycle]);
								infoCycle.FinishPhase(InfoPhase.enPhase.ApplyCompound, Dict[EventDefinitions.enExperimentEvent.ApplyStop][indexCycle]);
							}
							//Add wash in phase if available
							if (indexCycle < Dict[EventDefinitions.enExperimentEvent.WashInStart].Count)
							{
								infoCycle.StartPhase(InfoPhase.enPhase.WashIn, Dict[EventDefinitions.enExperimentEvent.WashInStart][indexCycle]);
								infoCycle.FinishPhase(InfoPhase.enPhase.WashIn, Dict[EventDefinitions.enExperimentEvent.WashInStop][indexCycle]);
							}
							//Add measurement phas if available
							if (indexCycle < Dict[EventDefinitions.enExperimentEvent.MeasurementStart].Count)
							{
								infoCycle.StartPhase(InfoPhase.enPhase.Measurement, Dict[EventDefinitions.enExperimentEvent.MeasurementStart][indexCycle]);
								infoCycle.FinishPhase(InfoPhase.enPhase.Measurement, Dict[EventDefinitions.enExperimentEvent.MeasurementStop][indexCycle]);
							}
							Cycles.Add(infoCycle.Index, infoCycle);
						}
					}
				}
			}
			return Cycles;
		}

		/// <summary>
		/// Extracts default ROIs to be used for correlation analysis
		/// </summary>
		/// <param name="RoiDurationMicroSecs">Duration of the interval to use [mu sec]</param>
		/// <param name="Markers">Location of the markers as provided by the MeaCube [mu sec]</param>
		/// <param name="DurationMicroSecs">Duration of the recording [mu sec]</param>
		/// <param name="MarkerOffsetMicroSecs">Offset of the MEA timing markers [mu sec]</param>
		/// <returns>The so determined list of default ROIs.</returns>
		private List<Interval> ExtractDefaultROIs(long RoiDurationMicroSecs, Dictionary<int, PropertyMarker> Markers, long DurationMicroSecs, long MarkerOffsetMicroSecs)
		{
			List<Interval> RoiList = new List<Interval>();
			//Collect times from all the markers
			List<long> MarkerTimesMicroSecs = new List<long>();
			foreach (PropertyMarker Marker in Markers.Values)
			{
				// Markers sharing a DACQ time stamp produce a single ROI boundary, not one per
				// marker.
				if (MarkerTimesMicroSecs.Contains(Marker.TimeStampDacq) == false)
				{
					MarkerTimesMicroSecs.Add(Marker.TimeStampDacq);
				}
			}
			//Sort them
			MarkerTimesMicroSecs.Sort();
			//Check if anything is to do
			if (MarkerTimesMicroSecs.Count > 0)
			{
				// With no marker times the method returns an empty list, so no tail ROI is added
				// either.
				long TimeMicrosecsPrevious = 0;
				//Between the marker fill up gaps that are larger then one RoiDurationMicroSecs
				foreach (long TimeMicrosecsCurrent in MarkerTimesMicroSecs)
				{
					//Correct for the offset of the MeaCube marker
					long TimeMicrosecs = TimeMicrosecsCurrent - MarkerOffsetMicroSecs;
					// A marker closer than one ROI length to the previous one yields the whole gap
					// as its ROI; a gap of zero or less yields none. Example with a zero offset,
					// an ROI length of 10, markers at 30 and 35 and a duration of 60: the ROIs are
					// [20,30], [30,35], then [50,60] from the tail.
					if ((TimeMicrosecs - TimeMicrosecsPrevious) >= RoiDurationMicroSecs)
					{
						RoiList.Add(new Interval(RoiList.Count) { From = TimeMicrosecs - RoiDurationMicroSecs, To = TimeMicrosecs });
					}
					else if ((TimeMicrosecs - TimeMicrosecsPrevious) > 0)
					{
						RoiList.Add(new Interval(RoiList.Count) { From = TimeMicrosecsPrevious, To = TimeMicrosecs });
					}
					TimeMicrosecsPrevious = TimeMicrosecsCurrent;
				}
				//Take care of the end of the experiment
				if (TimeMicrosecsPrevious < DurationMicroSecs)
				{
					// The tail ROI is capped at one ROI length and ends exactly at the recording
					// duration.
					if ((DurationMicroSecs - TimeMicrosecsPrevious) >= RoiDurationMicroSecs)
					{
						RoiList.Add(new Interval(RoiList.Count) { From = DurationMicroSecs - RoiDurationMicroSecs, To = DurationMicroSecs });
					}
					else
					{ 
						RoiList.Add(new Interval(RoiList.Count) { From = TimeMicrosecsPrevious, To = DurationMicroSecs });
					}
				}
			}

			return RoiList;
		}

		/// <summary>
		/// Starts the data processing pipeline for status and activity scan of data from file.
		/// </summary>
		public override void StartDataProcessing()
		{
			//Initialize analysis object
			Analyzer.StartAnalysis();
			Analyzer.StartExperiment();

			//Add measurement info
			if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic)
			{
				// Basic mode measures within the default ROIs. Other modes use the measurement
				// intervals from the file log.
				foreach (Interval interval in _DefaultROIs)
				{
					Analyzer.AddMeasurementInfo(interval.From, interval.To);
				}
			}
			else
			{
				foreach (Interval interval in _ExperimentLogFromFile.GetMeasurementIntervals())
				{
					Analyzer.AddMeasurementInfo(interval.From, interval.To);
				}
			}

			//Update information of electrodes used
			UpdateElectrodeInfo();

			//Backup experiment settings
			_ExperimentLogFromDAC.DeepCopy(_ExperimentLogFromFile);
		}

		/// <summary>
		/// Stops the data processing pipeline.
		/// </summary>
		public override void StopDataProcessing()
		{
			//Inform analyzer that all data are present 
			Analyzer.Finish();
		}

		/// <summary>
		/// Adds data to the data processing pipeline.
		/// </summary>
		/// <param name="rawDataPacket">The raw data.</param>
		public override void AddElectrodeData(Branelor.DataStream.RawDataPacket<int> rawDataPacket)
		{
			Analyzer.AddData(rawDataPacket);
		}

		/// <summary>
		/// Exports to the results to excel.
		/// </summary>
		/// <param name="fileName">The name of the file to write.</param>
		/// <returns>The result of the export.</returns>
		public bool ExportToExcel(string fileName)
		{
			// Exports use the DAC log copied at StartDataProcessing, so later reloads of the file
			// log do not change them.
			return Export.ExportToExcel(Analyzer.Results, new List<Interval>(Analyzer.ROIs), _ExperimentLogFromDAC, fileName, null);
		}

		#region Attributes

		private ExperimentLog _ExperimentLogFromDAC;
        private readonly ExperimentLog _ExperimentLogFromFile;
		private bool _DefaultROIsValid;
		private List<Interval> _DefaultROIs;

		#endregion Attributes

	}
}
