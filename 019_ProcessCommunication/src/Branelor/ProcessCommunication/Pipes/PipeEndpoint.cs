namespace Branelor.ProcessCommunication.Pipes
{
  /// <summary>
  /// Endpoint of a named pipe
  /// </summary>
  public class PipeEndpoint : IEndpoint
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pipeName">Name of the pipe</param>
    public PipeEndpoint(string pipeName)
    {
      PipeName = pipeName;
      // Defaults to the local machine; set ServerHostName afterwards to reach a remote server.
      // Only the client side uses it.
      ServerHostName = ".";
    }

    /// <summary>
    /// Name of the pipe
    /// </summary>
    public string PipeName { get; set; }

    /// <summary>
    /// Host name of server (".": localhost, hostname: remote computer)
    /// </summary>
    public string ServerHostName { get; set; }
  }
}
