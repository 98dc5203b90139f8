using System;
using System.Threading.Tasks;

using Branelor.ProcessCommunication.Streams;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication.Pipes
{
  /// <summary>
  /// Generic server class that handles communication with one named pipe client
  /// </summary>
  public class PipeServer : BaseClientServer<PipeEndpoint>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="commandInterface">Command interface that shall be used for communication</param>
    /// <param name="config">Server configuration</param>
    public PipeServer(BaseCommunicator commandInterface, PipeServerConfig config) : base(commandInterface, config)
    { }

    /// <summary>
    /// Waits for connection from client
    /// </summary>
    protected override async Task<enConnectionResult> ConnectAsync()
    {
      // Uses & rather than && so both ConnectAsync calls are always awaited, even when the
      // incoming one fails.
      var success = await interfaceIn.ConnectAsync(ctsIncoming.Token) &
            await interfaceOut.ConnectAsync(ctsOutgoing.Token);

      // Cancellation is checked before success, so a stop during connecting reports Cancelled
      // rather than Error.
      if (stopConnecting || ctsIncoming.IsCancellationRequested || ctsOutgoing.IsCancellationRequested)
      {
        return enConnectionResult.Cancelled;
      }

      if (success && interfaceIn.State == enState.Connected && interfaceOut.State == enState.Connected)
      {
        if (await Handshake())
        {
          // The read thread starts only after the handshake, so it cannot consume handshake
          // packets.
          StartReadThread();
          return enConnectionResult.Connected;
        }
      }
      return enConnectionResult.Error;
    }

    /// <summary>
    /// Processes information exchange between client and server to assure client and server should be connected via selected command interface
    /// </summary>
    /// <returns></returns>
    private async Task<bool> Handshake()
    {
      // Handshake order: read the client packet, reply whether it arrived, then read the client's
      // accept or refuse decision.
      var clientPacket = await ReadHandshakePacket();
      var success = clientPacket != null;

      if (ctsIncoming.Token.IsCancellationRequested)
        return false;

      await WriteHandshakePacket(success);

      if (ctsOutgoing.Token.IsCancellationRequested)
        return false;

      clientPacket = await ReadHandshakePacket();

      if (ctsIncoming.Token.IsCancellationRequested)
        return false;

      // A missing or refusing second packet fails the handshake, and host and software names stay
      // unchanged.
      if (clientPacket is null || !clientPacket.AcceptConnection)
      {
        success = false;
      }
      else
      {
        ConnectedHostname = clientPacket.HostName;
        ConnectedSoftware = clientPacket.SoftwareName;
      }
      return success;
    }
  }
}
