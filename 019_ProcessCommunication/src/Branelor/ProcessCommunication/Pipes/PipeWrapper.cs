/*
 * Adapts a PipeStreamWrapper to ICommunicationInterface by putting a PacketStream over its pipe
 * stream. Initialization, connection and closing failures are reported through EvtEvent and
 * EvtState rather than thrown. The expected order is construction, Initialize with an endpoint,
 * Connect or ConnectAsync, packet reads and writes, then Close and Dispose. Packet reads and
 * writes pass exceptions straight to the caller and leave State unchanged.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Branelor.ProcessCommunication.Streams;

namespace Branelor.ProcessCommunication.Pipes
{
  internal class PipeWrapper: IDisposable, ICommunicationInterface<PipeEndpoint>
  {
    private PipeStreamWrapper namedPipe;
    /// <summary>
    /// Set by Initialize; until then it is null, so any read or write call throws
    /// NullReferenceException.
    /// </summary>
    private PacketStream ioStream;

    private bool disposed;

    public event EventHandler<CommunicationInterfaceStateEventArgs> EvtState;
    public event EventHandler<CommunicationInterfaceEventEventArgs> EvtEvent;

    public enState State { get; private set; }
    public PipeEndpoint ConnectedEndpoint { get; private set; }

    public PipeWrapper(bool isServer, int maxNumInstances = 1)
    {
      // State starts as Disconnected and changes only in Initialize on failure, Connect,
      // ConnectAsync and Close.
      State = enState.Disconnected;
      namedPipe = new PipeStreamWrapper(isServer, maxNumInstances);
    }

    public void Initialize(PipeEndpoint endpoint)
    {
      try
      {
        namedPipe.Initialize(endpoint.ServerHostName, endpoint.PipeName);

        ioStream = new PacketStream(namedPipe.Stream);

        ConnectedEndpoint = endpoint;
      }
      catch (Exception X)
      {
        // A failure is reported as UnhandledException, State becomes Disconnected, and
        // ConnectedEndpoint is cleared. As a result, the endpoint is non-null only after a
        // successful Initialize.
        SendEvent(enCommunicationInterfaceEvent.UnhandledException, X.Message);
        SetState(enState.Disconnected, "Error while initializing");
        ConnectedEndpoint = null;
      }
    }

    public void Close()
    {
      try
      {
        // State is set to Disconnected only if closing the pipe and disposing the packet stream
        // both succeed; any exception skips SetState and is only reported as an event.
        namedPipe.Close();

        ioStream?.Dispose();

        SetState(enState.Disconnected, "Pipe closed");
      }
      catch (InvalidOperationException X)
      {
        SendEvent(enCommunicationInterfaceEvent.UnhandledException, X.Message);
      }
      catch (Exception X)
      {
        SendEvent(enCommunicationInterfaceEvent.UnhandledException, X.Message);
      }
    }

    public bool Connect(int timeout)
    {
      try
      {
        namedPipe.Connect(timeout);
      }
      catch (TimeoutException X)
      {
        SendEvent(enCommunicationInterfaceEvent.ConnectionTimeOut, X.Message);
      }
      catch (TaskCanceledException X)
      {
        SendEvent(enCommunicationInterfaceEvent.TaskCanceled, X.Message);
      }
      catch (IOException X)
      {
        SendEvent(enCommunicationInterfaceEvent.BrokenPipe, X.Message);
      }
      catch (ObjectDisposedException X)
      {
        SendEvent(enCommunicationInterfaceEvent.BrokenPipe, X.Message);
      }
      catch (Exception X)
      {
        SendEvent(enCommunicationInterfaceEvent.UnhandledException, X.Message);
      }
      // The result comes from the pipe's actual connection state rather than from whether an
      // exception occurred. For example, a client timeout raises ConnectionTimeOut, then sets
      // Disconnected and returns false.
      SetState(namedPipe.IsConnected ? enState.Connected : enState.Disconnected);

      return namedPipe.IsConnected;
    }

    public async Task<bool> ConnectAsync(CancellationToken token)
    {
      try
      {
        await namedPipe.ConnectAsync(token);
      }
      catch (TimeoutException X)
      {
        SendEvent(enCommunicationInterfaceEvent.ConnectionTimeOut, X.Message);
      }
      catch (TaskCanceledException X)
      {
        // TaskCanceledException derives from OperationCanceledException, so its catch has to come
        // before the next one for the code to compile.
        SendEvent(enCommunicationInterfaceEvent.TaskCanceled, X.Message);
      }
      catch (OperationCanceledException X)
      {
        SendEvent(enCommunicationInterfaceEvent.TaskCanceled, X.Message);
      }
      catch (IOException X)
      {
        SendEvent(enCommunicationInterfaceEvent.BrokenPipe, X.Message);
      }
      catch (Exception X)
      {
        SendEvent(enCommunicationInterfaceEvent.UnhandledException, X.Message);
      }
      SetState(namedPipe.IsConnected ? enState.Connected : enState.Disconnected);

      return namedPipe.IsConnected;
    }

    public void WritePacket(Packet packet)
    {
      ioStream.WritePacket(packet);
    }

    public async Task WritePacketAsync(Packet packet, CancellationToken token)
    {
      await ioStream.WritePacketAsync(packet, token);
    }

    public Packet ReadPacket()
    {
      return ioStream.ReadPacket();
    }

    public async Task<Packet> ReadPacketAsync(CancellationToken token)
    {
      // Cancellation also closes the packet stream, which ends a pending read through the stream
      // and not only through the token. The stream stays closed afterwards. The registration is
      // removed once the read finishes.
      using (token.Register(() => ioStream.Close()))
        return await ioStream.ReadPacketAsync(token);
    }

    private void SendEvent(enCommunicationInterfaceEvent evt, string message = "")
    {
      EvtEvent?.Invoke(this, new CommunicationInterfaceEventEventArgs(evt, message));
    }

    private void SetState(enState state, string message = "")
    {
      // State is assigned before the event fires, so handlers that read State see the new value.
      State = state;
      EvtState?.Invoke(this, new CommunicationInterfaceStateEventArgs(state, message));
    }

    public void Dispose()
    {
      // Repeated calls do nothing. The pipe wrapper is disposed before the packet stream.
      if (!disposed)
      {
        disposed = true;

        namedPipe?.Dispose();
        ioStream?.Dispose();
      }
    }
  }
}
