using Branelor.ProcessCommunication.Utils;
using System;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// General interface for client or server instances
  /// </summary>
  public interface IClientServer
  {
    /// <summary>
    /// Event that informs about occurred errors
    /// </summary>
    event EventHandler<ErrorEventArgs> EvtError;
    /// <summary>
    /// Event that informs about state changes
    /// </summary>
    event EventHandler<StateEventArgs> EvtState;

    /// <summary>
    /// Flag that shows if a connection is active
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Host name of connected server
    /// </summary>
    string ConnectedHostname { get; }

    /// <summary>
    /// Name of connected software
    /// </summary>
    string ConnectedSoftware { get; }

    /// <summary>
    /// Starts communication
    /// </summary>
    /// <param name="serverName">Name of the process that shall be connected</param>
    /// <returns>True: communication is active; False: error occurred</returns>
    Task<enConnectionResult> Start(string serverName = ".");

    /// <summary>
    /// Sends close request to client
    /// </summary>
    /// <param name="waitForClose">True: wait for confirmation response</param>
    void Close(bool waitForClose = true);

    /// <summary>
    /// Frees used resources
    /// </summary>
    void Dispose();
  }
}
