namespace Branelor.WebUpdate
{
  using System.Net;

public class WebUpdateSettings
  { 
    /// <summary>
    /// Simple is an alias of Forms; both give the WinForms dialog.
    /// </summary>
    public enum enDialogStyle { Forms, WPF, Custom, Simple = Forms }

    public const string DefaultSoftwarePathUrl = @"https://download.vendor.example/download_data/software/SoftwareInfo.xml";

    /// <summary>
    /// Gets the software name for which to check updates.
    /// </summary>
    public SoftwareName.enSoftwareName SoftwareName { get; }

    /// <summary>
    /// Gets or sets the URL of the software path file.
    /// </summary>
    public string SoftwarePathUrl { get; set; }

    public enDialogStyle DialogStyle { get; set; }

    public IWebProxy Proxy { get; set; }

    public WebUpdateSettings(SoftwareName.enSoftwareName softwareName)
    {
      this.SoftwareName = softwareName;

      SoftwarePathUrl = DefaultSoftwarePathUrl;
      DialogStyle = enDialogStyle.Forms;
      // Starts with the process-wide default proxy, which is null if that has been cleared.
      Proxy = WebRequest.DefaultWebProxy;
    }
  }
}
