/*
 * Shows the outcome of an update check and lets the user save the setup file of the newest
 * version. Initialize takes the check result and whether the dialog runs modally. It fills the
 * message, website link, release notes and download button. Download asks for a target path and
 * fetches the file through a WebUpdateClient that uses the settings' proxy. It then raises
 * EvtFileDownloadFinished and closes. CloseDialog ends a modal dialog by setting DialogResult and
 * a modeless one by calling Close.
 */
namespace Branelor.WebUpdate.Dialog
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;

  /// <summary>
  /// WinForms dialog that shows the result of an update check and downloads the setup file of the newest version.
  /// </summary>
  public class UpdateCheckDialog : Form, IUpdateCheckDialog
  {
    private readonly WebUpdateSettings settings;
    private UpdateInfo info;
    private bool modal;

    private Label labelMessage;
    private LinkLabel linkLabelWebsite;
    private TextBox textBoxReleaseNotes;
    private Button buttonDownload;
    private Button buttonClose;

    public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

    public UpdateCheckDialog(WebUpdateSettings settings)
    {
      this.settings = settings;

      InitializeComponent();
      Text = SoftwareName.Get(settings.SoftwareName) + " - Check for updates";
      labelMessage.Text = "Checking for updates...";
    }

    bool IUpdateCheckDialog.ShowDialog()
    {
      // Gives true only for a close with DialogResult.OK, which CloseDialog sets after a finished
      // download; Close or Cancel gives false.
      return ShowDialog() == DialogResult.OK;
    }

    public void Initialize(UpdateInfo info, bool modal, bool isError, string msg)
    {
      this.info = info;
      this.modal = modal;

      // These are reset first so that a repeated Initialize keeps no link, notes or enabled
      // download button from an earlier result.
      buttonDownload.Enabled = false;
      linkLabelWebsite.Visible = false;
      textBoxReleaseNotes.Text = "";

      // A null info is handled as an error here, so every later line can dereference info.
      if (isError || info == null)
      {
        labelMessage.Text = "Error checking for update:" + Environment.NewLine + msg;
        return;
      }

      if (info.SoftwareUrls?.Website != null)
      {
        linkLabelWebsite.Text = info.SoftwareUrls.Website.AbsoluteUri;
        linkLabelWebsite.Visible = true;
      }

      if (!info.HasNewerVersion())
      {
        labelMessage.Text = "Version " + info.ReferenceVersion + " is up to date.";
        return;
      }

      var newest = info.NewestVersion;
      var message = new StringBuilder();
      message.Append("Version " + newest.Version + " is available (installed: " + info.ReferenceVersion + ").");
      switch (info.GetHighestUpdateLevel())
      {
        case VersionInfo.enUpdateLevel.Critical:
          message.AppendLine().Append("This is a critical update.");
          break;
        case VersionInfo.enUpdateLevel.ForcedUpdate:
          message.AppendLine().Append("This update is required.");
          break;
      }
      if (!string.IsNullOrEmpty(newest.CustomMessage))
      {
        message.AppendLine().Append(newest.CustomMessage);
      }
      labelMessage.Text = message.ToString();

      // newest first; XML hands the notes on with "\n" line ends, the text box needs "\r\n"
      var notes = new StringBuilder();
      foreach (var version in info.GetNewerVersions().AsEnumerable().Reverse())
      {
        notes.AppendLine(version.Version.ToString());
        // CRLF is first folded to LF so that the second Replace turns each line end into exactly
        // one Environment.NewLine, instead of leaving a stray CR before it.
        notes.AppendLine((version.ReleaseNotes ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        notes.AppendLine();
      }
      textBoxReleaseNotes.Text = notes.ToString();

      // Download stays off without a setup file, because OnDownloadClick reads its path and URI.
      buttonDownload.Enabled = newest.SetupFile != null;
    }

    private async void OnDownloadClick(object sender, EventArgs e)
    {
      var setupFile = info.NewestVersion.SetupFile;
      string fileName;
      using (var saveFileDialog = new SaveFileDialog())
      {
        saveFileDialog.FileName = Path.GetFileName(setupFile.LocalPath);
        if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
        {
          return;
        }
        fileName = saveFileDialog.FileName;
      }

      // The button is off during the await so a second click cannot start a parallel download;
      // only a failure turns it back on.
      buttonDownload.Enabled = false;
      labelMessage.Text = "Downloading " + setupFile.AbsoluteUri + " ...";
      try
      {
        using (var client = new WebUpdateClient() { Proxy = settings.Proxy })
        {
          await client.DownloadFileTaskAsync(setupFile, fileName);
        }
      }
      catch (Exception ex)
      {
        // On failure the dialog stays open and shows the error, with the button enabled again so
        // the user can retry.
        labelMessage.Text = "Download failed:" + Environment.NewLine + ex.Message;
        buttonDownload.Enabled = true;
        return;
      }

      EvtFileDownloadFinished?.Invoke(this, new FileDownloadFinishedEventArgs(fileName));
      CloseDialog(DialogResult.OK);
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
      CloseDialog(DialogResult.Cancel);
    }

    private void CloseDialog(DialogResult result)
    {
      if (modal)
      {
        DialogResult = result;
      }
      else
      {
        Close();
      }
    }

    private void OnWebsiteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Process.Start(new ProcessStartInfo(info.SoftwareUrls.Website.AbsoluteUri) { UseShellExecute = true });
    }

    private void InitializeComponent()
    {
      var buttons = new FlowLayoutPanel();
      labelMessage = new Label();
      linkLabelWebsite = new LinkLabel();
      textBoxReleaseNotes = new TextBox();
      buttonDownload = new Button();
      buttonClose = new Button();

      labelMessage.Dock = DockStyle.Top;
      labelMessage.Height = 64;
      labelMessage.Padding = new Padding(8);

      linkLabelWebsite.Dock = DockStyle.Top;
      linkLabelWebsite.Height = 24;
      linkLabelWebsite.Padding = new Padding(8, 0, 8, 0);
      linkLabelWebsite.Visible = false;
      linkLabelWebsite.LinkClicked += OnWebsiteLinkClicked;

      textBoxReleaseNotes.Dock = DockStyle.Fill;
      textBoxReleaseNotes.Multiline = true;
      textBoxReleaseNotes.ReadOnly = true;
      textBoxReleaseNotes.ScrollBars = ScrollBars.Vertical;

      buttonDownload.Text = "Download";
      buttonDownload.AutoSize = true;
      buttonDownload.Enabled = false;
      buttonDownload.Click += OnDownloadClick;
      buttonClose.Text = "Close";
      buttonClose.Click += OnCloseClick;

      buttons.Dock = DockStyle.Bottom;
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Height = 36;
      buttons.Controls.Add(buttonClose);
      buttons.Controls.Add(buttonDownload);

      // docked from the last added on: buttons at the bottom, message above the link, notes fill the rest
      Controls.Add(textBoxReleaseNotes);
      Controls.Add(linkLabelWebsite);
      Controls.Add(labelMessage);
      Controls.Add(buttons);

      CancelButton = buttonClose;
      ClientSize = new System.Drawing.Size(480, 360);
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
    }
  }
}
