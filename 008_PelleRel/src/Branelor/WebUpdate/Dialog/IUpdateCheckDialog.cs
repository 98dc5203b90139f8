namespace Branelor.WebUpdate.Dialog
{
  using System;

  /// <summary>
  /// Dialog that shows the result of an update check.
  /// </summary>
  public interface IUpdateCheckDialog
  {
    /// <summary>
    /// Raised when the setup file of the newest version has been downloaded.
    /// </summary>
    event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

    /// <summary>
    /// Shows the dialog without waiting for it to close.
    /// </summary>
    void Show();

    /// <summary>
    /// Shows the dialog modal; returns true if the user has downloaded the update.
    /// </summary>
    bool ShowDialog();

    /// <summary>
    /// Fills the dialog with the result of the check, or with the error message if the check failed.
    /// </summary>
    void Initialize(UpdateInfo info, bool modal, bool isError, string msg);
  }
}
