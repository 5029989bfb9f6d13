/*
 * A dialog for managing accounts: it shows an AccountsListControl for the given AccountsModel
 * above a split button whose drop-down menu holds one entry per account type that can be added.
 * The menu is built once in the model constructor from the model's supported types and machine
 * settings, and each entry carries its account type in Tag. Clicking an entry passes that type to
 * AccountsController.AddAccount. Whenever the model raises ModalChanged, the non-Jive entries are
 * re-enabled or disabled so that a type already present cannot be added a second time. Model and
 * menu handlers are attached in the constructor and detached in Dispose.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Properties;
using SolvaTra.Common.Config;
using Account = SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement.Model;

namespace SolvaTra.CredentialManagement.View
{
  internal sealed partial class AccountsForm : Form
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly AccountsModel _accountsModel;
    private readonly AccountsListControl _accountsList;

    /// <summary>
    /// Builds and localizes the designer controls only; the model constructor chains to this one
    /// and then does the wiring and layout.
    /// </summary>
    public AccountsForm()
    {
      InitializeComponent();
      LocalizeUI();
    }

    public AccountsForm(AccountsModel accountsModel)
      : this()
    {
      // Checked before anything subscribes to the model, so a null argument fails before any
      // handler is attached.
      ArgChecker.AssertArgNotNull(accountsModel, "accountsModel");

      _accountsModel = accountsModel;
      _accountsModel.ModalChanged += OnModalChanged;

      _addAccountsCbx.ButtonContextMenu.ItemClicked += AddAccountClicked;
      CreateAddMenuItems();

      _addAccountsCbx.Size = HiDpiUtils.ScaleValue(new Size(117, 23));
      _closeBtn.Size = HiDpiUtils.ScaleValue(new Size(75, 23));

      // Buttons sit in the bottom corners with a scaled margin; at scale 1 the add button's top is
      // 255 - 23 - 10 = 222 and the close button's left is 634 - 75 - 10 = 549.
      int margin = HiDpiUtils.ScaleValue(10);
      _addAccountsCbx.Location = new Point(margin, ClientSize.Height - _addAccountsCbx.Height - margin);
      _closeBtn.Location = new Point(ClientSize.Width - _closeBtn.Width - margin, _addAccountsCbx.Top);

      _accountsList = new AccountsListControl(accountsModel);
      _accountsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _accountsList.Location = new Point(margin, margin);
      // The list fills the space above the buttons with an extra scaled 8-pixel gap; at scale 1
      // its height is 255 - 23 - 10 - 10 - 8 = 204.
      _accountsList.Size = new Size(ClientSize.Width - 2 * margin,
                                    ClientSize.Height - _addAccountsCbx.Height - _accountsList.Top - margin - HiDpiUtils.ScaleValue(8));
      Controls.Add(_accountsList);

      // Layout above is computed against the unscaled client size; scaling it afterwards lets the
      // anchors move the buttons and stretch the list to the new size.
      ClientSize = HiDpiUtils.ScaleValue(ClientSize);
      MinimumSize = HiDpiUtils.ScaleValue(new Size(MinimumSize.Width, MinimumSize.Height));
    }

    protected override void Dispose(bool disposing)
    {
      // Detached here so the model and the menu no longer call into this form after it is
      // disposed.
      _accountsModel.ModalChanged -= OnModalChanged;
      _addAccountsCbx.ButtonContextMenu.ItemClicked -= AddAccountClicked;

      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void LocalizeUI()
    {
      Text = GStrings.G_AccountsForm_Title;
      _addAccountsCbx.Text = GStrings.G_AccountsForm_AddAccount;
      _closeBtn.Text = GStrings.G_Close;
    }

    /// <summary>
    /// Menu order is Jive first (always added), then Producteev if its machine setting does not
    /// disable it and the model supports it, then one separator followed by each remaining
    /// supported type that is allowed. The separator is added only when at least one such type
    /// passes IsAccountTypeAllowed.
    /// </summary>
    private void CreateAddMenuItems()
    {
      AddToolStripItemForAccountType(Account.AccountType.Jive);

      if (!ConfigManager.IsSettingTrue(MachineSetting.DisableProducteev, false)
        && _accountsModel.SupportedAccountsTypes.Contains(Account.AccountType.Producteev))
      {
        AddToolStripItemForAccountType(Account.AccountType.Producteev);
      }

      Account.AccountType[] socialAccountTypes = _accountsModel.SupportedAccountsTypes
        .Where(type => type != Account.AccountType.Jive && type != Account.AccountType.Producteev)
        .ToArray();

      bool separatorAdded = false;
      foreach (Account.AccountType accountType in socialAccountTypes)
      {
        if (IsAccountTypeAllowed(accountType))
        {
          if (!separatorAdded)
          {
            _addAccountsCbx.ButtonContextMenu.Items.Add(new ToolStripSeparator());
            separatorAdded = true;
          }
          AddToolStripItemForAccountType(accountType);
        }
      }
    }

    /// <summary>
    /// Twitter, Facebook and LinkedIn are each blocked only when their own Disable machine setting
    /// reads true; every other type is allowed.
    /// </summary>
    private bool IsAccountTypeAllowed(Account.AccountType accountType)
    {
      bool allowed;
      if (accountType == Account.AccountType.Twitter)
      {
        allowed = !ConfigManager.IsSettingTrue(MachineSetting.DisableTwitter, false);
      }
      else if (accountType == Account.AccountType.Facebook)
      {
        allowed = !ConfigManager.IsSettingTrue(MachineSetting.DisableFacebook, false);
      }
      else if (accountType == Account.AccountType.LinkedIn)
      {
        allowed = !ConfigManager.IsSettingTrue(MachineSetting.DisableLinkedIn, false);
      }
      else
      {
        allowed = true;
      }
      return allowed;
    }

    /// <summary>
    /// The entry text is the enum name. Jive stays enabled regardless of existing accounts, while
    /// any other type is enabled only if no account of that type exists yet; disabled entries get
    /// an explanatory tooltip instead.
    /// </summary>
    private void AddToolStripItemForAccountType(Account.AccountType accountType)
    {
      ToolStripItem item = _addAccountsCbx.ButtonContextMenu.Items.Add(accountType.ToString(), GetImageForAccountType(accountType));
      item.AutoToolTip = false;
      item.Tag = accountType;
      item.Enabled = accountType == Account.AccountType.Jive
                     || _accountsModel.Accounts.All(dataModel => dataModel.Account.AccountType != accountType);

      if (!item.Enabled)
      {
        item.ToolTipText = GStrings.G_AccountsForm_AddAccount_DisabledSocialProviderToolTip;
      }
    }

    /// <summary>
    /// Throws for any type outside these five, so a newly supported type needs an image here before
    /// it can be put in the menu.
    /// </summary>
    private static Image GetImageForAccountType(Account.AccountType accountType)
    {
      switch (accountType)
      {
        case Account.AccountType.Jive:
          return CachedResources.Jive;

        case Account.AccountType.Twitter:
          return CachedResources.Twitter;

        case Account.AccountType.Facebook:
          return CachedResources.Facebook;

        case Account.AccountType.LinkedIn:
          return CachedResources.Linkedin;

        case Account.AccountType.Producteev:
          return CachedResources.Producteev;

        default:
          throw new ArgumentOutOfRangeException("accountType");
      }
    }

    /// <summary>
    /// Entries without an account-type Tag, such as the separator, are ignored. Any exception from
    /// adding is logged and shown to the user with the full exception text instead of leaving the
    /// event handler.
    /// </summary>
    private void AddAccountClicked(object sender, ToolStripItemClickedEventArgs toolStripItemClickedEventArgs)
    {
      try
      {
        ToolStripItem clickedItem = toolStripItemClickedEventArgs.ClickedItem;
        if (clickedItem.Tag is Account.AccountType)
        {
          AccountsController.AddAccount((Account.AccountType)clickedItem.Tag);
        }
      }
      catch (Exception ex)
      {
        _log.Error("Failed to add account", ex);
        CommonUI.MessageBox.ShowErrorOk(GStrings.Accounts_FailedAddAccount + Environment.NewLine + ex);
      }
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Applies the same rule as AddToolStripItemForAccountType to the existing entries after the
    /// model changes; Jive entries are left as they are.
    /// </summary>
    private void OnModalChanged()
    {
      foreach (ToolStripItem item in _addAccountsCbx.ButtonContextMenu.Items.OfType<ToolStripItem>())
      {
        if (item.Tag is Account.AccountType)
        {
          var accountType = (Account.AccountType)item.Tag;
          if (accountType != Account.AccountType.Jive)
          {
            item.Enabled = !_accountsModel.Accounts.Any(dataModel => dataModel.Account.AccountType == accountType);
          }
        }
      }
    }
  }
}
