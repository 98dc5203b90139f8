/*
 * Adapts WebClient to IWebClient by forwarding the interface's proxy and string download to
 * WebClient's own members.
 */
namespace Branelor.WebUpdate
{
  using System.Net;
  using System.Threading.Tasks;

internal class WebUpdateClient : WebClient, IWebClient
  {
    #region IWebClient

    IWebProxy IWebClient.Proxy
    {
      get => Proxy;
      set => Proxy = value;
    }

    Task<string> IWebClient.DownloadStringTaskAsync(string uri)
    {
      return DownloadStringTaskAsync(uri);
    }

    #endregion
  }
}
