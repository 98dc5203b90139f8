/*
 * Runs the online update check and shows its result in a dialog. CheckForUpdate first downloads
 * the software URL index from Settings.SoftwarePathUrl. It then downloads the update information
 * listed there for Settings.SoftwareName and sets the installed version as the reference. A
 * download that fails with status 407 can prompt for proxy settings and retry; every other failure
 * surfaces as a WebException with a prefixed message. Dialogs created here forward their
 * download-finished events through EvtDownloadFinished.
 */
namespace Branelor.WebUpdate
{
  using System;
  using System.Net;
  using System.Threading.Tasks;
  using System.Windows.Forms;
  using System.Xml.Linq;
  using Dialog;

public class WebUpdate
  {
    private readonly string currentVersion;
    private readonly bool showProxyErrors;

    public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

    public WebUpdateSettings Settings { get; }

    public WebUpdate(WebUpdateSettings settings, string currentVersion, bool showProxyErrors = true)
    {
      this.currentVersion = currentVersion;
      this.showProxyErrors = showProxyErrors;

      Settings = settings;
    }

    public async Task<UpdateInfo> CheckForUpdate()
    {
      var urlFile = await RetrieveSoftwareUrlFile().ConfigureAwait(false);
      if (urlFile != null)
      {
        // The indexer cannot miss, because RetrieveSoftwareUrlFile returns a file only when it
        // contains Settings.SoftwareName and returns null otherwise.
        return await RetrieveUpdateInfo(urlFile.Urls[Settings.SoftwareName]).ConfigureAwait(false);
      }
      else
      {
        throw new WebException("Software URL File not found");
      }
    }

    public async Task ShowDialogAndCheck(IUpdateCheckDialog d = null)
    {
      var dlg = UpdateCheckDialogFactory.CreateDialog(Settings, d);
      dlg.EvtFileDownloadFinished += OnUpdateCheckDialogDownloadFinished;

      dlg.Show();
      try
      {
        // StartNew returns a task that wraps CheckForUpdate's task, hence the double await.
        // Resuming on the captured context lets Initialize run where the dialog was shown.
        UpdateInfo info = await (await Task.Factory.StartNew(CheckForUpdate).ConfigureAwait(true)).ConfigureAwait(true);
        dlg.Initialize(info, false, false, "");
      }
      catch (Exception ex)
      {
        // On failure the dialog is still initialized, with no info and with the exception's
        // message.
        dlg.Initialize(null, false, true, ex.Message);
      }
    }

    /// <summary>
    /// Returns the result of ShowDialog when modal; a non-modal dialog always returns true.
    /// </summary>
    public bool ShowDialogWithCheckResult(UpdateInfo info, bool modal = false, IUpdateCheckDialog d = null)
    {
      var dlg = UpdateCheckDialogFactory.CreateDialog(Settings, d);
      dlg.EvtFileDownloadFinished += OnUpdateCheckDialogDownloadFinished;

      dlg.Initialize(info, modal, false, "");
      if (modal)
      {
        return dlg.ShowDialog();
      }
      else
      {
        dlg.Show();
        return true;
      }
    }

    private void OnUpdateCheckDialogDownloadFinished(object sender, FileDownloadFinishedEventArgs e)
    {
      EvtDownloadFinished?.Invoke(sender, e);
    }

    public async Task<SoftwareUrlFile> RetrieveSoftwareUrlFile()
    {
      try
      {
        using (var client = CreateWebClient())
        {
          var str = await client.DownloadStringTaskAsync(Settings.SoftwarePathUrl).ConfigureAwait(false);
          var urlFile = ParseSoftwarePaths(str);

          if (urlFile.Urls.ContainsKey(Settings.SoftwareName))
          {
            return urlFile;
          }
        }
      }
      catch (WebException ex)
      {
        if (showProxyErrors == false)
        {
          throw new WebException("Software URL File Error: " + ex.Message);
        }

        // If the user answers a 407 response with OK in the proxy dialog, the proxy is updated and
        // the download retries from the start. The retry repeats for as long as the user keeps
        // confirming.
        if (CheckForProxyError(ex))
        {
          return await RetrieveSoftwareUrlFile().ConfigureAwait(false);
        }
        else
        {
          throw new WebException("Software URL File Error: " + ex.Message);
        }
      }
      catch (Exception ex)
      {
        // Other failures, including XML and URI parsing errors, are rewrapped as WebException,
        // keeping only the message.
        throw new WebException("Software URL File Error: " + ex.Message);
      }

      return null;
    }

    private SoftwareUrlFile ParseSoftwarePaths(string softwarePathFileContent)
    {
      var fileContent = new SoftwareUrlFile();
      fileContent.ReadFromString(softwarePathFileContent);

      return fileContent;
    }

    private async Task<UpdateInfo> RetrieveUpdateInfo(SoftwareUrlFile.SoftwareUrls urls)
    {
      try
      { 
        using (var client = CreateWebClient())
        {
          var str = await client.DownloadStringTaskAsync(urls.UpdateInfo.ToString()).ConfigureAwait(false);
          var updateInfo = new UpdateInfo();

          using (var stringReader = new System.IO.StringReader(str))
          {
            var root = XElement.Load(stringReader);
            var parent = root.Element("UpdateInfo");
            updateInfo.Read(parent);
          }
          updateInfo.SoftwareUrls = urls;
          // Unlike the UpdateInfo(string) constructor, this throws on a version it cannot parse,
          // and that failure ends up as an "Update Info Error".
          updateInfo.ReferenceVersion = VersionString.Parse(this.currentVersion);
          return updateInfo;
        }
      }
      catch (WebException ex)
      {
        if (showProxyErrors == false)
        {
          throw new WebException("Update Info Error: " + ex.Message);
        }

        if (CheckForProxyError(ex))
        {
          return await RetrieveUpdateInfo(urls).ConfigureAwait(false);
        }
        else
        {
          throw new WebException("Update Info Error: " + ex.Message);
        }
      }
      catch (Exception ex)
      {
        throw new WebException("Update Info Error: " + ex.Message);
      }
    }

    /// <summary>
    /// Only an HTTP protocol error with status 407 opens the proxy dialog, pre-filled from the
    /// current proxy if there is one. On OK the new proxy is stored both in Settings and as the
    /// process-wide default.
    /// </summary>
    private bool CheckForProxyError(WebException ex)
    {
      if (ex.Status == WebExceptionStatus.ProtocolError)
      {
        var httpResponse = ex.Response as HttpWebResponse;
        if (httpResponse != null)
        {
          if (httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
          {
            var proxyDialog = new ProxyDialog();
            if (Settings.Proxy != null)
            {
              proxyDialog.Populate(Settings.Proxy);
            }

            if (proxyDialog.ShowDialog() == DialogResult.OK)
            {
              Settings.Proxy = proxyDialog.Proxy;
              WebRequest.DefaultWebProxy = Settings.Proxy;
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Reads Settings.Proxy when the client is created, so a retry after the proxy dialog uses the
    /// new proxy.
    /// </summary>
    protected virtual IWebClient CreateWebClient()
    {
      return new WebUpdateClient() { Proxy = Settings.Proxy };
    }
  }
}
