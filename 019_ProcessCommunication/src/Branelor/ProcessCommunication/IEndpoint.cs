namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// Defines interface for endpoint structure, e.g. for Named Pipes
  /// </summary>
  public interface IEndpoint
  {
    /// <summary>
    /// Host name of server (".": localhost, hostname: remote computer)
    /// </summary>
    string ServerHostName { get; set; }
  }
}
