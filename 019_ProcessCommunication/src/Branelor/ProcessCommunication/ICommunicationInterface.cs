using Branelor.ProcessCommunication.Streams;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
  /// <summary>
  /// Defines connection status event types
  /// </summary>
  public enum enCommunicationInterfaceEvent 
  { 
    /// <summary>
    /// Try to connect, but peer is busy
    /// </summary>
    ConnectionTimeOut, 
    /// <summary>
    /// Task was cancelled by user
    /// </summary>
    TaskCanceled, 
    /// <summary>
    /// Connection failed
    /// </summary>
    BrokenPipe, 
    /// <summary>
    /// Transfer of packet failed due to closed channel
    /// </summary>
    TransferFailed, 
    /// <summary>
    /// Internal unhandled exception occurred
    /// </summary>
    UnhandledException 
  }

  /// <summary>
  /// Defines general interface for communication members
  /// </summary>
  internal interface ICommunicationInterface<T> where T : IEndpoint
  {
    /// <summary>
    /// Connected endpoint
    /// </summary>
    T ConnectedEndpoint { get; }

    /// <summary>
    /// Connection status event
    /// </summary>
    event EventHandler<CommunicationInterfaceStateEventArgs> EvtState;

    /// <summary>
    /// Connection information event throws from internal interface
    /// </summary>
    event EventHandler<CommunicationInterfaceEventEventArgs> EvtEvent;

    /// <summary>
    /// Connection status
    /// </summary>
    enState State { get; }

    /// <summary>
    /// Initializes interface members
    /// </summary>
    /// <param name="endpoint">Endpoint of the connection</param>
    void Initialize(T endpoint);

    /// <summary>
    /// Closes pipe and disposes stream object
    /// </summary>
    void Close();

    /// <summary>
    /// Connects to client process
    /// </summary>
    /// <param name="timeout">Timeout</param>
    /// <returns>True: Connected to client process</returns>
    bool Connect(int timeout);

    /// <summary>
    /// Connects to client process
    /// </summary>
    /// <param name="token">Cancellation token</param>
    Task<bool> ConnectAsync(CancellationToken token);

    /// <summary>
    /// Writes packet to stream.
    /// Possible exceptions: InvalidOperationException, ObjectDisposedException, NotSupportedException, IOException
    /// </summary>
    void WritePacket(Packet packet);

    /// <summary>
    /// Writes command to stream.
    /// Possible exceptions: InvalidOperationException, ObjectDisposedException, NotSupportedException, IOException
    /// </summary>
    /// <param name="packet">Packet</param>
    /// <param name="token">Cancellation token</param>
    Task WritePacketAsync(Packet packet, CancellationToken token);

    /// <summary>
    /// Reads packet from stream.
    /// Possible exceptions: InvalidOperationException, ObjectDisposedException, NotSupportedException, IOException
    /// </summary>
    Packet ReadPacket();

    /// <summary>
    /// Reads packet from stream.
    /// Possible exceptions: IOException, InvalidOperationException, ObjectDisposedException
    /// </summary>
    /// <param name="token">Cancellation token</param>
    Task<Packet> ReadPacketAsync(CancellationToken token);

    /// <summary>
    /// Frees used resources
    /// </summary>
    void Dispose();
  }
}
