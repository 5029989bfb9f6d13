using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;

namespace SolvaTra.CredentialManagement.Forms
{
  /// <summary>
  /// The add-in's options: its General page holds the proxy server and the local cache (offline
  /// mode). OK saves both once their checks pass; what is saved is kept in the user's settings.
  /// </summary>
  public sealed class SettingsForm : Form
  {
    /// <summary>
    /// Top-docked controls stack in reverse of the order they are added, so the proxy control,
    /// added after this one, sits above it.
    /// </summary>
    private readonly ProxySettings _proxySettings = new ProxySettings { Dock = DockStyle.Top };
    private readonly OfflineSettings _offlineSettings = new OfflineSettings { Dock = DockStyle.Top };

    public SettingsForm()
    {
      Text = ConfigManager.GlobalConfiguration.ProductDisplayName;
      ClientSize = new System.Drawing.Size(400, 260);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
      var general = new TabPage(GalriTo.Instance.GetStringResource("SettingsForm_SettingsForm_General"));
      // Added before the proxy control so that it is docked below it.
      general.Controls.Add(_offlineSettings);
      general.Controls.Add(_proxySettings);
      var tabs = new TabControl { Dock = DockStyle.Fill };
      tabs.TabPages.Add(general);
      var ok = new Button { Name = "okButton", Text = GalriTo.Instance.GetStringResource("Common_OK"), Left = 230, Top = 6 };
      var cancel = new Button { Text = GalriTo.Instance.GetStringResource("Addin_Cancel"), Left = 315, Top = 6, DialogResult = DialogResult.Cancel };
      // The OK button has no DialogResult, so the dialog stays open until both Save calls return
      // true.
      ok.Click += (sender, e) =>
      {
        // The offline setting is saved only after the proxy passes its checks, so a proxy error
        // leaves both unsaved and the dialog open.
        if (_proxySettings.Save() && _offlineSettings.Save())
          DialogResult = DialogResult.OK;
      };
      var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
      buttons.Controls.AddRange(new Control[] { ok, cancel });
      // The filled tab control is added first so that the bottom-docked button panel is docked
      // first and the tabs take the space left over.
      Controls.Add(tabs);
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;
    }
  }

  /// <summary>
  /// The proxy server the providers' requests go through (ConfigManager.GetProxy): its address,
  /// port, and the user and password where it requires authentication.
  /// </summary>
  public sealed class ProxySettings : UserControl
  {
    private readonly CheckBox _useProxy = new CheckBox { Name = "useProxy", Left = 8, Top = 8, Width = 150 };
    private readonly TextBox _address = new TextBox { Name = "address", Left = 160, Top = 8, Width = 210 };
    private readonly TextBox _port = new TextBox { Name = "port", Left = 160, Top = 36, Width = 60 };
    private readonly CheckBox _authenticationRequired = new CheckBox { Name = "authenticationRequired", Left = 8, Top = 64, Width = 300 };
    private readonly TextBox _user = new TextBox { Name = "user", Left = 160, Top = 92, Width = 210 };
    private readonly TextBox _password = new TextBox { Name = "password", Left = 160, Top = 120, Width = 210, UseSystemPasswordChar = true };

    public ProxySettings()
    {
      Height = 150;
      _useProxy.Text = GalriTo.Instance.GetStringResource("ProxySettings_ProxySettings_UseProxyServer");
      _authenticationRequired.Text = GalriTo.Instance.GetStringResource("ProxySettings_ProxySettings_AuthenticationRequired");
      Controls.AddRange(new Control[]
      {
        _useProxy, _address, _port, _authenticationRequired, _user, _password,
        new Label { Left = 24, Top = 39, Width = 130, Text = GalriTo.Instance.GetStringResource("ProxySettings_ProxySettings_Port") },
        new Label { Left = 24, Top = 95, Width = 130, Text = GalriTo.Instance.GetStringResource("ProxySettings_ProxySettings_User") },
        new Label { Left = 24, Top = 123, Width = 130, Text = GalriTo.Instance.GetStringResource("Common_Password_Prompt") }
      });
      _useProxy.Checked = ConfigManager.IsSettingTrue(ConfigManager.SettingName.UseProxy);
      _address.Text = ConfigManager.GetSetting(ConfigManager.SettingName.ProxyServer);
      _port.Text = ConfigManager.GetSetting(ConfigManager.SettingName.ProxyPort);
      _authenticationRequired.Checked = ConfigManager.IsSettingTrue(ConfigManager.SettingName.ProxyRequireAuthentication);
      _user.Text = ConfigManager.GetSetting(ConfigManager.SettingName.ProxyUser);
      string password = ConfigManager.GetSetting(ConfigManager.SettingName.ProxyPassword);
      // The password is stored encrypted as Base64; an empty or missing setting shows as empty
      // without being decrypted.
      _password.Text = string.IsNullOrEmpty(password) ? string.Empty : SolvaTraEncryption.DecryptFromBase64String(password, false);
      _useProxy.CheckedChanged += (sender, e) => EnableFields();
      _authenticationRequired.CheckedChanged += (sender, e) => EnableFields();
      // Called once so the enabled state matches the loaded settings before either box is clicked.
      EnableFields();
    }

    private void EnableFields()
    {
      _address.Enabled = _port.Enabled = _authenticationRequired.Enabled = _useProxy.Checked;
      // The user and password apply only with a proxy that requires authentication.
      _user.Enabled = _password.Enabled = _useProxy.Checked && _authenticationRequired.Checked;
    }

    /// <summary>
    /// Checks the fields of a proxy in use, tells the user what is wrong and saves nothing then;
    /// else saves them. True when saved.
    /// </summary>
    public bool Save()
    {
      string error = null;
      // With no proxy in use nothing is checked, and the fields are still saved as they stand.
      if (_useProxy.Checked)
      {
        // Trimmed, so an address or port of spaces only counts as empty; the first failing check
        // picks the only message shown.
        if (_address.Text.Trim().Length == 0)
          error = "ProxySettings_Save_EnterAddress";
        else if (_port.Text.Trim().Length == 0)
          error = "ProxySettings_MustEnterPort";
        else if (!_port.Text.Trim().All(char.IsDigit))
          error = "ProxySettings_Save_PortMustContainDigitsOnly";
        else if (_authenticationRequired.Checked && _password.Text.Length == 0)
          error = "ProxySettings_Save_EenterUserPassword";
      }
      if (error != null)
      {
        MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource(error));
        return false;
      }

      // Built to get the encrypted form of the password; the port is stored from the text box,
      // trimmed, as typed.
      var proxy = new ProxyConfiguration(_useProxy.Checked, _address.Text.Trim(), 0) { Password = _password.Text };
      // Flags are stored as the text of a bool, "True" or "False".
      ConfigManager.SetSetting(ConfigManager.SettingName.UseProxy, proxy.UseProxy.ToString());
      ConfigManager.SetSetting(ConfigManager.SettingName.ProxyServer, proxy.Address);
      ConfigManager.SetSetting(ConfigManager.SettingName.ProxyPort, _port.Text.Trim());
      ConfigManager.SetSetting(ConfigManager.SettingName.ProxyRequireAuthentication, _authenticationRequired.Checked.ToString());
      // The user and password are stored even while authentication or the proxy is off, so they
      // are kept for later.
      ConfigManager.SetSetting(ConfigManager.SettingName.ProxyUser, _user.Text);
      ConfigManager.SetSetting(ConfigManager.SettingName.ProxyPassword, proxy.EncryptedPassword);
      return true;
    }
  }

  /// <summary>The local cache: documents are kept there and saved there while the server is down.</summary>
  public sealed class OfflineSettings : UserControl
  {
    private readonly CheckBox _supportOfflineMode = new CheckBox { Name = "supportOfflineMode", Left = 8, Top = 8, Width = 300 };

    public OfflineSettings()
    {
      Height = 36;
      _supportOfflineMode.Text = GalriTo.Instance.GetStringResource("OfflineSettings_OfflineSettings_SupportOfflineMode");
      _supportOfflineMode.Checked = ConfigManager.IsSettingTrue(ConfigManager.SettingName.IsSupportOfflineMode, true);
      Controls.Add(_supportOfflineMode);
    }

    public bool Save()
    {
      ConfigManager.SetSetting(ConfigManager.SettingName.IsSupportOfflineMode, _supportOfflineMode.Checked.ToString());
      // Also applied to the running cache, not only to the stored setting.
      SolvaTraCachingManager.Instance.IsSupportOfflineMode = _supportOfflineMode.Checked;
      // Never refuses, so the proxy alone decides whether OK closes the dialog.
      return true;
    }
  }
}
