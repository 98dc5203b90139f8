/*
 * Collects the events shown in the explorer's event display and hands them to the view model.
 * Sources are the event streams of the first recording header, optional Campden ABET markers and
 * Panlab SMART event files. DisplayEventData rebuilds a fresh eventPlotInfos on each call. It
 * first adds trigger streams through AddTriggerRecording, AddEventStream and AddDataEventStream,
 * then uses the start/stop times found there to set the video sync mapper's duration and to scale
 * Campden markers. It then fills in blank trigger names, adds SMART events for the selected array
 * and pushes the result to the view model. Each adder numbers its entries from the collection's
 * current EventCount. Streams labelled as sync or camera pass their timestamps to
 * videoSyncNavigator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CampdenDataHandling;
using ExplorerPlugins.Common.Panlab;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using CaldaNor;
using BranelorDisplayControls.EventExplorerDisplay;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using SmartBRANELORInterface;

namespace ExplorerPlugins.Common
{
    public abstract class ExplorerWithEvents : ExplorerBase
    {        
        /// <summary>
        /// Holds the copy taken in AddPanlabSmartEventFileInfos, not the caller's object, so later
        /// changes to the caller's instance don't show here.
        /// </summary>
        public PanlabSmartEventFiles CurrentSmartEventFiles { get; set; }
        /// <summary>
        /// Stays null until DisplayEventData first runs; HasEventsToDisplay and ClearEventPlotInfos
        /// depend on it being created there.
        /// </summary>
        private EventPlotInfos eventPlotInfos;
        /// <summary>
        /// Receives the experiment duration from DisplayEventData and the sync timestamps from
        /// AddDataEventStream.
        /// </summary>
        protected VideoSyncToTimeMapper.VideoSyncToTimeMapper videoSyncNavigator;

        #region Properties

        /// <summary>
        /// True only for the Campden third-party vendor; it gates loading ABET markers and
        /// reporting a failed start/stop lookup.
        /// </summary>
        protected bool IncludeCampdenEvents
        {
            get
            {
                if (this.GlobalEnvironment.ThirdPartyVendor.IsCampden())
                {
                    return true;                        
                }
                else
                {
                    return false;
                }                
            }
        }
        #endregion Properties

        #region Member variables
        protected ExplorerWithEventsViewModel explorerWithEventsViewModel;
        /// <summary>
        /// When true, trigger entities with no recorded events are still added to the plot as empty
        /// rows.
        /// </summary>
        protected bool eventDisplayShowEmptyEventChannels = false;
        protected string currentAbetFile = null;        
        /// <summary>
        /// Replaced only when the SMART files report valid video files; otherwise the previous list
        /// is kept.
        /// </summary>
        protected List<string> currentVideoFiles = null;
        #endregion Member variables

        #region Methods
        /// <summary>
        /// Supplies the stream settings for the selected array; the SMART code reads the layout,
        /// the selected array index and the stream GUID from it on each call.
        /// </summary>
        protected internal abstract NorneMex.Core.Streams.StreamSettings GetSelectedSettings();
        /// <summary>
        /// Returns an OK tuple unless Campden events are wanted and no valid start/stop pair was
        /// found; even then, all event sources are still added and sent to the view model.
        /// </summary>
        protected ResultTuple DisplayEventData(string abetEventFile, PanlabSmartEventFiles smartEventFiles)
        {
            ResultTuple overallResult = ResultTuple.CreateOkTuple();

            do { 
                // Add Event Data                        
                eventPlotInfos = new EventPlotInfos();

                // Trigger streams, and the Campden markers that need their start/stop times, are
                // read only when the persisted settings contain trigger events.
                bool showTriggers = this.streamSettingsPersistent.HasTriggerEvents();
                if (showTriggers)
                {
                    // -1 means "not found"; AddTriggerRecording overwrites these only when it
                    // meets a start or stop stream.
                    long startTime = -1;
                    long stopTime = -1;

                    bool startStopTimeValid = false;
                    // Only the first recording header is read.
                    AddTriggerRecording(this.reader.RecordingHdr[0], ref startTime, ref stopTime, out startStopTimeValid);
                    if (IncludeCampdenEvents)
                    {
                        if (!startStopTimeValid)
                        {
                            // The failure is recorded but processing continues, so trigger and
                            // SMART events still show without video sync.
                            overallResult = ResultTuple.CreateFailTuple("Campden Video: Could not determine start/stop times of the recording. Synchronizing video is not possible");
                        }
                        long tmpStartTime = 0;

                        // The stop minus start difference is a duration, for example stop
                        // 62,000,000 and start 2,000,000 give 60,000,000. It becomes the mapper's
                        // ExperimentDuration and the ABET correction. If either time is missing,
                        // it stays 0 and the markers are used unscaled.
                        if ((startTime != -1) && (stopTime != -1))
                        {
                            tmpStartTime = stopTime - startTime;
                            this.videoSyncNavigator.ExperimentDuration = tmpStartTime;
                        }
                        AddCampdenEvents(this.reader.RecordingHdr[0].Duration, abetEventFile, tmpStartTime);
                    } //Abet File
                } //Show Triggers

                // Trigger entries get an empty EventDisplayName unless they come from a Key/Scalar
                // sub-device stream. Here, for the first entry's list only, such names become
                // "<stream name> <instance>" from the matching trigger setting, and an empty
                // EventName copies the display name.
                if (eventPlotInfos.EventPlotDataInfos.Count > 0)
                {
                    var firstSmtr = eventPlotInfos.EventPlotDataInfos.First();                    
                    foreach (var item in firstSmtr.Value)
                    {
                        foreach (var streamSettingsValue in this.streamSettingsPersistent.GetTriggerEventSettings())
                        {
                            if (streamSettingsValue.StreamID.Guid == item.StreamGuid)
                            {
                                if (item.EventDisplayName == string.Empty)
                                {
                                    item.EventDisplayName = string.Format("{0} {1}", streamSettingsValue.StreamID.Name, streamSettingsValue.StreamID.SourceInstrumentID.Instance);
                                }
                                if (string.IsNullOrEmpty(item.EventName))
                                {
                                    item.EventName = item.EventDisplayName;
                                }
                            }
                        }
                    }
                } //Trigger Name if empty
                
                //Panlab
                if (smartEventFiles != null && smartEventFiles.SmartEventFiles.Count > 0)
                {
                    // SMART events are added only if at least one device entry reports valid event
                    // files.
                    bool hasOneValidFile = false;
                    foreach (var smartEventsFileWithDevice in smartEventFiles.SmartEventFiles)
                    {
                        if (smartEventsFileWithDevice.Value.HasValidEventFiles)
                        {
                            hasOneValidFile = true;
                            break;
                        }
                    }
                    if (hasOneValidFile)
                    {
                        AddPanlabSmartEventFileInfos(smartEventFiles);                                                                                    
                    }                    
                }
            }while (false);

            // Runs even when nothing was added, so the view model always gets the current,
            // possibly empty, collection and a range of 0 to the recording's duration.
            SetEventPlotInfosToViewModel();

            return overallResult;
        }

        public void SetEventPlotInfosToViewModel()
        {
            explorerWithEventsViewModel.ExplorerEventsViewModel.SetEventPlotItems(eventPlotInfos);
            explorerWithEventsViewModel.ExplorerEventsViewModel.SetToMaxRange(0, this.reader.RecordingHdr[0].Duration);
        }
        /// <summary>
        /// True as soon as DisplayEventData has built the collection, even if it holds no entries.
        /// </summary>
        public bool HasEventsToDisplay()
        {
            if (eventPlotInfos == null)
                return false;

            return true;
        }

        /// <summary>
        /// Requires DisplayEventData to have run first, since eventPlotInfos is dereferenced
        /// without a null check.
        /// </summary>
        public void ClearEventPlotInfos(EventPlotInfos.EnEventCategory cat)
        {
            eventPlotInfos.ClearEventCategory(cat);
        }

        /// <summary>
        /// Picks the array key for the current layout and adds SMART events only for that key. For
        /// a multi-linear layout, the key is the serial number at SelectedArrayIndex. For a device
        /// marked MEA2100 multi-instance, it is the first electrode array's name. Otherwise, the
        /// array name is looked up from the selected index.
        /// </summary>
        public void AddPanlabSmartEventFileInfos(PanlabSmartEventFiles  smartEventFiles)
        {
            var sef = smartEventFiles.Copy();
            this.CurrentSmartEventFiles = sef;

            if (smartEventFiles.HasValidVideoFiles())
            {
                this.currentVideoFiles = smartEventFiles.GetValidVideoFilenames();
            }

            string arrayName;

            // GetSelectedSettings is called again for each access here, so every value comes from
            // whatever the override returns at that moment.
            if(GetSelectedSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                arrayName = GetSelectedSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumbers()[GetSelectedSettings().SelectedArrayIndex];                
            }
            else if(streamSettingsPersistent.RecorderDataFileSettings.DeviceID != null)
            {
                if (streamSettingsPersistent.RecorderDataFileSettings.DeviceID.IsMe2100OrMea2100LpMultiInstance())
                {
                    arrayName = GetSelectedSettings().MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName;
                }
                else
                {
                    arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(GetSelectedSettings().SelectedArrayIndex);
                }                
            }
            else
            {
                arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(GetSelectedSettings().SelectedArrayIndex);
            }
            
            // A key that isn't found only writes a trace warning, so callers get no error for a
            // headstage missing from the SMART files.
            if (smartEventFiles.SmartEventFiles.Count > 0)
            {
                if (smartEventFiles.SmartEventFiles.ContainsKey(arrayName))
                {
                    if (AddSmartEventFile(smartEventFiles, arrayName).IsOK())
                    {
                        explorerWithEventsViewModel.ExplorerEventsViewModel.ShowGroupHeader(true);
                        // Only switches the flag from false to true; a set flag is never cleared
                        // here.
                        if (this.explorerWithEventsViewModel.HasTriggerEvents == false)
                        {
                            this.explorerWithEventsViewModel.HasTriggerEvents = smartEventFiles.SmartEventFiles[arrayName].FileInfos.Count > 0;
                        }
                    }
                }
                else 
                {
                    System.Diagnostics.Trace.TraceWarning(string.Format("Could not find headstage in Panlab SMART events: {0}; number of headstages: {1}", 
                        arrayName, 
                        smartEventFiles.SmartEventFiles.Count));
                }
            }                    
        }

        /// <summary>
        /// Builds one TimeMarker entry per ABET event name, in the "Campden" group, with IDs
        /// continuing from EventCount. An empty or null file name adds nothing.
        /// </summary>
        private void AddCampdenEvents(long recordingDuration, string abetEventFile, long tmpStartTime)
        {
            if (String.IsNullOrEmpty(abetEventFile))
                return;

            LiEvent.Events abetEvent = null;
            abetEvent = LiEvent.Events.FromFile(abetEventFile);

            // A positive duration sets the file's correction, and the loop below then uses the
            // scaled start and duration instead of the raw ones.
            if(tmpStartTime > 0)
            {
                abetEvent.CorrectionDuration = tmpStartTime;
            }


            var eventNames = AbetFileHandling.GetCampdenEventNames(abetEvent);

            var eventID = this.eventPlotInfos.EventCount;
            
            foreach (string currentEventName in eventNames)
            {
                List<EventCoordinate> coordinatesFileList = new List<EventCoordinate>();

                foreach (var marker in abetEvent.GetMarkers())
                {
                    if (marker.Name == currentEventName)
                    {
                        long st;
                        long dur;
                        if (tmpStartTime == 0)
                        {
                            st = marker.StartTime;
                            dur = marker.Duration;
                        }
                        else
                        {
                            st = marker.StartTimeScaled;
                            dur = marker.DurationScaled;
                        }
                        var ec = new EventCoordinate(st, st + dur);

                        // A marker is kept only if it ends strictly before the recording's end, so
                        // one ending exactly at the duration is dropped. With a duration of -1 no
                        // markers are kept, but the named entry is still added, empty.
                        if (recordingDuration != -1 && (st + dur) < recordingDuration) 
                        {
                            coordinatesFileList.Add(ec);
                        }                             
                    }
                }

                // The entry carries Guid.Empty, so the trigger-name filling in DisplayEventData
                // never matches it.
                var currentEvent = new EventPlotData(eventID, currentEventName, coordinatesFileList, Guid.Empty);
                currentEvent.EventGroupName = "Campden";

                eventID++;

                this.eventPlotInfos.Add(EventPlotInfos.EnEventCategory.TimeMarker, currentEvent);
            }            
        }
                
        /// <summary>
        /// Starts as a failure and becomes OK once at least one event type has been added. An
        /// exception sets a failed result with its message, but entries added before it remain in
        /// eventPlotInfos. The SmartEvents instance is reused for every file and disposed in the
        /// finally block.
        /// </summary>
        private ResultTuple AddSmartEventFile(PanlabSmartEventFiles smartEventFiles, string arrayName)
        {
            var overallResult = ResultTuple.CreateFailTuple("No valid SMART events found");
                        
            if(smartEventFiles.SmartEventFiles[arrayName].HasValidEventFiles)
            {
                // Open SMART events file
                SmartBRANELORInterface.SmartEvents smartEvents = new SmartBRANELORInterface.SmartEvents();
                smartEvents.BRANELORGuid = Guid.Parse(GetSelectedSettings().StreamID.Guid.ToString());
                smartEvents.VideoFilePath = smartEventFiles.VideoFilePath;

                try
                {
                    var eventID = this.eventPlotInfos.EventCount;
                    // Split Smart Events into processing units
                    foreach (var smartFileInfo in smartEventFiles.SmartEventFiles[arrayName].FileInfos)
                    {                        
                        if (smartFileInfo.IsValid)
                        {
                            var path = Path.Combine(smartFileInfo.FilePath, smartFileInfo.Filename);

                            smartEvents.GetSmartEventsFromFile(path);
                            var header = smartEvents.GetFileHeader(path, "#");
                            var numTrials = smartEvents.GetNumberOfTrials();
                            // Trial IDs run from 1 up to and including the trial count.
                            for (int trialID = 1; trialID <= numTrials; trialID++)
                            {
                                // Either every trial of the file is taken, or only the one whose
                                // number matches the file info's TrialID.
                                if (smartFileInfo.AllTrials == true || trialID == smartFileInfo.TrialID)
                                {
                                    var trialName = smartEvents.GetTrialName(trialID);
                                    var eventsForTrialList = smartEvents.GetEventsByTrial(trialID);
                                    for (int eventTypeID = 0; eventTypeID < eventsForTrialList.Count; eventTypeID++)
                                    {
                                        var evtType = eventsForTrialList[eventTypeID];
                                        var currentEventName = smartEvents.GetEventName(evtType);
                                        List<EventCoordinate> eventCoordinatesList = new List<EventCoordinate>();
                                        var eventMarkers = smartEvents.GetEventMarkersByID(trialID, evtType);

                                        foreach (var marker in eventMarkers)
                                        {
                                            // Marker start and duration are each multiplied by
                                            // 1000, so a start of 5 with a duration of 2 becomes
                                            // the span 5000 to 7000.
                                            var ec = new EventCoordinate(marker.StartTime * 1000, marker.StartTime * 1000 + marker.Duration * 1000);
                                            eventCoordinatesList.Add(ec);
                                        }

                                        var currentEvent = new EventPlotData(eventID, currentEventName, eventCoordinatesList, GetSelectedSettings().StreamID.Guid);

                                        if (header != null)
                                        {
                                            currentEvent.EventGroupName = header.ReportType;
                                        }

                                        eventID++;

                                        // Each event is keyed by its trial, so events from the
                                        // same trial number and name form one group in the
                                        // display.
                                        var eventPlotInfo = new EventTrialInfo(EventPlotInfos.EnEventCategory.SmartEvents, trialID, trialName);
                                        this.eventPlotInfos.Add(eventPlotInfo, currentEvent);

                                        overallResult = ResultTuple.CreateOkTuple();
                                    }                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    overallResult = ResultTuple.CreateFailTuple(exc.Message);
                }
                finally
                {
                    smartEvents.Dispose();
                }
            }

            return overallResult;            
        }

        /// <summary>
        /// Adds every event stream of one of the six listed subtypes as a trigger entry and finds
        /// the start and stop times. Start/stop streams are those whose GUIDs match the configured
        /// start/stop trigger GUIDs. If a configured GUID is absent from the header, the fallback
        /// is any stream whose label contains "Start" or "Stop" (case-sensitive). The time taken is
        /// that stream's first event timestamp.
        /// </summary>
        protected void AddTriggerRecording(Branelor.RawDataFileIO.RecordingHeader recHdr, ref long startTime, ref long stopTime, out bool startStopTimeValid)
        {
            var eventStreamsList = recHdr.EventStreams.ToList(); //Dictionary<Guid, InfoStreamEvent>
            foreach (var evtStream in eventStreamsList)
            {
                // Entries that are not InfoStreamEvent are skipped, as are the subtypes not listed
                // below.
                var evtInfo = evtStream.Value as InfoStreamEvent;

                if (evtInfo == null)
                {
                    continue;
                }

                if ((evtInfo.DataSubType != enEventSubType.Key) && (evtInfo.DataSubType != enEventSubType.Scalar) && 
                    (evtInfo.DataSubType != enEventSubType.Marker) && (evtInfo.DataSubType != enEventSubType.Both) &&
                    (evtInfo.DataSubType != enEventSubType.Pulse) && (evtInfo.DataSubType != enEventSubType.Code))
                {
                    continue;
                }

                // Reset to -1 for every stream; it stays -1 if the stream has no events or isn't a
                // start/stop stream.
                long eventTime = -1;
                bool isStgSideband = false;
                // This flag is passed as AddEventStream's getEventTime argument, so only
                // start/stop streams have their first timestamp captured.
                if (evtStream.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid
                     || evtStream.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid)
                {
                    isStgSideband = true;
                }

                //Check if in sub device
                bool isSubDeviceEvent = false;
                // Looks at the first settings entry with the same GUID; its stream counts as a
                // sub-device event only when its subtype is Key or Scalar. This flag is passed as
                // AddEventStream's isStgSideband argument, which controls the display name.
                foreach (var streamSettings in this.streamSettingsPersistent.AllSettings)
                {
                    if (evtStream.Key == streamSettings.StreamID.Guid)
                    {
                        var infoEvents = streamSettings.InfoStream as InfoStreamEvent;
                        if (infoEvents != null)
                        {
                            if (infoEvents.DataSubType == enEventSubType.Key || infoEvents.DataSubType == enEventSubType.Scalar)
                            {
                                isSubDeviceEvent = true;
                            }
                        }
                        break;
                    }
                }

                // These check whether the configured start/stop GUIDs occur anywhere in the
                // header; the label fallback applies only when they don't.
                bool startExists = eventStreamsList.Any(b => b.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid);
                bool stopExists = eventStreamsList.Any(b => b.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid);

                if ((startExists == false) && (evtStream.Value.Label.Contains("Start")))
                {
                    isStgSideband = true;
                    // Before the call eventTime is still -1, so this stores the not-found value;
                    // the assignment after AddEventStream replaces it with the real timestamp.
                    startTime = eventTime;
                }
                if ((stopExists == false) && (evtStream.Value.Label.Contains("Stop")))
                {
                    isStgSideband = true;
                    stopTime = eventTime;
                }

                AddEventStream(recHdr.RecordingID, evtStream.Value, isStgSideband, ref eventTime, isSubDeviceEvent);

                // A label match is checked before the configured GUID match, but both are reached
                // only under mutually exclusive conditions on startExists.
                if ((startExists == false) && (evtStream.Value.Label.Contains("Start")))
                {
                    startTime = eventTime;
                }
                else if (evtStream.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid)
                {
                    startTime = eventTime;
                }

                if ((stopExists == false) && (evtStream.Value.Label.Contains("Stop")))
                {
                    stopTime = eventTime;
                }
                else if (evtStream.Key == this.streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid)
                {
                    stopTime = eventTime;
                }
            }

            // Identical start and stop GUIDs never give valid times. Otherwise stop must be
            // strictly later than start: start 1,000 and stop 500 is invalid.
            if (this.streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid == this.streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid)
            {
                startStopTimeValid = false;
            }
            else if (stopTime > startTime)
            {
                startStopTimeValid = true;
            }
            else
            {
                startStopTimeValid = false;
            }            
        }

        //Add Event stream to eventPlotInfos
        protected void AddEventStream(int recordingID, InfoStreamEvent infoStreamEvent, bool getEventTime, ref long eventTime, bool isStgSideband)
        {
            // Passes every entity ID of the stream on to AddDataEventStream.
            var entities = infoStreamEvent.Entities;
            var entityList = entities.GetIDs();

            AddDataEventStream(recordingID, entityList, infoStreamEvent, getEventTime, ref eventTime, isStgSideband);        
        }

        protected void AddDataEventStream(int recordingID, List<int> entityList, InfoStreamEvent infoStreamEvent, bool getEventTime, ref long eventTime, bool isStgSideband)
        {
            //Check for Events
            reader.SetReaderPosition(recordingID, infoStreamEvent.Stream);

            // Each entity yields one entry whose coordinates span TimeStamp to TimeStamp +
            // Duration for each of its events. If several entities have events, the last one sets
            // eventTime and the sync signal.
            foreach (var entityIndex in entityList)
            {
                List<EventCoordinate> dummyEventCoordinatesList = new List<EventCoordinate>();
                List<DataEvent<Int32>> eventList = reader.GetEvents<Int32>(recordingID, infoStreamEvent.Stream, entityIndex);
                if (eventList.Count > 0)
                {
                    //For first event time
                    if (getEventTime)
                    {
                        // Only the first event of the entity is taken as the start/stop time.
                        eventTime = eventList[0].TimeStamp;
                    }                    

                    //Generate EventCoordinates
                    foreach (var evt in eventList)
                    {
                        var ec = new EventCoordinate(evt.TimeStamp, evt.TimeStamp + evt.Duration);
                        dummyEventCoordinatesList.Add(ec);
                    }

                     // A label containing SYNC or CAMERA (any case) replaces the mapper's whole
                     // sync signal with this entity's timestamps, in reader order.
                     if (infoStreamEvent.Label.ToUpper().Contains("SYNC") || infoStreamEvent.Label.ToUpper().Contains("CAMERA"))
                     {
                            long[] timeStamps = new long[eventList.Count];
                            for (int i = 0; i < eventList.Count; i++)
                            {
                                timeStamps[i] = eventList[i].TimeStamp;
                            }
                            this.videoSyncNavigator.SetSyncSignal(timeStamps);                                                                                   
                     }
                    
                } //DataEvents

                // The ID is the current count, so an entry that is not added below leaves its ID
                // free for the next one.
                var currentEvent = new EventPlotData(eventPlotInfos.EventCount, infoStreamEvent.Label, dummyEventCoordinatesList, infoStreamEvent.Stream)
                {
                    EventDisplayName = string.Empty,
                    EventUserName = infoStreamEvent.Entities.GetItem(entityIndex).Label,
                    EventGroupName = infoStreamEvent.Label
                };

                // For Key/Scalar sub-device streams the entity label is the display name; other
                // entries stay blank until DisplayEventData fills them from the trigger settings.
                if (isStgSideband)
                {
                    currentEvent.EventDisplayName = infoStreamEvent.Entities.GetItem(entityIndex).Label;
                }


                // Every branch below leaves the entry visible; the comments tie the camera
                // trigger's visibility to video synchronization.
                if (this.GlobalEnvironment.ThirdPartyVendor.IsCampden())
                {
                    if (infoStreamEvent.Label.Split(';').Length == 3)
                    {
                        if (infoStreamEvent.Label.ToUpper().Contains("SYNC") || infoStreamEvent.Label.ToUpper().Contains("CAMERA") || infoStreamEvent.Label.ToUpper().Contains("START") || infoStreamEvent.Label.ToUpper().Contains("STOP")
                            || infoStreamEvent.Label.Contains("(1)") || infoStreamEvent.Label.Contains("(2)") || infoStreamEvent.Label.Contains("(3)"))
                        {
                            currentEvent.IsVisible = true;
                        }
                        else
                        {
                            currentEvent.IsVisible = true; //if the camera trigger is not visible, we can't synchronize video data
                        }
                    }
                    else if (infoStreamEvent.Label.Contains("(1)") || infoStreamEvent.Label.Contains("(2)") || infoStreamEvent.Label.Contains("(3)"))
                    {
                        currentEvent.IsVisible = true;
                    }
                    else
                    {
                        currentEvent.IsVisible = true; //if the camera trigger is not visible, we can't synchronize video data
                    }
                }
                else
                {
                    currentEvent.IsVisible = true;
                }

                bool noCoordinatesButShow = eventDisplayShowEmptyEventChannels; // only show events that have data unless empty channels are wanted
                // Entries without coordinates reach the Trigger category only when empty channels
                // are enabled.
                if (noCoordinatesButShow || (currentEvent.EventCoordinatesList.Count > 0))
                {
                    this.eventPlotInfos.Add(EventPlotInfos.EnEventCategory.Trigger, currentEvent);
                }
                
            }            
        }

        protected ExplorerWithEvents()
        {
        }

        /// <summary>
        /// Sends a "Sync Video" message with a null file name through the sync output port.
        /// </summary>
        public void SendSyncVideoClose()
        {
            var portSync = this.SyncPorts.GetSyncOutPort();            
            var evtArgsSync = new SyncMessageEventArgs(portSync, EnSyncMessageAction.Send)
            {
                Filename = null,
                MessageName = "Sync Video",
            };
            portSync.OnEvtOutPortMessage(evtArgsSync);            
        }

        public abstract void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems);
        public abstract void HandlePanelButtonClicked(int hwid, bool selected);
        public abstract ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex);
        public abstract void SendSyncVideoFilename();
        
        #endregion Methods
    }
}
