namespace Branelor.ProcessCommunication.TCP
{
  /// <summary>
  /// TCP communication interface. Only what the communication interface factory uses is here: no client or
  /// server of this library uses TCP endpoints.
  /// </summary>
  internal class TcpWrapper
  {
    private readonly bool isServer;

    /// <summary>
    /// Only stores the role; no connection is created here.
    /// </summary>
    public TcpWrapper(bool isServer)
    {
      this.isServer = isServer;
    }
  }
}
