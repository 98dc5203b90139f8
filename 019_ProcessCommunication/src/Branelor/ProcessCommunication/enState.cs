namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// Defines communication states for client or server
  /// </summary>
  public enum enState
  {
    /// <summary>
    /// Connection between client and server is established
    /// </summary>
    Connected,
    /// <summary>
    /// Connection between client and server is not established
    /// </summary>
    Disconnected
  }
}
