using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
  /// <summary>
  /// Generic client class that handles communication with a named pipe server
  /// </summary>
  public class PipeClient : BaseClientServer<PipeEndpoint>
  {
    /// <summary>
    /// Time in ms to wait for the pipes of the server
    /// </summary>
    private const int connectTimeout = 1000;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="commandInterface">Command interface that shall be used for communication</param>
    /// <param name="config">Client configuration</param>
    public PipeClient(BaseCommunicator commandInterface, PipeClientConfig config) : base(commandInterface, config)
    { }

    /// <summary>
    /// Connects to the pipes of the server
    /// </summary>
    protected override async Task<enConnectionResult> ConnectAsync()
    {
      // The outgoing pipe connects first; because && short-circuits, the incoming pipe is never
      // tried when that fails.
      var success = interfaceOut.Connect(connectTimeout) && interfaceIn.Connect(connectTimeout);

      // A stop requested while the connects were waiting wins: Cancelled is returned even if both
      // pipes did connect.
      if (stopConnecting || ctsIncoming.IsCancellationRequested || ctsOutgoing.IsCancellationRequested)
      {
        return enConnectionResult.Cancelled;
      }

      if (success && interfaceIn.State == enState.Connected && interfaceOut.State == enState.Connected)
      {
        if (await Handshake())
        {
          // The read thread starts only after a successful handshake, so the handshake packets are
          // read inside Handshake itself.
          StartReadThread();
          return enConnectionResult.Connected;
        }
      }
      return enConnectionResult.Error;
    }

    /// <summary>
    /// Offers the own protocol to the server, checks the server's answer and confirms it
    /// </summary>
    private async Task<bool> Handshake()
    {
      // The client always speaks first by offering its protocol; the server answers, then the
      // client confirms.
      await WriteHandshakePacket(true);

      if (ctsOutgoing.Token.IsCancellationRequested)
        return false;

      // A null packet means no usable answer from the server.
      var serverPacket = await ReadHandshakePacket();
      var success = serverPacket != null;

      if (ctsIncoming.Token.IsCancellationRequested)
        return false;

      // The confirmation is sent even on failure, carrying false, so the server learns the
      // handshake did not succeed.
      await WriteHandshakePacket(success);

      if (success)
      {
        ConnectedHostname = serverPacket.HostName;
        ConnectedSoftware = serverPacket.SoftwareName;
      }
      return success;
    }
  }
}
