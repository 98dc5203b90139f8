using System;
using System.Linq;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// VideoCommunicator receives every ServerToClient method and turns it into an event or a
    /// reply, and it sends every ClientToServer method. The test pairs carry squares as int, so
    /// test arguments must stay within 46340 in magnitude.
    /// </summary>
    [BranelorCommunicationContract("VideoProtocol", 1)]
    public interface IVideoCommunicationProtocol
    {
        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void SetFrameRate(int frameRate);

        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void SetFileName(string baseFileName);

        /// <summary>
        /// The client sends this right after the handlers of SetFileName have run, as its
        /// acknowledgement.
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void ReceivedFileName();

        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void SetNumVideoControlCameras(int numCameras);


        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void EnableSynchronization(bool enable);

        /// <summary>
        /// This message tests the transfer of an integer value from client to server
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void ClientRequestTest(int argument);

        /// <summary>
        /// The parameter number is the square of the argument of the ClientRequestTest().
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void ServerAnswerTest(int argument);

        /// <summary>
        /// This message tests the transfer of an integer value from server to client
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void ServerRequestTest(int argument);

        /// <summary>
        /// The parameter number is the square of the argument of the ServerRequestTest().
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void ClientAnswerTest(int argument);


        /// <summary>
        /// On the client this raises EvtRequestIsSyncPossible; the handler is expected to answer
        /// with SyncPossible.
        /// </summary>
        [BranelorCommandExchange(enOperationDirection.ServerToClient)]
        void RequestSyncPossible();

        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void SyncPossible(bool possible);

        [BranelorCommandExchange(enOperationDirection.ClientToServer)]
        void RecordingStarted(Guid fileGuid, int suiteInstanceIndex);


    }



}
