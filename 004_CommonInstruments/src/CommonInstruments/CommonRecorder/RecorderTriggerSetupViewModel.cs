/*
 * View model that edits a recorder's TriggerSetup in place: the start and stop modes, the trigger
 * stream and event entity chosen for each, and the start and stop times with selectable units.
 * Property setters write straight into recorderTriggerSetup, so the bound UI and the setup stay in
 * step. Stream lists arrive through AddStreamInfo and UpdateTriggerStreamEntityInfos, which try to
 * keep the previously configured entity selected. SetTriggerSetup swaps in a new setup by writing
 * backing fields and then raising change notifications. StartTriggerMode's setter is the only
 * place that calls the recorder's HandleStartStopTriggerConfigChanged directly.
 */
using Branelor.DataStream;
using CaldaNor;
using GalteLio.UserInteraction;
using Unit = GalteLio.UserInteraction.Unit;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;


// ReSharper disable once CheckNamespace


namespace CommonInstruments.CommonRecorder
{
	public class RecorderTriggerSetupViewModel : ViewModelBase
	{
		#region member

		/// <summary>
		/// Not readonly: SetTriggerSetup replaces it, and every setter writes into whichever
		/// instance is current.
		/// </summary>
		private TriggerSetup recorderTriggerSetup;
		/// <summary>
		/// May be null; mode changes are then not reported back.
		/// </summary>
		private readonly RecorderBase recorder;
		private EnTriggerMode startTriggerMode;
		private EnTriggerMode stopTriggerMode;
        /// <summary>
        /// Converters that hold the displayed time number and its unit; their nanosecond value is
        /// mirrored into the trigger configurations.
        /// </summary>
        private GalteLio.UserInteraction.Units startTimeUnits;
        private GalteLio.UserInteraction.Units stopTimeUnits;
        private TriggerStreamEntityInfo selectedStartTriggerStreamEntityInfo;
		private TriggerStreamEntityInfo selectedStopTriggerStreamEntityInfo;
        private TriggerStreamEntityInfos triggerStreamEntityInfos;
		#endregion


		#region Properties
		public EnTriggerMode StartTriggerMode
		{
			get
			{
				return startTriggerMode;
			}
			// The field is stored first, so the SelectedStartTriggerStreamEntityInfo setter called
			// below already sees HDF5StackEvent and writes the stream and entity into the
			// configuration.
			set
			{
				startTriggerMode = value;

				switch (StartTriggerMode)
				{
					case EnTriggerMode.Manual:
						recorderTriggerSetup.StartTriggerConfiguration.TriggerType = EnTriggerType.HDF5Stack;
						ResetTriggerInfoStart();
						break;
					case EnTriggerMode.HDF5StackEvent:
						// Event triggering needs at least one stream and one entity info;
						// otherwise the mode falls back to Manual and the event fields are
						// cleared.
						if (AvailableTriggerStreams.Count > 0 && triggerStreamEntityInfos.Infos.Count > 0)
						{
							StreamID selectedstreamID;
							if (selectedStartTriggerStreamEntityInfo != null)
							{
								selectedstreamID = selectedStartTriggerStreamEntityInfo.StreamInfo.TriggerStreamID;
							}
							else
							{
								// With no prior selection, defaults to the first available stream
								// and the first entity info, going through the property setter so
								// the UI is notified.
								selectedstreamID = AvailableTriggerStreams[0].TriggerStreamID;
								SelectedStartTriggerStreamEntityInfo = triggerStreamEntityInfos.Infos[0];
							}

							recorderTriggerSetup.StartTriggerConfiguration.TriggerType = EnTriggerType.HDF5Stack;
							recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart = selectedstreamID;

							if (selectedStartTriggerStreamEntityInfo != null)
							{
								recorderTriggerSetup.StartTriggerConfiguration.EventEntityIDStart =
									selectedStartTriggerStreamEntityInfo.InfoEvent.ID;

								recorderTriggerSetup.StartTriggerConfiguration.InfoEventStart =
									selectedStartTriggerStreamEntityInfo.InfoTriggerStream;
							}
						}
						else
						{
							// Assigns the field, not the property, to avoid re-entering this
							// setter; the OnChanged below still reports Manual to the UI.
							startTriggerMode = EnTriggerMode.Manual;
							recorderTriggerSetup.StartTriggerConfiguration.TriggerType = EnTriggerType.HDF5Stack;
							ResetTriggerInfoStart();
						}

						break;
					case EnTriggerMode.Software:
						recorderTriggerSetup.StartTriggerConfiguration.TriggerType = EnTriggerType.Software;
						ResetTriggerInfoStart();
						break;
				}

				OnChanged("StartTriggerMode");

				// Skipped when no recorder was supplied.
				if (recorder != null)
					recorder.HandleStartStopTriggerConfigChanged();
			}
		}

		/// <summary>
		/// Clears the event reference, using -1 to mean no entity; GetStartEntityInfo tests for the
		/// same value before trying an exact match.
		/// </summary>
		private void ResetTriggerInfoStart()
		{
			recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart = null;
			recorderTriggerSetup.StartTriggerConfiguration.EventEntityIDStart = -1;
			recorderTriggerSetup.StartTriggerConfiguration.InfoEventStart = null;
		}

		public EnTriggerMode StopTriggerMode
		{
			get
			{
				return stopTriggerMode;
			}
			// Mirrors StartTriggerMode, but Manual and event modes use HDF5StackEventIncl,
			// Software maps to RecordingTime, and the recorder is not notified.
			set
			{
				stopTriggerMode = value;

				switch (StopTriggerMode)
				{
					case EnTriggerMode.Manual:
						recorderTriggerSetup.StopTriggerConfiguration.TriggerType = EnTriggerType.HDF5StackEventIncl;
						ResetTriggerInfoStop();
						break;
					case EnTriggerMode.HDF5StackEvent:
						if (AvailableTriggerStreams.Count > 0 && triggerStreamEntityInfos.Infos.Count > 0)
						{
							StreamID selectedstreamID;
							if (selectedStopTriggerStreamEntityInfo != null)
							{
								selectedstreamID = selectedStopTriggerStreamEntityInfo.StreamInfo.TriggerStreamID;
							}
							else
							{
								selectedstreamID = AvailableTriggerStreams[0].TriggerStreamID;
								SelectedStopTriggerStreamEntityInfo = triggerStreamEntityInfos.Infos[0];
							}

							recorderTriggerSetup.StopTriggerConfiguration.TriggerType = EnTriggerType.HDF5StackEventIncl;
							recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop = selectedstreamID;

							if (selectedStopTriggerStreamEntityInfo != null)
							{
								recorderTriggerSetup.StopTriggerConfiguration.EventEntityIDStop =
									selectedStopTriggerStreamEntityInfo.InfoEvent.ID;

								recorderTriggerSetup.StopTriggerConfiguration.InfoEventStop =
									selectedStopTriggerStreamEntityInfo.InfoTriggerStream;
							}
						}
						else
						{
							// Field, not property, to avoid recursion; the OnChanged below reports
							// Manual.
							stopTriggerMode = EnTriggerMode.Manual;
							recorderTriggerSetup.StopTriggerConfiguration.TriggerType = EnTriggerType.HDF5StackEventIncl;
							ResetTriggerInfoStop();
						}
						break;
					case EnTriggerMode.Software:
						recorderTriggerSetup.StopTriggerConfiguration.TriggerType = EnTriggerType.RecordingTime;
						ResetTriggerInfoStop();
						break;
				}

				OnChanged("StopTriggerMode");
			}

		}

		/// <summary>
		/// Uses the same -1 value as ResetTriggerInfoStart, which GetStopEntityInfo checks.
		/// </summary>
		private void ResetTriggerInfoStop()
		{
			recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop = null;
			recorderTriggerSetup.StopTriggerConfiguration.EventEntityIDStop = -1;
			recorderTriggerSetup.StopTriggerConfiguration.InfoEventStop = null;
		}

		public ObservableCollection<TriggerStreamInfo> AvailableTriggerStreams { get; set; }

		public TriggerStreamEntityInfo SelectedStartTriggerStreamEntityInfo
		{
			get
			{
				return selectedStartTriggerStreamEntityInfo;
			}
			// A null selection clears the start event fields in any mode. A non-null one is
			// written to the configuration only in HDF5StackEvent mode; otherwise it is just
			// remembered.
			set
			{
				selectedStartTriggerStreamEntityInfo = value;

				if (selectedStartTriggerStreamEntityInfo != null)
				{
					if (startTriggerMode == EnTriggerMode.HDF5StackEvent)
					{
						recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart =
							selectedStartTriggerStreamEntityInfo.StreamInfo.TriggerStreamID;

						recorderTriggerSetup.StartTriggerConfiguration.EventEntityIDStart =
							selectedStartTriggerStreamEntityInfo.InfoEvent.ID;

						recorderTriggerSetup.StartTriggerConfiguration.InfoEventStart =
							selectedStartTriggerStreamEntityInfo.InfoTriggerStream;
					}
				}
				else
				{
					ResetTriggerInfoStart();
				}

				OnChanged("SelectedStartTriggerStreamEntityInfo");
			}
		}

		public TriggerStreamEntityInfo SelectedStopTriggerStreamEntityInfo
		{
			get
			{
				return selectedStopTriggerStreamEntityInfo;
			}
			// Same rules as the start selection, applied to the stop configuration.
			set
			{
				selectedStopTriggerStreamEntityInfo = value;

				if (selectedStopTriggerStreamEntityInfo != null)
				{
					if (stopTriggerMode == EnTriggerMode.HDF5StackEvent)
					{
						recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop =
							selectedStopTriggerStreamEntityInfo.StreamInfo.TriggerStreamID;

						recorderTriggerSetup.StopTriggerConfiguration.EventEntityIDStop =
							selectedStopTriggerStreamEntityInfo.InfoEvent.ID;

						recorderTriggerSetup.StopTriggerConfiguration.InfoEventStop =
							selectedStopTriggerStreamEntityInfo.InfoTriggerStream;
					}
				}
				else
				{
					ResetTriggerInfoStop();
				}

				OnChanged("SelectedStopTriggerStreamEntityInfo");

			}
		}

		public TriggerStreamEntityInfos TriggerStreamEntityInfos
		{
			get
			{
				return triggerStreamEntityInfos;
			}
			set
			{
				triggerStreamEntityInfos = value;
				OnChanged("TriggerStreamEntityInfos");
			}
		}


        /// <summary>
        /// Time is in the selected unit; the setter copies the nanosecond equivalent into the start
        /// configuration and raises no change notification.
        /// </summary>
        public long StartTime
        {
            get
            {
                return startTimeUnits.Time;
            }
            set
            {
                startTimeUnits.Time = value;
                recorderTriggerSetup.StartTriggerConfiguration.StartTime = startTimeUnits.TimeInNanoSeconds;
            }
        }

        public long StopTime
        {
            get
            {
                return stopTimeUnits.Time;
            }
            set
            {
                stopTimeUnits.Time = value;
                recorderTriggerSetup.StopTriggerConfiguration.StopTime = stopTimeUnits.TimeInNanoSeconds;
            }
        }

        public List<String> AvailableStartTimeUnits
        {
            get
            {
                return startTimeUnits.UnitNames;
            }
        }

        public List<String> AvailableStopTimeUnits
        {
            get
            {
                return stopTimeUnits.UnitNames;
            }
        }


        public String StartTimeUnit
        {
            get
            {
                return startTimeUnits.Unit;
            }

            // Reads Time before switching SelectedUnit and writes it back afterwards, so the
            // number typed stays and only its unit changes. With the factors added in the
            // constructor, 5 switched from min to s goes from 300000000000 to 5000000000
            // nanoseconds in the configuration.
            set
            {
                long oldTime = startTimeUnits.Time;
                startTimeUnits.SelectedUnit = value;
                startTimeUnits.Time = oldTime;
                recorderTriggerSetup.StartTriggerConfiguration.StartTime = startTimeUnits.TimeInNanoSeconds;
            }
        }

        public String StopTimeUnit
        {
            get
            {
                return stopTimeUnits.Unit;
            }

            set
            {
                // Same keep-the-number rule as StartTimeUnit.
                long oldTime = stopTimeUnits.Time;
                stopTimeUnits.SelectedUnit = value;
                stopTimeUnits.Time = oldTime;
                recorderTriggerSetup.StopTriggerConfiguration.StopTime = stopTimeUnits.TimeInNanoSeconds;
            }
        }




        #endregion


        #region Constructor
        /// <summary>
        /// Works on the given TriggerSetup directly; each mode is read from its configuration and
        /// defaults to Manual when that configuration is null.
        /// </summary>
        public RecorderTriggerSetupViewModel(TriggerSetup recorderTriggerSetup, RecorderBase recorder)
		{
			this.recorderTriggerSetup = recorderTriggerSetup;
			this.recorder = recorder;
			AvailableTriggerStreams = new ObservableCollection<TriggerStreamInfo>();
            selectedStartTriggerStreamEntityInfo = null;
            selectedStopTriggerStreamEntityInfo = null;

            if (recorderTriggerSetup.StartTriggerConfiguration != null)
                startTriggerMode = recorderTriggerSetup.StartTriggerConfiguration.GetTriggerMode();
            else
                startTriggerMode = EnTriggerMode.Manual;

            if (recorderTriggerSetup.StopTriggerConfiguration != null)
                stopTriggerMode = recorderTriggerSetup.StopTriggerConfiguration.GetTriggerMode();
            else
                stopTriggerMode = EnTriggerMode.Manual;

            // Each factor is the unit's length in nanoseconds (3600000000000 = 3600 × 1000000000
            // for h), consistent with TimeInNanoSeconds.
            startTimeUnits = new Units();
            startTimeUnits.Add(new Unit("h", 3600000000000L));
            startTimeUnits.Add(new Unit("min", 60000000000L));
            startTimeUnits.Add(new Unit("s", 1000000000L));

            stopTimeUnits = new Units();
            stopTimeUnits.Add(new Unit("h", 3600000000000L));
            stopTimeUnits.Add(new Unit("min", 60000000000L));
            stopTimeUnits.Add(new Unit("s", 1000000000L));

            // Loads the stored nanosecond times, so the time fields show the configured values.
            startTimeUnits.TimeInNanoSeconds = recorderTriggerSetup.StartTriggerConfiguration.StartTime;
            stopTimeUnits.TimeInNanoSeconds = recorderTriggerSetup.StopTriggerConfiguration.StopTime;
        }
		#endregion


		#region Methods
		/// <summary>
		/// Replaces the edited setup wholesale. Modes, times and selections go into backing fields,
		/// bypassing the setters, so the new configuration is not rewritten, the fallback to Manual
		/// is not applied and the recorder is not notified. The OnChanged calls then refresh the
		/// UI. entityInfos pairs the start selection (Item1) with the stop selection (Item2).
		/// </summary>
		public void SetTriggerSetup(TriggerSetup recTriggerSetup, Tuple<TriggerStreamEntityInfo, TriggerStreamEntityInfo> entityInfos,
											TriggerStreamEntityInfos infos)
		{
			recorderTriggerSetup = recTriggerSetup;

			startTriggerMode = recTriggerSetup.StartTriggerConfiguration.GetTriggerMode();
			stopTriggerMode = recTriggerSetup.StopTriggerConfiguration.GetTriggerMode();

			OnChanged("StartTriggerMode");
			OnChanged("StopTriggerMode");

			triggerStreamEntityInfos = infos;

            startTimeUnits.TimeInNanoSeconds = recorderTriggerSetup.StartTriggerConfiguration.StartTime;
            stopTimeUnits.TimeInNanoSeconds = recorderTriggerSetup.StopTriggerConfiguration.StopTime;
            
            selectedStartTriggerStreamEntityInfo = entityInfos.Item1;
			selectedStopTriggerStreamEntityInfo = entityInfos.Item2;

			OnChanged("TriggerStreamEntityInfos");
			OnChanged("SelectedStartTriggerStreamEntityInfo");
			OnChanged("SelectedStopTriggerStreamEntityInfo");
		}

		/// <summary>
		/// Clears and refills the existing collection instead of replacing it, so views bound to
		/// AvailableTriggerStreams keep their binding. It has to run before
		/// UpdateTriggerStreamEntityInfos, whose lookups fall back to Manual when no streams are
		/// available; withUpdate false leaves the selections as they are.
		/// </summary>
		public void AddStreamInfo(TriggerStreamInfoList triggerStreams, 
											TriggerStreamEntityInfos infos, bool withUpdate)
		{
			AvailableTriggerStreams.Clear();

			foreach (var triggerStream in triggerStreams.AvailableTriggerStreams)
			{
				AvailableTriggerStreams.Add(triggerStream);
			}

			if (withUpdate)
				UpdateTriggerStreamEntityInfos(infos);
		}

		/// <summary>
		/// Resolves both selections before publishing infos; the lookups may switch a mode to
		/// Manual, and the mode checks below then see that. In event mode the selection goes
		/// through the property setter and so rewrites the configuration. In Manual or Software it
		/// is stored in the field and announced, ready for a later switch to event mode.
		/// </summary>
		public void UpdateTriggerStreamEntityInfos(TriggerStreamEntityInfos infos)
		{
			var startInfo = GetStartEntityInfo(infos.Infos);
			var stopInfo = GetStopEntityInfo(infos.Infos);

		    TriggerStreamEntityInfos = infos;

            if (startTriggerMode == EnTriggerMode.HDF5StackEvent)
		    {
                SelectedStartTriggerStreamEntityInfo = startInfo;
		    }
			else if (startTriggerMode == EnTriggerMode.Manual || startTriggerMode == EnTriggerMode.Software)
			{
				selectedStartTriggerStreamEntityInfo = startInfo;
				OnChanged("SelectedStartTriggerStreamEntityInfo");

				ResetTriggerInfoStop();
			}

			if (stopTriggerMode == EnTriggerMode.HDF5StackEvent)
			{
				SelectedStopTriggerStreamEntityInfo = stopInfo;
			}
			else if (stopTriggerMode == EnTriggerMode.Manual || stopTriggerMode == EnTriggerMode.Software)
			{
				selectedStopTriggerStreamEntityInfo = stopInfo;
				OnChanged("SelectedStopTriggerStreamEntityInfo");

				ResetTriggerInfoStop();
			}
		}

		/// <summary>
		/// Picks the entity info matching the saved start event. It takes the first info whose
		/// stream GUID and entity ID both match, else the first on the same stream, else the first
		/// in the list. Example: saved stream A with entity 7 and list [B/1, A/3, A/7] gives A/7;
		/// if entity 7 is gone, A/3; if stream A is gone, B/1. An empty list or no available
		/// streams sets StartTriggerMode to Manual, with that setter's side effects, and returns
		/// null.
		/// </summary>
		private TriggerStreamEntityInfo GetStartEntityInfo(List<TriggerStreamEntityInfo> entityInfos)
		{
			if (entityInfos.Count == 0 || AvailableTriggerStreams.Count == 0)
			{
				StartTriggerMode = EnTriggerMode.Manual;
				return null;
			}

			foreach (var info in entityInfos)
			{
				// -1 means no saved entity, so the exact match is skipped and only the stream
				// match below can apply.
				if (recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart != null &&
					recorderTriggerSetup.StartTriggerConfiguration.EventEntityIDStart != -1 &&
					info.StreamInfo.TriggerStreamID.Guid == recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart.Guid &&
					info.InfoEvent.ID == recorderTriggerSetup.StartTriggerConfiguration.EventEntityIDStart)
				{
					return info;
				}
			}

			foreach (var info in entityInfos)
			{
				if (recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart != null &&
					info.StreamInfo.TriggerStreamID.Guid == recorderTriggerSetup.StartTriggerConfiguration.EventStreamIDStart.Guid)
				{
					return info;
				}
			}

			return entityInfos.First();
		}

		/// <summary>
		/// Same three-step search for the stop event; an empty list or no available streams sets
		/// StopTriggerMode to Manual and returns null.
		/// </summary>
		private TriggerStreamEntityInfo GetStopEntityInfo(List<TriggerStreamEntityInfo> entityInfos)
		{
			if (entityInfos.Count == 0 || AvailableTriggerStreams.Count == 0)
			{
				StopTriggerMode = EnTriggerMode.Manual;
				return null;
			}

			foreach (var info in entityInfos)
			{
				if (recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop != null &&
					recorderTriggerSetup.StopTriggerConfiguration.EventEntityIDStop != -1 &&
					info.StreamInfo.TriggerStreamID.Guid == recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop.Guid &&
					info.InfoEvent.ID == recorderTriggerSetup.StopTriggerConfiguration.EventEntityIDStop)
				{
					return info;
				}
			}

			foreach (var info in entityInfos)
			{
				if (recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop != null
					&& info.StreamInfo.TriggerStreamID.Guid == recorderTriggerSetup.StopTriggerConfiguration.EventStreamIDStop.Guid)
				{
					return info;
				}
			}

			return entityInfos.First();
		}


		#endregion
	}
}
