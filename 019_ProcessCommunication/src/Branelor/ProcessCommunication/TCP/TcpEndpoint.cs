namespace Branelor.ProcessCommunication.TCP
{
  /// <summary>
  /// Endpoint of a TCP connection
  /// </summary>
  public class TcpEndpoint : IEndpoint
  {
    /// <summary>
    /// Host name of server (".": localhost, hostname: remote computer)
    /// </summary>
    public string ServerHostName { get; set; }
  }
}
