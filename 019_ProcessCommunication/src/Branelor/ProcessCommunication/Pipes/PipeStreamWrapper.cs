/*
 * Creates and owns one named pipe stream, either a server or a client stream depending on the flag
 * fixed at construction. Initialize must run before Stream, Connect or ConnectAsync are used,
 * because those return or cast the field it sets. Close drains and closes only a connected pipe,
 * while Dispose releases the stream once.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
  internal class PipeStreamWrapper : IDisposable
  {
    private bool isServer;
    private readonly int maxNumInstances;
    private PipeStream pipeStream;
    private bool disposed;

    public PipeStream Stream => pipeStream;
    public bool IsConnected => pipeStream?.IsConnected ?? false;

    public PipeStreamWrapper(bool isServer, int maxNumInstances = 1)
    {
      this.isServer = isServer;
      this.maxNumInstances = maxNumInstances;
    }

    public void Initialize(string machineName, string pipeName)
    {
      if (isServer)
      {
        if (!OperatingSystem.IsWindows())
        {
          //Pipe ACLs exist on Windows only
          pipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 131072, 131072);
          return;
        }
        // On Windows the pipe grants the current user full control and the world SID read/write
        // access, so processes under other accounts can open it.
        var ss = new PipeSecurity();
        var sid = WindowsIdentity.GetCurrent().User;
        ss.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.FullControl, AccessControlType.Allow));
        ss.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));

        // Both server branches use byte mode, asynchronous I/O and 131072-byte in and out buffers.
        pipeStream = NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, maxNumInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 131072, 131072, ss);
      }
      else
      {
        // The client stream is only created here; connecting happens later in Connect or
        // ConnectAsync.
        pipeStream = new NamedPipeClientStream(machineName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
      }
    }

    public void Close()
    {
      if (pipeStream is null)
        return;

      // An unconnected stream is neither drained nor closed here and is left for Dispose.
      if (pipeStream.IsConnected)
      {
        if (OperatingSystem.IsWindows()) //not supported on Unix domain sockets
          pipeStream.WaitForPipeDrain();
        pipeStream.Close();
      }
    }

    /// <summary>
    /// The timeout applies only to the client; the server call blocks until a client connects. Both
    /// casts depend on Initialize having created the matching stream type.
    /// </summary>
    public void Connect(int timeout = 1000)
    {
      if (isServer)
        (pipeStream as NamedPipeServerStream).WaitForConnection();
      else
        (pipeStream as NamedPipeClientStream).Connect(timeout);
    }

    public async Task ConnectAsync(CancellationToken token)
    {
      if (isServer)
        await (pipeStream as NamedPipeServerStream).WaitForConnectionAsync(token);
      else
        await (pipeStream as NamedPipeClientStream).ConnectAsync(token);

    }

    public void Dispose()
    {
      // The flag makes repeated Dispose calls do nothing.
      if (!disposed)
      {
        disposed = true;
        pipeStream?.Dispose();
      }
    }
  }
}
