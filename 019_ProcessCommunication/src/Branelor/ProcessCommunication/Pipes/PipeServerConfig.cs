namespace Branelor.ProcessCommunication.Pipes
{
  /// <summary>
  /// Configuration of a named pipe server
  /// </summary>
  public class PipeServerConfig : BaseClientServerConfig<PipeEndpoint>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="softwareName">Softwarename of your own software</param>
    /// <param name="incomingPipeName">Pipe the server reads from (the outgoing pipe of the client)</param>
    /// <param name="outgoingPipeName">Pipe the server writes to (the incoming pipe of the client)</param>
    /// <param name="maxNumInstances">Maximum number of possible endpoints = maximum number of clients</param>
    public PipeServerConfig(string softwareName, string incomingPipeName, string outgoingPipeName, int maxNumInstances = 1)
      : base(softwareName, true, maxNumInstances)
    {
      // Same pipe names as the client config, but swapped. With the default maxNumInstances of 1,
      // only one client can be connected at a time.
      IncomingEndpoint = new PipeEndpoint(incomingPipeName);
      OutgoingEndpoint = new PipeEndpoint(outgoingPipeName);
    }
  }
}
