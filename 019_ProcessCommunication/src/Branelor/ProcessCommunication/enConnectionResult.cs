namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// Connection result enumeration
  /// </summary>
  public enum enConnectionResult
  {
    /// <summary>
    /// Successfully connected
    /// </summary>
    Connected,
    /// <summary>
    /// Successfully connected (the same value as Connected)
    /// </summary>
    Success = Connected,
    /// <summary>
    /// Connection was cancelled
    /// </summary>
    Cancelled,
    /// <summary>
    /// Error occurred while connecting
    /// </summary>
    Error
  }
}
