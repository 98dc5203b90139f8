/*
 * Tests the named-pipe link between a server communicator and a client communicator. Each test
 * makes fresh pipe names, starts both ends together through Connect and bounds every wait with
 * PipeWaits. It then checks the handshake result, commands in both directions, refusal by a server
 * that requires a higher protocol version, error packets for commands the server cannot run, and
 * rejection of contracts with an unsupported parameter type or a return value. Events raised on
 * the pipe threads complete Signal sources or fill concurrent collections, and the test thread
 * waits on those.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.ProcessCommunication.Utils;
using Branelor.VideoControl;
using Branelor.VideoControl.Sync;
using Xunit;
using static SolneNor.Tests.PipeWaits;

namespace SolneNor.Tests.ProcessCommunication
{
    /// <summary>A client of "VideoProtocol" 1 that sends a command the server does not know and one with another parameter type.</summary>
    [BranelorCommunicationContract("VideoProtocol", 1)]
    public interface IMismatchedVideoProtocol
    {
        /// <summary>
        /// Sent with a string where the server's command of this name takes an int, so the server
        /// fails to execute it.
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void ClientRequestTest(string argument);

        /// <summary>
        /// A command name the server's contract does not contain.
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void StartCameras();
    }

    public class MismatchedVideoClient : BaseCommunicator, IMismatchedVideoProtocol
    {
        public MismatchedVideoClient() : base(false) { }
        /// <summary>
        /// A failure of either command comes back to the client through EvtError, not as an
        /// exception from this call.
        /// </summary>
        public void ClientRequestTest(string argument) => SendOnExecute(Args(argument));
        public void StartCameras() => SendOnExecute();
    }

    /// <summary>
    /// Its only command takes a DateTime, so constructing a communicator for this contract throws
    /// ArgumentException, as the last test expects.
    /// </summary>
    [BranelorCommunicationContract("TimeProtocol", 1)]
    public interface IUnsupportedTypeProtocol
    {
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void SetStartTime(DateTime start);
    }

    public class UnsupportedTypeClient : BaseCommunicator, IUnsupportedTypeProtocol
    {
        public UnsupportedTypeClient() : base(false) { }
        public void SetStartTime(DateTime start) => SendOnExecute(Args(start));
    }

    [BranelorCommunicationContract("CountProtocol", 1)]
    public interface IReturningProtocol
    {
        /// <summary>
        /// Returns int, which the contract check refuses; the constructor throws before GetCount
        /// can be called.
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        int GetCount();
    }

    public class ReturningClient : BaseCommunicator, IReturningProtocol
    {
        public ReturningClient() : base(false) { }
        public int GetCount() => 0;
    }

    public class PipeCommunicationTests
    {
        private static string UniquePipeName()
        {
            // A GUID per test keeps the pipes of tests running at the same time apart.
            return "SolneNorTest" + Guid.NewGuid().ToString("N");
        }

        private static PipeServer CreateServer(BaseCommunicator communicator, string pipe)
        {
            return new PipeServer(communicator, new PipeServerConfig("VideoControl", pipe + "In", pipe + "Out"));
        }

        private static PipeClient CreateClient(BaseCommunicator communicator, string pipe)
        {
            // The client gets the server's two pipe names in swapped order, pairing each side's In
            // and Out pipe with the other's.
            return new PipeClient(communicator, new PipeClientConfig("SolneNor Experimenter", pipe + "Out", pipe + "In"));
        }

        private static async Task<(enConnectionResult server, enConnectionResult client)> Connect(PipeServer server, PipeClient client)
        {
            var serverStart = server.Start();
            // client.Start runs on a pool thread so it does not wait behind the server's pending
            // start.
            var clientStart = Task.Run(() => client.Start());
            // Each result is awaited through Within, so a stalled handshake fails after
            // PipeWaits.Timeout instead of hanging the test.
            return (await Within(serverStart), await Within(clientStart));
        }

        [Fact(Timeout = 60000)]
        public async Task VideoClientAndServerExchangeCommandsOverNamedPipes()
        {
            string pipe = UniquePipeName();
            var serverSide = new VideoServerCommunicator();
            var clientSide = new VideoCommunicator();
            using var server = CreateServer(serverSide, pipe);
            using var client = CreateClient(clientSide, pipe);
            var clientStates = new ConcurrentQueue<enState>();
            // Handlers run on the pipe's thread, hence the concurrent queue; the last state seen
            // must be Connected.
            client.EvtState += (s, e) => clientStates.Enqueue(e.State);

            var result = await Connect(server, client);

            // The two ends report success with different values: Connected for the server, Success
            // for the client.
            Assert.Equal(enConnectionResult.Connected, result.server);
            Assert.Equal(enConnectionResult.Success, result.client);
            Assert.True(client.IsConnected);
            Assert.Equal(enState.Connected, clientStates.Last());
            // Each side sees the software name the other put in its config.
            Assert.Equal("VideoControl", client.ConnectedSoftware);
            Assert.Equal("SolneNor Experimenter", server.ConnectedSoftware);

            // server to client: each call raises the client's event with the value
            var frameRate = Signal<int>();
            var syncEnabled = Signal<bool>();
            var fileName = Signal<string>();
            var fileNameReceived = Signal<bool>();
            // TrySetResult keeps a repeated event from throwing on an already completed source.
            clientSide.EvtSetFrameRate += (s, e) => frameRate.TrySetResult(e.FrameRate);
            clientSide.EvtSetSyncEnabled += (s, e) => syncEnabled.TrySetResult(e.Enabled);
            clientSide.EvtSetFileName += (s, e) => fileName.TrySetResult(e.BaseFileName);
            serverSide.EvtReceivedFileName += () => fileNameReceived.TrySetResult(true);

            // All three calls are sent before any is awaited; each value is checked on its own, so
            // their order of arrival does not matter.
            serverSide.SetFrameRate(25);
            serverSide.EnableSynchronization(true);
            serverSide.SetFileName("Maus_03 Größe");

            Assert.Equal(25, await Within(frameRate.Task));
            Assert.True(await Within(syncEnabled.Task));
            Assert.Equal("Maus_03 Größe", await Within(fileName.Task));
            Assert.True(await Within(fileNameReceived.Task));

            // client to server
            var recording = Signal<(Guid, int)>();
            serverSide.EvtRecordingStarted += (guid, index) => recording.TrySetResult((guid, index));
            var fileGuid = new Guid("AE8414A9-B657-494F-89C5-11FE3818FCB6");
            clientSide.RecordingStarted(fileGuid, 1);
            Assert.Equal((fileGuid, 1), await Within(recording.Task));

            // the request/answer pairs, both ways: the answer is the square of the request
            Assert.True(clientSide.ExecuteTest().IsOK());
            var clientAnswer = Signal<int>();
            serverSide.EvtClientAnswerTest += answer => clientAnswer.TrySetResult(answer);
            serverSide.ServerRequestTest(7);
            Assert.Equal(49, await Within(clientAnswer.Task));

            // the server asks whether a synchronised recording is possible; the client answers as RemoteVideoSync does
            var syncPossible = Signal<bool>();
            serverSide.EvtSyncPossible += possible => syncPossible.TrySetResult(possible);
            // The client answers from inside the request handler; SyncPossible(false) sends the
            // reply that the server raises as EvtSyncPossible.
            clientSide.EvtRequestIsSyncPossible += (s, e) => clientSide.SyncPossible(false);
            serverSide.RequestSyncPossible();
            Assert.False(await Within(syncPossible.Task));
        }

        [Fact(Timeout = 60000)]
        public async Task ServerRefusesAClientWithAnOlderProtocolVersion()
        {
            string pipe = UniquePipeName();
            using var server = CreateServer(new VideoServerCommunicator(), pipe);
            using var client = CreateClient(new VideoCommunicator(), pipe);
            // With a minimum of 2 the server refuses this client: both ends report Error and
            // neither side ever enters Connected.
            server.MinimumProtocolVersion = 2;
            var states = new ConcurrentQueue<enState>();
            // Both ends log into one queue, so the check below covers server and client states
            // alike.
            server.EvtState += (s, e) => states.Enqueue(e.State);
            client.EvtState += (s, e) => states.Enqueue(e.State);

            var result = await Connect(server, client);

            Assert.Equal(enConnectionResult.Error, result.server);
            Assert.Equal(enConnectionResult.Error, result.client);
            Assert.False(client.IsConnected);
            Assert.DoesNotContain(enState.Connected, states);
        }

        [Fact(Timeout = 60000)]
        public async Task ServerReportsCommandsItCannotExecuteBackToTheClient()
        {
            string pipe = UniquePipeName();
            var clientSide = new MismatchedVideoClient();
            using var server = CreateServer(new VideoServerCommunicator(), pipe);
            using var client = CreateClient(clientSide, pipe);
            // Errors arrive on the pipe thread; the blocking collection lets the test take them
            // with a timeout.
            var errors = new BlockingCollection<ErrorEventArgs>();
            client.EvtError += (s, e) => errors.Add(e);
            var result = await Connect(server, client);
            Assert.Equal(enConnectionResult.Connected, result.client);

            clientSide.StartCameras();                // not in the server's contract
            clientSide.ClientRequestTest("seven");    // the server takes an int here

            var received = new ErrorEventArgs[2];
            for (int i = 0; i < received.Length; i++)
            {
                // TryTake waits up to PipeWaits.Timeout for each error; the two may come in either
                // order, so the checks below look for each command name rather than a position.
                Assert.True(errors.TryTake(out received[i], Timeout), "no error packet from the server");
            }
            Assert.All(received, e => Assert.Equal(enErrorCode.CommandExecuteError, e.ErrorCode));
            Assert.Contains(received, e => e.Message.Contains("StartCameras"));
            Assert.Contains(received, e => e.Message.Contains("ClientRequestTest"));
        }

        [Fact]
        public void ContractWithUnsupportedParameterTypeOrReturnValueIsRejected()
        {
            // Both contract checks run in the constructor: DateTime is refused as a parameter
            // type, and a method returning int breaks the rule the message names.
            Assert.Throws<ArgumentException>(() => new UnsupportedTypeClient());
            var e = Assert.Throws<ProcessCommunicationException>(() => new ReturningClient());
            Assert.Contains("return type void", e.Message);
        }
    }
}
