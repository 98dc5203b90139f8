namespace Branelor.ProcessCommunication.Utils
{
  /// <summary>
  /// Sets the direction of data for operations
  /// </summary>
  public enum enOperationDirection
  {
    /// <summary>
    /// Data is sent from server to client
    /// </summary>
    ServerToClient,
    /// <summary>
    /// Data is sent from client to server
    /// </summary>
    ClientToServer
  }
}
