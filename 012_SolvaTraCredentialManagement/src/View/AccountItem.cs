/*
 * Draws one row of the accounts list: an account icon, a "name - user" label, an optional default
 * marker, status text, a status dot and a gear button. Each row is built from an AccountModel and
 * a context menu shared by all rows. It follows the model's StatusChanged event and the global
 * branding event, and Disposed removes both subscriptions. A right click or a gear click sets
 * which shared menu items are visible for this account's type and status, then shows the menu at
 * the cursor. A double left click on a NotAuthorized row sends Edit to AccountsController.
 */
using System;
using System.Windows.Forms;
using SolvaTra.CredentialManagement.Model;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;

namespace SolvaTra.CredentialManagement.View
{
    /// <summary>
    /// An account item.
    /// </summary>
    internal sealed class AccountItem : LightContainer
    {
        #region Fields

        private readonly AccountModel _model;
        private readonly LightImage _icon;
        private readonly LightLabel _name;
        private readonly LightLabel _status;
        private readonly LightImage _statusIcon;
        private readonly LightImage _optionsIcon;
        /// <summary>
        /// The menu is shared; each time it is shown, its Tag and item visibility are overwritten
        /// for this row.
        /// </summary>
        private readonly ContextMenuStrip _actionsMenu;
        /// <summary>
        /// Computed once for the type, it makes the status column equally wide in every row
        /// whatever the current status is.
        /// </summary>
        private static readonly int _maxStatusWidth = GetMaxStatusWidth();
        private readonly LightLabel _default;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the account item.
        /// </summary>
        /// <param name="model">account to display</param>
        /// <param name="actionsMenu">actions menu</param>
        public AccountItem(AccountModel model, ContextMenuStrip actionsMenu)
        {
            this._model = model;
            this._actionsMenu = actionsMenu;

            // create controls
            this._icon = new LightImage(this._model.Icon);
            // Caps the account icon at 16x16, scaled for the screen DPI.
            this._icon.MaxSize = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
            this.AddChildControl(this._icon);

            this._name = new LightLabel(GetTextFromModel(), RenderUtils.Segoe9Bold);
            this.AddChildControl(this._name);

            this._default = new LightLabel(GStrings.G_AccountsForm_AccountItemControl_Default, RenderUtils.Segoe9Bold);
            // Set once from IsDefault here; OnStatusChanged does not change it.
            this._default.Visible = model.IsDefault;
            this.AddChildControl(this._default);

            this._status = new LightLabel(this.GetStatusText(), RenderUtils.Segoe8);
            // A fixed width, so switching status text never shifts the row layout.
            this._status.Width = _maxStatusWidth;
            this.AddChildControl(this._status);

            this._statusIcon = new LightImage(GetStatusIcon());
            // The tooltip is set only when the credential error text is not blank.
            if (!string.IsNullOrWhiteSpace(this._model.SecureCredentialRetrievalError))
            {
                this._statusIcon.TooltipText = this._model.SecureCredentialRetrievalError;
            }
            this.AddChildControl(this._statusIcon);

            this._optionsIcon = new LightImage(Common16Images.Gear, true);
            this._optionsIcon.Click += OnOptionsMouseClick;
            this.AddChildControl(this._optionsIcon);

            // Disabled accounts show their name and status as disabled.
            this._name.Enabled = this._status.Enabled = (this._model.AccountStatus != AccountStatus.Disabled);

            // Both subscriptions are removed in Disposed.
            this._model.StatusChanged += OnStatusChanged;
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Responds to mouse click.
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void MouseClick(LightMouseEventArgs e)
        {
            // The base runs first; when a child such as the gear has already handled the click,
            // the row does nothing more.
            base.MouseClick(e);

            if (e.Handled)
            {
                return;
            }

            // A double left click acts only on a NotAuthorized account; for other statuses it does
            // nothing.
            if ((e.IsDouble) &&
                (e.Button == MouseButtons.Left) &&
                (this._model.AccountStatus == AccountStatus.NotAuthorized))
            {
                // complete login
                AccountsController.ExecuteCommand(this._model, AccountAction.Edit);
            }
            else if (e.Button == MouseButtons.Right)
            {
                this.ShowActionsMenu();
                // Marking the click handled keeps the right click from being handled again
                // elsewhere.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Responds to options (gear) icon mouse click by applying mouse right click behavior.
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="args">event args</param>
        private void OnOptionsMouseClick(LightComponent sender, LightMouseEventArgs args)
        {
            ShowActionsMenu();
            // Marks the event handled so the row's MouseClick returns early and does not act on
            // the same click.
            args.Handled = true;
        }

        /// <summary>
        /// Shows the account actions menu.
        /// </summary>
        private void ShowActionsMenu()
        {
            // Stores the target model and this row in the Tag as a tuple, so the menu's item
            // handlers know which account they act on.
            _actionsMenu.Tag = Tuple.Create(this._model, this);

            // OpenCalendar accounts see ExportTasks, TakeTheTour, Remove and Edit; any other
            // non-ProductiveService type sees only Remove.
            if (_model.Account.AccountType != AccountType.ProductiveService)
            {
                foreach(ToolStripMenuItem menuItem in _actionsMenu.Items)
                {
                    // Every menu item must be a ToolStripMenuItem whose Tag is an AccountAction;
                    // any other item makes the cast throw.
                    var accountAction = (AccountAction)menuItem.Tag;
                    if (_model.Account.AccountType == AccountType.OpenCalendar)
                    {
                        menuItem.Visible = (accountAction == AccountAction.ExportTasks) ||
                                           (accountAction == AccountAction.TakeTheTour) ||
                                           (accountAction == AccountAction.Remove) || (accountAction == AccountAction.Edit);   
                    }
                    else
                    {
                        menuItem.Visible = (accountAction == AccountAction.Remove);
                    }
                }
            }
            else
            {
                foreach(ToolStripMenuItem menuItem in _actionsMenu.Items)
                {
                    var accountAction = (AccountAction)menuItem.Tag;
                    switch (accountAction)
                    {
                        case AccountAction.SetAsDefault:
                            // Hidden for the account that is already default and for a disabled
                            // account.
                            menuItem.Visible = !this._model.IsDefault && (this._model.AccountStatus != AccountStatus.Disabled);
                            break;

                        case AccountAction.Enable:
                            menuItem.Visible = (this._model.AccountStatus == AccountStatus.Disabled);
                            break;

                        case AccountAction.Edit:
                        case AccountAction.Disable:
                            menuItem.Visible = (this._model.AccountStatus != AccountStatus.Disabled);
                            break;
                        case AccountAction.Remove:
                            menuItem.Visible = true;
                            break;
                        case AccountAction.Logout:
                            var connected = (this._model.AccountStatus == AccountStatus.Connected);
                            // Logout needs a connected account and the offline-login setting
                            // turned on.
                            var enabled = ConfigManager.IsSettingTrue(ConfigManager.SettingName.Webrequest_AllowOfflineLogin);
                            var productiveType = (_model.Account.AccountType == AccountType.ProductiveService);
                            menuItem.Visible = connected && enabled && productiveType;
                            break;
                           
                        // ExportTasks, TakeTheTour and any other action are hidden for
                        // ProductiveService accounts.
                        default:
                            menuItem.Visible = false;
                            break;
                    }
                }
            }

            // Opens the menu at the mouse position in screen coordinates.
            _actionsMenu.Show(Cursor.Position);
        }

        /// <summary>
        /// Lays out the control.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // Positions run left to right for the icon and name, and right to left from the gear
            // for the status dot and status text, with one scaled gap between each.
            int gap = HiDpiUtils.ScaleValue(12);

            // plug icon
            this._icon.Left = gap;

            // name
            this._name.Left = this._icon.Right + gap;

            // options
            this._optionsIcon.Left = this.Width - this._optionsIcon.Width - gap;

            // status icon
            this._statusIcon.Left = this._optionsIcon.Left - this._statusIcon.Width - gap;

            // status text
            this._status.Left = this._statusIcon.Left - _maxStatusWidth - gap;

            // pad the name to take all available
            if (this._default.Visible)
            {
                // The default label is laid out first so that its Width is current before the name
                // width is worked out.
                this._default.PerformLayout();
            }

            // The name takes whatever space is left. Example: gap 12, name at 40, status at 300,
            // default label 50 wide gives a name MaxWidth of 198.
            this._name.MaxWidth = this._status.Left - this._name.Left - gap - this._default.Width;
            this._name.PerformLayout(); // recalculate layout

            // The default marker sits directly after the name's final width.
            this._default.Left = this._name.Right;

            foreach(var child in _childComponents)
            {
                // Centers each child vertically, one pixel low. Example: Height 30 and child
                // height 16 give Top 8.
                child.Top = ((Height - child.Height) / 2) + 1;
            }
        }

        /// <summary>
        /// Creates the label for the current model.
        /// </summary>
        private string GetTextFromModel()
        {
            // Example: Name "Work" and UserName "ann" give "Work - ann".
            return string.Format("{0} - {1}", this._model.Name, this._model.UserName);
        }

        /// <summary>
        /// Updates the view when model status changed.
        /// </summary>
        private void OnStatusChanged()
        {
            // Refreshes the enabled state, the status text and the dot, then requests a redraw.
            this._name.Enabled = this._status.Enabled = (this._model.AccountStatus != AccountStatus.Disabled);
            this._status.Text = this.GetStatusText();
            this._statusIcon.ImagePart = GetStatusIcon();
            this.InvalidateUi();
        }

        /// <summary>
        /// Updates the branding image 
        /// </summary>
        private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs e)
        {
            // The icon is read from the model again so it reflects the new branding.
            this._icon.Image = this._model.Icon;
            this.InvalidateUi();
        }

        /// <summary>
        /// Creates the status text according to the status of the model.
        /// </summary>
        /// <returns>status string</returns>
        private string GetStatusText()
        {
            return GetStatusText(this._model.AccountStatus);
        }

        /// <summary>
        /// Gets the maximum status string width.
        /// </summary>
        /// <returns>max string width</returns>
        private static int GetMaxStatusWidth()
        {
            // The same six statuses that GetStatusText maps to text, so each width measured is for
            // a non-null string.
            var statueses = new[] { AccountStatus.Connected, AccountStatus.Connecting, AccountStatus.Disabled, AccountStatus.Disconnected, AccountStatus.NotAuthorized, AccountStatus.NotSupported };

            int maxWidth = 0;

            foreach(var status in statueses)
            {
                // Measured with the same font as the status label, so the width matches what is
                // drawn.
                int width = TextRenderer.MeasureText(GetStatusText(status), RenderUtils.Segoe8).Width;
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }

            return maxWidth;
        }

        /// <summary>
        /// Gets the text corresponding to the given status.
        /// </summary>
        /// <param name="accountStatus">account status</param>
        /// <returns>text corresponding to the status;
        /// null if there's no text corresponding to the given status.
        /// </returns>
        private static string GetStatusText(AccountStatus accountStatus)
        {
            switch (accountStatus)
            {
                case AccountStatus.Connecting:
                    return GStrings.G_AccountsForm_AccountItemControl_Connecting;

                case AccountStatus.Connected:
                    return GStrings.G_AccountsForm_AccountItemControl_Connected;

                case AccountStatus.Disconnected:
                    return GStrings.G_AccountsForm_AccountItemControl_Disconnected;

                case AccountStatus.NotAuthorized:
                    return GStrings.G_AccountsForm_AccountItemControl_NotAuthorized;

                case AccountStatus.NotSupported:
                    return GStrings.G_AccountsForm_AccountItemControl_NotSupported;

                case AccountStatus.Disabled:
                    return GStrings.G_AccountsForm_AccountItemControl_Disabled;
            }

            // Any status outside the six cases gives null.
            return null;
        }

        /// <summary>
        /// Gets the status icon according to the model status.
        /// </summary>
        private GalleryImagePart GetStatusIcon()
        {
            switch(this._model.AccountStatus)
            {
                case AccountStatus.Connected:
                    return Common16Images.DotGreen;

                case AccountStatus.Disconnected:
                case AccountStatus.NotSupported:
                    return Common16Images.DotRed;

                case AccountStatus.NotAuthorized:
                    return Common16Images.DotYellow;

                case AccountStatus.Connecting:
                case AccountStatus.Disabled:
                    return Common16Images.DotGrey;
            }

            // Any status outside the listed cases gives no icon.
            return null;
        }

        #endregion

        #region LightControl events

        /// <summary>
        /// Disposes the control.
        /// </summary>
        protected override void Disposed()
        {
            base.Disposed();

            // Unsubscribing stops the model and the global event holder from keeping the disposed
            // row alive and sending it updates.
            this._model.StatusChanged -= OnStatusChanged;
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
        }

        #endregion
    }
}
