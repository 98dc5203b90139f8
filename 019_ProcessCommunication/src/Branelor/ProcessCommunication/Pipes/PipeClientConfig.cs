namespace Branelor.ProcessCommunication.Pipes
{
  /// <summary>
  /// Configuration of a named pipe client
  /// </summary>
  public class PipeClientConfig : BaseClientServerConfig<PipeEndpoint>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="softwareName">Softwarename of your own software</param>
    /// <param name="incomingPipeName">Pipe the client reads from (the outgoing pipe of the server)</param>
    /// <param name="outgoingPipeName">Pipe the client writes to (the incoming pipe of the server)</param>
    public PipeClientConfig(string softwareName, string incomingPipeName, string outgoingPipeName)
      : base(softwareName, false)
    {
      // Names are crosswise to PipeServerConfig: the client's incoming pipe is the server's
      // outgoing one, and vice versa.
      IncomingEndpoint = new PipeEndpoint(incomingPipeName);
      OutgoingEndpoint = new PipeEndpoint(outgoingPipeName);
    }
  }
}
