using System;

namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// Type definition for internal communication event
  /// </summary>
  public enum enErrorCode
  {
    /// <summary>
    /// Connect process failed
    /// </summary>
    ConnectionError,
    /// <summary>
    /// Parse received packet failed
    /// </summary>
    PacketParseError,
    /// <summary>
    /// Command could not be executed successfully
    /// </summary>
    CommandExecuteError,
    /// <summary>
    /// Receive stream error
    /// </summary>
    DataReceiveError,
    /// <summary>
    /// Send stream error
    /// </summary>
    DataSendError,
    /// <summary>
    /// Internal error which caused communication abortion
    /// </summary>
    UnknownError,
    /// <summary>
    /// Connection lost (the same value as ConnectionError)
    /// </summary>
    ConnectionReset = ConnectionError,
    /// <summary>
    /// Connection refused (the same value as ConnectionError)
    /// </summary>
    ConnectionRefused = ConnectionError
  }
}
