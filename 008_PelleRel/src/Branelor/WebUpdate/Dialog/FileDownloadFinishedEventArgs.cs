/*
 * Carries the name of a downloaded file to handlers of a download-finished event.
 */
namespace Branelor.WebUpdate.Dialog
{
  using System;

public class FileDownloadFinishedEventArgs : EventArgs
{
  public FileDownloadFinishedEventArgs(string fileName)
  {
    FileName = fileName;
  }

  public string FileName { get; set; }
}
}
