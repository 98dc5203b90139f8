/*
 * Collects a proxy address, user name and password in a small WinForms dialog and builds the proxy
 * for the next request from them. Populate is meant to run before the dialog is shown: it fills
 * the fields and remembers the proxy used so far. OK then sets Proxy to one of two proxies, and
 * both get credentials from the fields. With no address typed, it reuses the remembered proxy, or
 * the system proxy when none was remembered. With an address, it creates a new WebProxy.
 */
namespace Branelor.WebUpdate.Dialog
{
  using System;
  using System.Net;
  using System.Windows.Forms;

  /// <summary>
  /// Asks for the proxy and its credentials when the proxy demands authentication (HTTP 407).
  /// </summary>
  public class ProxyDialog : Form
  {
    private TextBox textBoxAddress;
    private TextBox textBoxUser;
    private TextBox textBoxPassword;
    private Button buttonOk;
    private Button buttonCancel;

    private IWebProxy populatedProxy;

    /// <summary>
    /// Gets the proxy with the entered credentials; set when the dialog is closed with OK.
    /// </summary>
    public IWebProxy Proxy { get; private set; }

    public ProxyDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Fills the fields from the proxy used so far.
    /// </summary>
    public void Populate(IWebProxy proxy)
    {
      populatedProxy = proxy;

      var webProxy = proxy as WebProxy;
      if (webProxy?.Address != null)
      {
        textBoxAddress.Text = webProxy.Address.ToString();
      }

      var credential = proxy.Credentials as NetworkCredential;
      if (credential != null)
      {
        textBoxUser.Text = credential.UserName;
        textBoxPassword.Text = credential.Password;
      }
    }

    private void OnOkClick(object sender, EventArgs e)
    {
      // no address: the proxy used so far (or the system's) gets the credentials
      if (string.IsNullOrWhiteSpace(textBoxAddress.Text))
      {
        Proxy = populatedProxy ?? WebRequest.GetSystemWebProxy();
      }
      else
      {
        Proxy = new WebProxy(textBoxAddress.Text.Trim());
      }

      // The credentials go onto the chosen proxy object itself, so a reused populated proxy has
      // its former credentials replaced.
      Proxy.Credentials = new NetworkCredential(textBoxUser.Text, textBoxPassword.Text);
    }

    private void InitializeComponent()
    {
      var table = new TableLayoutPanel();
      var buttons = new FlowLayoutPanel();
      textBoxAddress = new TextBox();
      textBoxUser = new TextBox();
      textBoxPassword = new TextBox();
      buttonOk = new Button();
      buttonCancel = new Button();

      table.ColumnCount = 2;
      table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      table.Dock = DockStyle.Fill;
      table.Padding = new Padding(8);
      table.Controls.Add(new Label { Text = "Proxy (host:port):", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
      table.Controls.Add(textBoxAddress, 1, 0);
      table.Controls.Add(new Label { Text = "User name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
      table.Controls.Add(textBoxUser, 1, 1);
      table.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
      table.Controls.Add(textBoxPassword, 1, 2);

      textBoxAddress.Dock = DockStyle.Fill;
      textBoxUser.Dock = DockStyle.Fill;
      textBoxPassword.Dock = DockStyle.Fill;
      textBoxPassword.UseSystemPasswordChar = true;

      buttonOk.Text = "OK";
      buttonOk.DialogResult = DialogResult.OK;
      buttonOk.Click += OnOkClick;
      buttonCancel.Text = "Cancel";
      buttonCancel.DialogResult = DialogResult.Cancel;

      buttons.Dock = DockStyle.Bottom;
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Height = 36;
      buttons.Controls.Add(buttonCancel);
      buttons.Controls.Add(buttonOk);

      Controls.Add(table);
      Controls.Add(buttons);

      AcceptButton = buttonOk;
      CancelButton = buttonCancel;
      ClientSize = new System.Drawing.Size(360, 150);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
      Text = "Proxy authentication required";
    }
  }
}
