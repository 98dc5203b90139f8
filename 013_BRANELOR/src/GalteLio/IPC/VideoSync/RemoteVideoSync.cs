/*
 * Connects this program instance to a video sync server through a pipe client, tracks the
 * connection state and keeps a log that is updated on the UI thread. Initialize must run first: it
 * builds a fresh VideoCommunicator through CreateComm, merges the known host names and creates the
 * PipeClient, whose error and state events feed back into this class. StartClient connects on a
 * worker task, and ProcessConnectionResult turns the outcome into State. Reset or refused
 * connections trigger reconnects, counted by retryCount against MaxReconnectAttempts. Communicator
 * requests are either re-raised as this class's events or answered from InstrumentControl. The
 * enabled flag, set by EnableRemoteSync, decides whether SendRecordingStarted sends anything.
 */
using System;
using System.Threading.Tasks;
using GalteLio.InstrumentManagement;
using Branelor.ProcessCommunication.Pipes;
using Branelor.VideoControl.Sync;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Branelor.ProcessCommunication;
namespace GalteLio.IPC.VideoSync {
    public class RemoteVideoSync: IDisposable {
        /// <summary>
        /// Volatile so that a value written by EnableRemoteSync on one thread is seen when
        /// SendRecordingStarted reads it on another.
        /// </summary>
        private volatile bool enabled;
        private InstrumentControl instrumentControl;
        /// <summary>
        /// Counts reconnect attempts made since the last successful connection;
        /// ProcessConnectionResult resets it to zero on Success.
        /// </summary>
        private int retryCount;
        private bool disposed;

        public event EventHandler<ErrorEventArgs>        EvtError;
        public event EventHandler<StateEventArgs>        EvtState;
        public event EventHandler<VideoCommunicator.FrameRateEventArgs>  EvtSetFrameRate;
        public event EventHandler<VideoCommunicator.NumCameraEventArgs>  EvtSetNumCameras;
        public event EventHandler<VideoCommunicator.SyncEnabledEventArgs> EvtSetSyncEnabled;

        public CommunicationLog Log { get; } = new CommunicationLog();
        public VideoCommunicator   Communicator { get; private set; }
        public IClientServer       Client { get; private set; }
        public enState             State { get; private set; } = enState.Disconnected;
        public int                 MaxReconnectAttempts { get; set; } = 3;
        public string              ServerHostName { get; private set; }
        public ObservableCollection<string> KnownHostnames { get; }
        // Known/previously connected host names list
        public RemoteVideoSync() {
            // Starts with a "Localhost" entry, so the list is never empty before Initialize merges
            // in more names.
            KnownHostnames = new ObservableCollection<string>();
            KnownHostnames.Add("Localhost");
            ServerHostName = "Localhost";
        }

        public void Initialize(InstrumentControl control, List<string> knownHostNames, string lastVideoServer, int instanceIndex) {
            // Re-initializing detaches and disposes the previous client first, so its events no
            // longer reach this instance.
            if(Client != null) {
                CleanupClient();
            }

            CreateComm(new VideoCommunicator());
            instrumentControl = control;

            foreach(string knownHostName in knownHostNames) {
                // The comparison ignores case, so "localhost" is skipped because "Localhost" is
                // already present.
                if(!KnownHostnames.Contains(knownHostName, StringComparer.InvariantCultureIgnoreCase)) {
                    KnownHostnames.Add(knownHostName);
                }
            }

            // A null or empty last server falls back to "Localhost".
            if(string.IsNullOrEmpty(lastVideoServer)) {
                ServerHostName = "Localhost";
            }
            else {
                ServerHostName = lastVideoServer;
            }

            // The displayed instance number is one-based, so instanceIndex 0 appears as "Instance
            // 1".
            var config = new PipeClientConfig($"SolneNor Experimenter (Instance {instanceIndex + 1})", PipeNames.VideoControlOutgoing, PipeNames.VideoControlIncoming);
            Client = new PipeClient(Communicator, config);
            Client.EvtError += OnClientError;
            Client.EvtState += OnClientState;
        }
        private void OnCommSyncEnabled(object sender, VideoCommunicator.SyncEnabledEventArgs e) {
            EvtSetSyncEnabled?.Invoke(sender, e);
        }
        private void OnSetFrameRate(object sender, VideoCommunicator.FrameRateEventArgs e) {
            EvtSetFrameRate?.Invoke(sender, e);
        }
        private void OnSetNumCameras(object sender, VideoCommunicator.NumCameraEventArgs e) {
            EvtSetNumCameras?.Invoke(sender, e);
        }
        private void OnCommSetFileName(object sender, VideoCommunicator.FileNameEventArgs e) {
            // The override is applied only when a recorder exists; otherwise the requested file
            // name is ignored.
            if(instrumentControl.HasRecorder()) {
                instrumentControl.OverrideRecorderFileName(true, e.BaseFileName);
            }
        }
        private void CleanupClient() {
            // Handlers are detached before Close, so events raised while closing do not call back
            // into this class.
            Client.EvtError -= OnClientError;
            Client.EvtState -= OnClientState;

            bool wasConnected = Client.IsConnected;
            if(wasConnected) {
                Client.Close(true);
            }

            Client.Dispose();
        }

        private void CreateComm(VideoCommunicator communicator) {
            // Detaching from the previous communicator prevents its events from being forwarded
            // twice or from a stale object.
            if(Communicator != null) {
                Communicator.EvtSetNumCameras -= OnSetNumCameras;
                Communicator.EvtSetFileName -= OnCommSetFileName;
                Communicator.EvtSetFrameRate -= OnSetFrameRate;
                Communicator.EvtSetSyncEnabled -= OnCommSyncEnabled;
                Communicator.EvtRequestIsSyncPossible -= OnCommIsSyncPossible;
            }
            Communicator = communicator;
            Communicator.EvtSetNumCameras += OnSetNumCameras;
            Communicator.EvtSetFileName += OnCommSetFileName;
            Communicator.EvtSetFrameRate += OnSetFrameRate;
            Communicator.EvtSetSyncEnabled += OnCommSyncEnabled;
            Communicator.EvtRequestIsSyncPossible += OnCommIsSyncPossible;
        }

        private void OnCommIsSyncPossible(object sender, EventArgs e) {
            bool recorderStarted = instrumentControl.IsDataAcquisitionStarted; // Get status local to instance owner to prevent cross-thread calls
            // Reports sync as possible only when data acquisition has started and the recorder has
            // also started; if acquisition has not started, the result is false without checking
            // the recorder.
            bool daqStarted = recorderStarted ? instrumentControl.IsRecorderStarted : false;
            Communicator.SyncPossible(daqStarted);
        }

        /// <summary>
        /// Runs as async void, so reconnect failures surface only through the log, State and
        /// EvtError. Errors with other codes are only logged.
        /// </summary>
        private async void OnClientError(object sender, Branelor.ProcessCommunication.ErrorEventArgs e) {
            if(disposed) return;
            // Handle errors
            WriteToLog(($"Client error: {e.Message}"), LogEntry.enType.Error);
            if(e.ErrorCode == enErrorCode.ConnectionReset || e.ErrorCode == enErrorCode.ConnectionRefused) {
                SetState(enState.Disconnected);

                // Attempt connection if not exceeded number of retries
                if(retryCount < MaxReconnectAttempts) {
                    retryCount++;
                    await StartClient(ServerHostName);
                }
                else {
                    ProcessClientError($"Connection failed, because of error: {e.Message}");
                }
            }
        }
        /// <summary>
        /// Requires Initialize to have run, because Client is null until then.
        /// </summary>
        public async Task StartClient(string hostname) {
            if(disposed) return;
            WriteToLog($"Connecting client to {hostname}...");
            ServerHostName = hostname;
            enConnectionResult result = enConnectionResult.Error;
            try {
                // StartNew wraps the task returned by Client.Start, so the outer await yields that
                // inner task and the second await yields its result. Any exception is swallowed,
                // leaving result as Error.
                result = await await Task.Factory.StartNew(() => Client.Start(hostname));
            }
            catch(Exception) { }
            ProcessConnectionResult(result, hostname);
        }

        private void ProcessConnectionResult(enConnectionResult result, string hostname) {
            switch(result) {
                case enConnectionResult.Success:
                    WriteToLog($"Connected successfully to {Client.ConnectedHostname}", LogEntry.enType.Success);
                    retryCount = 0;
                    SetState(enState.Connected);
                    break;
                case enConnectionResult.Cancelled:
                    WriteToLog($"Connection to {hostname} cancelled");
                    SetState(enState.Disconnected);
                    break;
                case enConnectionResult.Error:
                    WriteToLog($"Error connecting to {hostname}!", LogEntry.enType.Error);
                    SetState(enState.Disconnected);
                    break;
                default:
                    // Only reached if enConnectionResult gains a value that has no case here.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        private void OnClientState(object sender, Branelor.ProcessCommunication.StateEventArgs e) {
            // Every client state other than Connected maps to Disconnected.
            SetState(e.State == Branelor.ProcessCommunication.enState.Connected ? enState.Connected : enState.Disconnected);
            if(e.State == Branelor.ProcessCommunication.enState.Disconnected) {
                // Clears the enabled flag and stops any recorder file-name override, so recordings
                // are not reported to a server that has gone away.
                EnableRemoteSync(false); // Notify instrument that it is no longer synced
            }
        }
        private void SetState(enState state) {
            State = state;
            EvtState?.Invoke(this, new StateEventArgs(state));
        }
        public void WriteToLog(string message, LogEntry.enType type = LogEntry.enType.Info) {
            // Dispatcher.Invoke blocks until the entry is added on the UI thread. When
            // Application.Current is null, the message is dropped.
            Application.Current?.Dispatcher.Invoke(new Action<LogEntry>(Log.Add), new LogEntry(DateTime.Now, message, type));
        }

        private void ProcessClientError(string message) {
            WriteToLog(message, LogEntry.enType.Error);
            EvtError?.Invoke(this, new ErrorEventArgs(message));
        }
        public async Task ExecuteTest() {
            WriteToLog("Starting connection test...");
            // The test runs on a worker thread so that the caller is not blocked while the
            // communicator waits for the server.
            var result = await Task.Factory.StartNew(() => Communicator.ExecuteTest());
            if(result.IsOK()) {
                WriteToLog("Test successful!", LogEntry.enType.Success);
            }
            else {
                WriteToLog($"Test failed: {result.Message}", LogEntry.enType.Error);
            }
        }

        public void EnableRemoteSync(bool enable) {
            enabled = enable;
            // The override is cleared only when sync is being disabled; enabling sync only sets
            // the flag.
            if(!enable && instrumentControl.HasRecorder()) {
                instrumentControl.OverrideRecorderFileName(false, null); // Stops override in case video sync already disabled before instrument recorder start
            }
        }

        public void SendRecordingStarted(Guid fileGuid, int instanceIndex) {
            // Nothing is sent unless EnableRemoteSync(true) was called and no disconnect has reset
            // the flag since.
            if(enabled) {
                Communicator.RecordingStarted(fileGuid, instanceIndex);
            }
        }

        /// <summary>
        /// Nested type, so it is distinct from the library's ErrorEventArgs used in OnClientError.
        /// </summary>
        public class ErrorEventArgs : EventArgs {
            public ErrorEventArgs(string message) => Message = message;
            public string Message { get; set; }
        }
        public class StateEventArgs : EventArgs {
            public StateEventArgs(enState state) => State = state;
            public enState State { get; }
        }
        public enum enState { Connected, Disconnected }

        public void Dispose() {
            // Guarded so that repeated calls clean up the client only once; the flag also stops
            // later StartClient calls and pending error handlers.
            if(!disposed) {
                disposed = true;
                if(Client != null) {
                    CleanupClient();
                }
            }
        }
    }
}
