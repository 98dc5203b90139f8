/*
 * Connects the client to the camera server in both directions. Calls from the server (frame rate,
 * base file name, number of cameras, sync enabled, sync-possible query) become events for the
 * client's handlers, and the client's calls go back through SendOnExecute with their arguments.
 * The file name is acknowledged right after its event handlers have run, and the sync-possible
 * query is answered by a call to SyncPossible. A connection test pairs ExecuteTest with
 * ServerAnswerTest: the caller sends a number and blocks on a wait handle until the server's
 * square arrives or 5000 ms pass.
 */
using System;
using System.Threading;
using Branelor.ProcessCommunication;
using CaldaNor;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Client side of the video protocol: receives the settings of the VideoControl camera server
    /// and tells it about the recordings.
    /// </summary>
    public class VideoCommunicator : BaseCommunicator, IVideoCommunicationProtocol
    {
        public class FrameRateEventArgs : EventArgs
        {
            public FrameRateEventArgs(int frameRate)
            {
                FrameRate = frameRate;
            }

            public int FrameRate { get; }
        }

        public class NumCameraEventArgs : EventArgs
        {
            public NumCameraEventArgs(int numCameras)
            {
                NumCameras = numCameras;
            }

            public int NumCameras { get; }
        }

        public class SyncEnabledEventArgs : EventArgs
        {
            public SyncEnabledEventArgs(bool enabled)
            {
                Enabled = enabled;
            }

            public bool Enabled { get; }
        }

        public class FileNameEventArgs : EventArgs
        {
            public FileNameEventArgs(string baseFileName)
            {
                BaseFileName = baseFileName;
            }

            public string BaseFileName { get; }
        }

        /// <summary>
        /// Time in ms to wait for the answer of the server in <see cref="ExecuteTest"/>.
        /// </summary>
        private const int testTimeout = 5000;

        /// <summary>
        /// Set by ServerAnswerTest when the server's answer arrives; ExecuteTest resets it before
        /// each request and blocks on it.
        /// </summary>
        private readonly ManualResetEventSlim waitTestAnswer = new ManualResetEventSlim(false);
        /// <summary>
        /// Written by ServerAnswerTest before the wait handle is set, so ExecuteTest reads it only
        /// after its wait has succeeded.
        /// </summary>
        private int testAnswer;

        public VideoCommunicator() : base(false)
        {
        }

        public event EventHandler<FrameRateEventArgs> EvtSetFrameRate;
        public event EventHandler<FileNameEventArgs> EvtSetFileName;
        public event EventHandler<NumCameraEventArgs> EvtSetNumCameras;
        public event EventHandler<SyncEnabledEventArgs> EvtSetSyncEnabled;

        /// <summary>
        /// The server asks whether a synchronized recording is possible: answer with <see cref="SyncPossible"/>.
        /// </summary>
        public event EventHandler<EventArgs> EvtRequestIsSyncPossible;

        #region Server to client

        public void SetFrameRate(int frameRate)
        {
            EvtSetFrameRate?.Invoke(this, new FrameRateEventArgs(frameRate));
        }

        public void SetFileName(string baseFileName)
        {
            EvtSetFileName?.Invoke(this, new FileNameEventArgs(baseFileName));
            // The acknowledgement is sent only after every handler of the event has returned.
            ReceivedFileName();
        }

        public void SetNumVideoControlCameras(int numCameras)
        {
            EvtSetNumCameras?.Invoke(this, new NumCameraEventArgs(numCameras));
        }

        public void EnableSynchronization(bool enable)
        {
            EvtSetSyncEnabled?.Invoke(this, new SyncEnabledEventArgs(enable));
        }

        public void ServerAnswerTest(int argument)
        {
            testAnswer = argument;
            // Releases the thread blocked in ExecuteTest.
            waitTestAnswer.Set();
        }

        public void ServerRequestTest(int argument)
        {
            // Answers a test started by the server with the square of its number, as this side
            // expects in ExecuteTest; for example, 7 is answered with 49.
            ClientAnswerTest(argument * argument);
        }

        public void RequestSyncPossible()
        {
            EvtRequestIsSyncPossible?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Client to server

        public void ReceivedFileName()
        {
            SendOnExecute();
        }

        public void ClientRequestTest(int argument)
        {
            SendOnExecute(Args(argument));
        }

        public void ClientAnswerTest(int argument)
        {
            SendOnExecute(Args(argument));
        }

        public void SyncPossible(bool possible)
        {
            SendOnExecute(Args(possible));
        }

        public void RecordingStarted(Guid fileGuid, int suiteInstanceIndex)
        {
            SendOnExecute(Args(fileGuid, suiteInstanceIndex));
        }

        #endregion

        /// <summary>
        /// Tests the connection: sends a number to the server and waits for its square.
        /// </summary>
        public ResultTuple ExecuteTest()
        {
            // The upper bound is exclusive, so the largest number is 46340, whose square
            // 2,147,395,600 still fits in an int; 46341 squared would exceed int.MaxValue
            // (2,147,483,647).
            int argument = new Random().Next(2, 46341);
            // Reset before sending so that only the answer to this request ends the wait.
            waitTestAnswer.Reset();
            ClientRequestTest(argument);

            // Wait returns false when no answer has set the handle within the timeout.
            if (!waitTestAnswer.Wait(testTimeout))
            {
                return ResultTuple.CreateFailTuple("No answer from the server within " + testTimeout + " ms");
            }
            // For example, a request with 12 passes only if 144 comes back.
            if (testAnswer != argument * argument)
            {
                return ResultTuple.CreateFailTuple("Wrong answer from the server: expected " + argument * argument + ", received " + testAnswer);
            }
            return ResultTuple.CreateOkTuple();
        }
    }
}
