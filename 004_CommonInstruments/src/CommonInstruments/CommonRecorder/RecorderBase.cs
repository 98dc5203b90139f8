/*
 * Records the data streams arriving at one multi-stream in-port into a set of recording files,
 * with an html page of instrument settings beside them. A recording starts through StartRecorder,
 * through data processing start, or through the start trigger when the start/stop trigger is
 * enabled. It stops the same ways, or after a write error. A lock guards the single current
 * RecordingFileWriter, which is created on start and handed off on stop, so DoContinuousWork
 * writes only into an open file. Host setters store the experiment XML, the html snippets and the
 * data source, and these are read only when a recording is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using CaldaNor;
using CommonInstruments.CommonRecorder.StreamInfoControl;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Base of the recorders: writes the streams it receives into a recording (raw data file and settings file,
    /// <see cref="RecordingFileWriter"/>) and beside it an html page with the settings of the instruments.
    /// </summary>
    public abstract class RecorderBase : DataProcessingInstrument, IRecorder
    {
        /// <summary>
        /// Created in the constructor and updated on each state change below; derived recorders can
        /// reach it as well.
        /// </summary>
        protected RecorderViewModel recorderViewModel;

        /// <summary>
        /// Start, stop and each data write take this lock, so the writer is never swapped out in
        /// the middle of a write.
        /// </summary>
        private readonly object recordingLock = new object();
        /// <summary>
        /// Non-null exactly while a recording is open: it is set only after Open succeeded and is
        /// cleared at the start of StopRecorder.
        /// </summary>
        private RecordingFileWriter recordingFileWriter;
        /// <summary>
        /// When false, StartRecorder returns success without opening a file.
        /// </summary>
        private bool isRecorderEnabled = true;
        private bool isStartStopTriggerEnabled;
        private string experimentXmlString;
        private List<string> instrumentSettingsHtml = new List<string>();
        private string dataSourceName;
        private DeviceID dataSourceDeviceID;
        private List<ReRecordingInfo> reRecordingInfos;
        /// <summary>
        /// Set when a file opens or by SetRecorderTimeFromStandyMode, and written at stop as the
        /// start time into the data file info and the settings header.
        /// </summary>
        private DateTime recorderStart;
        /// <summary>
        /// Null until Initialize sets it; ProgramVersion then falls back to the assembly version.
        /// </summary>
        private string programVersion;

        public event Action<string> EvtFileName;

        /// <summary> Raised when a recording starts or stops. </summary>
        public event Action<RecorderIsRecordingEventArgs> EvtRecorderIsRecording;

        /// <summary> Raised when a recording cannot be opened, written or closed; the recording is then stopped. </summary>
        public event Action<RecorderErrorEventArgs> EvtRecorderError;

        /// <summary>
        /// Settings must hold a RecorderSettings; any other object makes this getter throw an
        /// InvalidCastException.
        /// </summary>
        public RecorderSettings RecorderSettings
        {
            get { return (RecorderSettings)Settings; }
            set { Settings = value; }
        }

        protected RecorderBase()
        {
            // Settings are created first because the view model below is given this recorder and
            // reads its trigger setup.
            Settings = new RecorderSettings { TriggerSetup = new TriggerSetup() };
            // One in-port accepts any number of generic continuous streams.
            AddContinuousDataInPort(new List<StreamSettings> { new StreamSettings(EnStreamType.GenericContinuous, EnStreamSpecificType.DontCare, "Recorded Data", true) }, EnPortMultiplicity.Multiple);
            recorderViewModel = new RecorderViewModel(this);
            recorderViewModel.InitializeTriggerSetup(false, RecorderSettings.TriggerSetup);
        }

        /// <summary>
        /// Called by the host after creating the recorder: the folder of the recordings, the program version written
        /// into them and the folder of the configuration files; with the manual experiment timer the recording follows
        /// the start/stop trigger. The analyzer has one recorder (<paramref name="recorderNumber"/> 1).
        /// </summary>
        public ResultTuple Initialize(string pathToDataFiles, string swVersion, string pathToConfigFiles, int recorderNumber, bool isExperimentTimerManual)
        {
            // Goes through SetDataPath so the view model learns of the new path too.
            SetDataPath(pathToDataFiles);
            programVersion = swVersion;
            RecorderSettings.UserConfigFilePath = pathToConfigFiles;
            // Also refreshes the trigger handlers and the view model flag.
            EnableStartStopTrigger(isExperimentTimerManual);
            return ResultTuple.CreateOkTuple();
        }

        private string ProgramVersion
        {
            // Falls back to the assembly's version when Initialize gave none; the result can still
            // be null if the assembly name carries no version.
            get { return programVersion ?? GetType().Assembly.GetName().Version?.ToString(); }
        }

        /// <summary> Number of arrays of the multiwell layout of the recorded streams. </summary>
        public int GetNumberOfMultiwellArrays()
        {
            // Only the first stream that carries a layout counts; with no such stream the count is
            // 0.
            StreamSettings withLayout = GetRecordedStreams().FirstOrDefault(s => s.MeaLayout != null);
            return withLayout?.MeaLayout.GetNumberOfArrays() ?? 0;
        }

        protected List<StreamSettings> GetRecordedStreams()
        {
            // Flattens the stream settings of all data in-ports into one new list.
            return Ports.GetDataInPorts().SelectMany(port => port.InPortStreamSettings).ToList();
        }

        public virtual void SetOriginalFileName(string originalFileName) { }

        /// <summary> Lets an offline recorder name the recording its data come from. </summary>
        protected virtual void SetOriginalFileNameInExperimentElement(XElement experimentElement) { }

        public void EnableRecorder(bool enable)
        {
            // Disabling does not close a running recording; it only keeps new ones from opening.
            isRecorderEnabled = enable;
            recorderViewModel.IsRecorderEnabled = enable;
        }

        public void EnableStartStopTrigger(bool enable)
        {
            isStartStopTriggerEnabled = enable;
            HandleStartStopTriggerConfigChanged();
        }

        public void SetExperimentXmlString(string serializedInstrumentsAndConnections)
        {
            experimentXmlString = serializedInstrumentsAndConnections;
        }

        /// <summary> The settings file takes the experiment as a whole (<see cref="SetExperimentXmlString"/>). </summary>
        public void SetInstrumentXmlElements(List<XElement> elements) { }

        public void SetInstrumentSettingsHtml(List<string> html)
        {
            // Null is stored as an empty list, so WriteSettingsHtml always receives a list.
            instrumentSettingsHtml = html ?? new List<string>();
        }

        public void SetDataAcquisitionInfo(string name, DeviceID deviceID, List<ReRecordingInfo> reRecInfo = null)
        {
            dataSourceName = name;
            dataSourceDeviceID = deviceID;
            reRecordingInfos = reRecInfo;
        }

        public void SetDataPath(string pathToRecorderDataFiles)
        {
            RecorderSettings.PathToDataFiles = pathToRecorderDataFiles;
            recorderViewModel.PathToDataFilesChanged();
        }

        public void OverrideFileNameCreation(bool enableOverride, string fileNameOverride)
        {
            // When the override is turned off, the last ActualFileName is left as it is.
            RecorderSettings.SkipFileNameCreation = enableOverride;
            if (enableOverride)
            {
                RecorderSettings.ActualFileName = fileNameOverride;
            }
        }

        public void SetRecorderTimeFromStandyMode()
        {
            // Changes the start time that StopRecorder writes; StartRecorder overwrites it again
            // when a file opens.
            recorderStart = DateTime.Now;
        }

        /// <summary>
        /// Opens a new recording of the streams at the in-ports.
        /// </summary>
        public ResultTuple StartRecorder(bool fromTrigger, Guid? defineFileGuid)
        {
            // A disabled recorder reports success without recording, so callers see no error.
            if (!isRecorderEnabled)
            {
                return ResultTuple.CreateOkTuple();
            }

            Guid fileGuid;
            lock (recordingLock)
            {
                // Already recording: a second start keeps the open file and succeeds, so repeated
                // start triggers open only one file.
                if (recordingFileWriter != null)
                {
                    return ResultTuple.CreateOkTuple();
                }

                try
                {
                    string pathWithBaseFileName = RecorderSettings.CreateActualFileNameWithPath();
                    // Creates the data folder if it is missing; CreateDirectory does nothing when
                    // the folder exists.
                    Directory.CreateDirectory(RecorderSettings.PathToDataFiles);
                    var writer = new RecordingFileWriter { SubtractFirstTimeStamp = RecorderSettings.SubtractFirstTimeStamp };
                    // A given GUID names the file, otherwise a new one is made; the file headers
                    // list only the streams at the in-ports at this moment.
                    writer.Open(pathWithBaseFileName, GetRecordedStreams(), defineFileGuid ?? Guid.NewGuid(), "SolneNor Analyzer", ProgramVersion, RecorderSettings.FileDescription);
                    recorderStart = DateTime.Now;
                    // Stored only after Open succeeded, so a failed open leaves the recorder idle.
                    recordingFileWriter = writer;
                    fileGuid = writer.FileGuid;
                }
                catch (IOException e)
                {
                    // Only IOException is caught; the error event fires and the start fails with
                    // its message.
                    EvtRecorderError?.Invoke(new RecorderErrorEventArgs(e.Message));
                    return ResultTuple.CreateFailTuple(e.Message);
                }
            }

            // The name and recording events are raised after leaving the lock, so handlers run
            // without holding it.
            recorderViewModel.UpdateActualFileName();
            EvtFileName?.Invoke(RecorderSettings.ActualFileName);
            EvtRecorderIsRecording?.Invoke(new RecorderIsRecordingEventArgs(true, isRecorderEnabled, fileGuid));
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Closes the recording: finishes the raw data file, writes the settings file and the settings page.
        /// </summary>
        public ResultTuple StopRecorder(bool isIoError, bool fromTrigger)
        {
            RecordingFileWriter writer;
            lock (recordingLock)
            {
                // The writer is taken out under the lock; data arriving afterwards finds no writer
                // and is dropped while the files are closed outside the lock.
                writer = recordingFileWriter;
                recordingFileWriter = null;
            }
            // Nothing is open, so a repeated stop simply succeeds.
            if (writer == null)
            {
                return ResultTuple.CreateOkTuple();
            }
            // Listeners hear of the stop before the files are finished.
            EvtRecorderIsRecording?.Invoke(new RecorderIsRecordingEventArgs(false, isRecorderEnabled, writer.FileGuid));

            // The stop time is taken here, after the writer was detached.
            var dataFileInfo = new DataFileInfo
            {
                AllInOneFile = true,
                DateTimeRecorderStart = recorderStart,
                DateTimeRecorderStop = DateTime.Now,
                SwVersion = ProgramVersion,
                DataSource = dataSourceName,
                DeviceID = dataSourceDeviceID,
                ReRecordingInfos = reRecordingInfos,
            };
            var header = new RecorderSettingsXmlHeader
            {
                ProgramName = "SolneNor Analyzer",
                ProgramVersion = dataFileInfo.SwVersion,
                FileDate = recorderStart,
                CultureName = System.Globalization.CultureInfo.CurrentCulture.Name,
                Description = RecorderSettings.FileDescription,
            };

            string experiment = null;
            // The experiment XML is parsed so that a derived recorder can add the original file
            // name before it is written.
            if (!string.IsNullOrEmpty(experimentXmlString))
            {
                XElement experimentElement = XElement.Parse(experimentXmlString);
                SetOriginalFileNameInExperimentElement(experimentElement);
                experiment = experimentElement.ToString();
            }

            try
            {
                // The raw data and settings files are closed first; if that throws an IOException,
                // the html page is not written.
                writer.Close(dataFileInfo, header, experiment);
                writer.WriteSettingsHtml(RecorderSettings.ActualFileName, instrumentSettingsHtml);
            }
            catch (IOException e)
            {
                EvtRecorderError?.Invoke(new RecorderErrorEventArgs(e.Message));
                return ResultTuple.CreateFailTuple(e.Message);
            }

            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple HandleStart(bool fromTrigger)
        {
            return StartRecorder(fromTrigger, null);
        }

        public ResultTuple HandleStop(bool fromTrigger)
        {
            return StopRecorder(false, fromTrigger);
        }

        /// <summary> The trigger configuration of a recorded stream changed. </summary>
        public void HandleTriggerConfigChange(RecorderStreamInfo streamInfo)
        {
            SetTriggerIntervalHandlers();
        }

        /// <summary> Start and stop of the recording follow the recorder's trigger setup when the trigger is enabled. </summary>
        public void SetTriggerIntervalHandlers()
        {
            // Sets the inherited triggerSetups to a one-element list holding the recorder's
            // trigger setup, or to null when the start/stop trigger is off or there is no setup.
            triggerSetups = isStartStopTriggerEnabled && RecorderSettings.TriggerSetup != null ? new List<TriggerSetup> { RecorderSettings.TriggerSetup } : null;
        }

        public void HandleStartStopTriggerConfigChanged()
        {
            SetTriggerIntervalHandlers();
            recorderViewModel.IsStartStopTriggerEnabled = isStartStopTriggerEnabled;
        }

        protected override void HandleStartTrigger(WorkingInterval wi)
        {
            // An already open recording stays as it is on a repeated start trigger.
            StartRecorder(true, null);
        }

        protected override void HandleStopTrigger(WorkingInterval wi)
        {
            StopRecorder(false, true);
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            // The user-defined name is taken over only when loading succeeded.
            ResultTuple result = RecorderSettings.LoadFromXmlString(xmlSettingsNodeString);
            if (result.IsOK())
            {
                UserDefinedInstrumentName = RecorderSettings.UserDefinedName;
                recorderViewModel.UserDefinedInstrumentName = RecorderSettings.UserDefinedName;
            }
            return result;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // The recorder forwards nothing to out-ports.
            notifyOutPort = false;
            StreamSettings stream = args.StreamSettings;
            TriggerSetup triggerSetup = RecorderSettings.TriggerSetup;
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.Added:
                    // Checked so that a stream already in the trigger setup is not added a second
                    // time.
                    if (!triggerSetup.TriggerStreamConfigurationCollection.Contains(stream.StreamID))
                    {
                        triggerSetup.AddContinuousStream(stream.StreamID);
                    }
                    // an event stream is offered as a trigger; it sends no progress and no stop packet
                    if (stream.InfoStream is InfoStreamEvent events)
                    {
                        triggerSetup.AddAvailableTriggerStream(stream.StreamID, stream.StreamID.SourceInstrumentID, events);
                        UpdateTriggerStreamInfos();
                    }
                    else
                    {
                        // Only non-event streams are tracked for progress.
                        progressHandler.AddStream(stream);
                    }
                    UpdateStreamInfos();
                    break;

                case EnStreamSettingsChangedAction.SettingsChanged:
                    // A settings change updates only the progress flag; the trigger setup and the
                    // stream lists stay as they are.
                    progressHandler.UpdateDoesNotSendProgress(stream.StreamID, stream.DoesNotSendProgress);
                    break;

                case EnStreamSettingsChangedAction.Removed:
                    // Removal mirrors Added: progress tracking, the trigger setup and, for event
                    // streams, the offered triggers.
                    progressHandler.RemoveStream(stream.StreamID);
                    triggerSetup.RemoveStream(stream.StreamID);
                    if (stream.InfoStream is InfoStreamEvent)
                    {
                        triggerSetup.RemoveAvailableTriggerStream(stream.StreamID, stream.StreamID.SourceInstrumentID);
                        UpdateTriggerStreamInfos();
                    }
                    UpdateStreamInfos();
                    break;
            }
            // Shown as multiwell only for more than one array; a single array, or no layout (count
            // 0), is not.
            recorderViewModel.IsMultiwell = GetNumberOfMultiwellArrays() > 1;
        }

        /// <summary> Lists the recorded streams (each recorded continuously unless the trigger setup says otherwise). </summary>
        private void UpdateStreamInfos()
        {
            TriggerSetup triggerSetup = RecorderSettings.TriggerSetup;
            // The list is rebuilt from scratch out of the trigger setup on every change.
            recorderViewModel.StreamInfoCtrlViewModel.Clear();
            foreach (TriggerStreamConfiguration configuration in triggerSetup.GetAllStreamIDs())
            {
                recorderViewModel.StreamInfoCtrlViewModel.AddStreamInfo(configuration.StreamID.SourceInstrumentID, configuration, triggerSetup.GetTriggerConfigurations(), triggerSetup.AvailableTriggerStreams);
            }
        }

        /// <summary> Offers the event streams among the recorded streams as start and stop triggers. </summary>
        private void UpdateTriggerStreamInfos()
        {
            TriggerSetup triggerSetup = RecorderSettings.TriggerSetup;
            var entityInfos = new TriggerStreamEntityInfos();
            foreach (TriggerStreamInfo triggerStream in triggerSetup.AvailableTriggerStreams.AvailableTriggerStreams)
            {
                entityInfos.AddInfo(triggerStream, triggerStream.InfoTriggerStream);
            }
            recorderViewModel.TriggerSetupViewModel.AddStreamInfo(triggerSetup.AvailableTriggerStreams, entityInfos, true);
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            recorderViewModel.IsDataAcquisitionRunning = true;
            // Example: with the trigger enabled and start mode None, the file starts now; with the
            // trigger enabled and any other start mode, it waits for HandleStartTrigger; with the
            // trigger disabled, it starts now.
            bool waitForStartTrigger = isStartStopTriggerEnabled && RecorderSettings.TriggerSetup.StartTriggerConfiguration.GetTriggerMode() != EnTriggerMode.None;
            return waitForStartTrigger ? ResultTuple.CreateOkTuple() : StartRecorder(false, null);
        }

        protected override ResultTuple DoStopDataProcessing()
        {
            recorderViewModel.IsDataAcquisitionRunning = false;
            // Stopping acquisition always closes the recording, whatever the trigger setting.
            return StopRecorder(false, false);
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            // Suspend and resume leave an open recording as it is.
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary> Writes the data received into the recording. </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // A stop packet only marks its stream finished and is never written, even when no
            // recording is open.
            if (dataEventArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataEventArgs.StreamID);
                return;
            }

            string writeError = null;
            lock (recordingLock)
            {
                // With no open recording the data is dropped.
                if (recordingFileWriter == null)
                {
                    return;
                }

                Guid stream = dataEventArgs.StreamID.Guid;
                try
                {
                    // Data types not matched below fall through and are not written.
                    switch (dataEventArgs)
                    {
                        case DataPacketEventArgs packet:
                            recordingFileWriter.WritePacket(stream, packet.DataPacket);
                            break;
                        case DataSegmentEventArgs segment:
                            recordingFileWriter.WriteSegment(stream, segment.Segment);
                            break;
                        case DataSweepsEventArgs sweeps:
                            // All sweeps of all entries are flattened, and each is written as a
                            // segment.
                            foreach (var sweep in sweeps.Sweeps.Values.SelectMany(s => s))
                            {
                                recordingFileWriter.WriteSegment(stream, sweep);
                            }
                            break;
                        case EventTimestampsEventArgs evt:
                            recordingFileWriter.WriteEvent(stream, evt.Event);
                            break;
                        case SpikeTimestampsEventArgs timeStamps:
                            recordingFileWriter.WriteTimeStamps(stream, timeStamps.Timestamp);
                            break;
                    }
                }
                catch (IOException e)
                {
                    // Only the message is kept here; the error event and the stop run after the
                    // lock is left.
                    writeError = e.Message;
                }
            }

            if (writeError != null)
            {
                EvtRecorderError?.Invoke(new RecorderErrorEventArgs(writeError));
                // Closes what was written so far; StopRecorder takes the lock itself.
                StopRecorder(true, false);
            }
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            recorderViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }
    }
}
