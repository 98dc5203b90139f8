using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.VideoControl;
using Branelor.VideoControl.Sync;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.VideoSync;
using Xunit;
using static SolneNor.Tests.PipeWaits;

namespace SolneNor.Tests.GalteLio
{
    public class RemoteVideoSyncTests
    {
        [Fact(Timeout = 60000)]
        public async Task ExperimenterTakesTheVideoServerSettingsAndAnswersIt()
        {
            // the pipe names are settings of IxbeNia: unique names keep this test off a VideoControl running on this machine
            string incoming = PipeNames.VideoControlIncoming, outgoing = PipeNames.VideoControlOutgoing;
            // A fresh Guid per run keeps two runs of this test from sharing a pipe.
            string pipe = "SolneNorTest" + Guid.NewGuid().ToString("N");
            PipeNames.VideoControlIncoming = pipe + "In";
            PipeNames.VideoControlOutgoing = pipe + "Out";
            // The pipe names are static, so the finally block restores them even when an assertion
            // fails.
            try
            {
                var serverSide = new VideoServerCommunicator();
                using var server = new PipeServer(serverSide, new PipeServerConfig("VideoControl", PipeNames.VideoControlIncoming, PipeNames.VideoControlOutgoing));
                var control = new InstrumentControl { IsDataAcquisitionStarted = true, IsRecorderStarted = true };
                // disposed before the server: a client that loses its server reports the error through WPF's dispatcher
                using var sync = new RemoteVideoSync();
                // "localhost" is stored as "Localhost", and the first host becomes the server
                // host; with 1 passed here, the server sees "Instance 2".
                sync.Initialize(control, new List<string> { "localhost", "VideoPC" }, null, 1);

                Assert.Equal(new[] { "Localhost", "VideoPC" }, sync.KnownHostnames);
                Assert.Equal("Localhost", sync.ServerHostName);

                var frameRate = Signal<int>();
                var cameras = Signal<int>();
                var syncEnabled = Signal<bool>();
                sync.EvtSetFrameRate += (s, e) => frameRate.TrySetResult(e.FrameRate);
                sync.EvtSetNumCameras += (s, e) => cameras.TrySetResult(e.NumCameras);
                sync.EvtSetSyncEnabled += (s, e) => syncEnabled.TrySetResult(e.Enabled);

                // StartClient(hostname) awaits Client.Start(hostname) after logging through Application.Current (WPF, not here);
                // on Linux a pipe server other than "." is refused, so the host name is "." here
                var serverStart = server.Start();
                // Task.Run keeps the client start from blocking while the server start is still
                // pending; Within bounds every wait.
                var clientStart = await Within(Task.Run(() => sync.Client.Start(".")));
                Assert.Equal(enConnectionResult.Success, clientStart);
                Assert.Equal(enConnectionResult.Connected, await Within(serverStart));
                Assert.Equal(RemoteVideoSync.enState.Connected, sync.State);
                Assert.Equal("SolneNor Experimenter (Instance 2)", server.ConnectedSoftware);

                serverSide.SetFrameRate(30);
                serverSide.SetNumVideoControlCameras(2);
                serverSide.EnableSynchronization(true);
                Assert.Equal(30, await Within(frameRate.Task));
                Assert.Equal(2, await Within(cameras.Task));
                Assert.True(await Within(syncEnabled.Task));

                // data acquisition and recorder are running: a synchronised recording is possible
                var syncPossible = Signal<bool>();
                serverSide.EvtSyncPossible += possible => syncPossible.TrySetResult(possible);
                serverSide.RequestSyncPossible();
                Assert.True(await Within(syncPossible.Task));

                // a recording started before the user enabled remote sync is not sent
                var recording = Signal<(Guid, int)>();
                serverSide.EvtRecordingStarted += (guid, index) => recording.TrySetResult((guid, index));
                // This recording is sent before remote sync is enabled; the signal receiving
                // fileGuid shows it was dropped, not queued.
                sync.SendRecordingStarted(new Guid("11111111-2222-3333-4444-555555555555"), 1);
                sync.EnableRemoteSync(true);
                var fileGuid = new Guid("AE8414A9-B657-494F-89C5-11FE3818FCB6");
                sync.SendRecordingStarted(fileGuid, 1);
                Assert.Equal((fileGuid, 1), await Within(recording.Task));
            }
            finally
            {
                PipeNames.VideoControlIncoming = incoming;
                PipeNames.VideoControlOutgoing = outgoing;
            }
        }
    }
}
