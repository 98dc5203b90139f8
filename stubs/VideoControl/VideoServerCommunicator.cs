// Stand-in for the VideoControl camera program: the server side of IVideoCommunicationProtocol, to be run
// on this project's own PipeServer. Written from the contract and its client (VideoCommunicator, 013's
// RemoteVideoSync); it is not the vendor's code and drives no camera.

using System;
using Branelor.ProcessCommunication;
using Branelor.VideoControl.Sync;

namespace Branelor.VideoControl
{
    /// <summary>
    /// Server side of the video protocol: sends the camera settings to the client and takes its answers.
    /// Serve it with <c>new PipeServer(communicator, new PipeServerConfig(name, PipeNames.VideoControlIncoming, PipeNames.VideoControlOutgoing))</c>.
    /// </summary>
    public class VideoServerCommunicator : BaseCommunicator, IVideoCommunicationProtocol
    {
        public VideoServerCommunicator() : base(true)
        {
        }

        /// <summary>The client took the file name sent with SetFileName.</summary>
        public event Action EvtReceivedFileName;

        /// <summary>The client answered ServerRequestTest with the square of its argument.</summary>
        public event Action<int> EvtClientAnswerTest;

        /// <summary>The client answered RequestSyncPossible.</summary>
        public event Action<bool> EvtSyncPossible;

        /// <summary>The client started a recording: file guid and suite instance index.</summary>
        public event Action<Guid, int> EvtRecordingStarted;

        // Server to client: sent over the pipe

        public void SetFrameRate(int frameRate)
        {
            SendOnExecute(Args(frameRate));
        }

        public void SetFileName(string baseFileName)
        {
            SendOnExecute(Args(baseFileName));
        }

        public void SetNumVideoControlCameras(int numCameras)
        {
            SendOnExecute(Args(numCameras));
        }

        public void EnableSynchronization(bool enable)
        {
            SendOnExecute(Args(enable));
        }

        public void ServerAnswerTest(int argument)
        {
            SendOnExecute(Args(argument));
        }

        public void ServerRequestTest(int argument)
        {
            SendOnExecute(Args(argument));
        }

        public void RequestSyncPossible()
        {
            SendOnExecute();
        }

        // Client to server: called when the client's command arrives

        public void ReceivedFileName()
        {
            EvtReceivedFileName?.Invoke();
        }

        public void ClientRequestTest(int argument)
        {
            ServerAnswerTest(argument * argument);
        }

        public void ClientAnswerTest(int argument)
        {
            EvtClientAnswerTest?.Invoke(argument);
        }

        public void SyncPossible(bool possible)
        {
            EvtSyncPossible?.Invoke(possible);
        }

        public void RecordingStarted(Guid fileGuid, int suiteInstanceIndex)
        {
            EvtRecordingStarted?.Invoke(fileGuid, suiteInstanceIndex);
        }
    }
}
