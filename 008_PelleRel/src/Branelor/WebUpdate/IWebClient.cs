namespace Branelor.WebUpdate
{
  using System;
  using System.Net;
  using System.Threading.Tasks;

  /// <summary>
  /// Web client through which the web update downloads the software path file and the update infos.
  /// </summary>
  public interface IWebClient : IDisposable
  {
    /// <summary>
    /// Gets or sets the proxy used for the downloads.
    /// </summary>
    IWebProxy Proxy { get; set; }

    /// <summary>
    /// Downloads the resource at the given URI as a string.
    /// </summary>
    Task<string> DownloadStringTaskAsync(string uri);
  }
}
