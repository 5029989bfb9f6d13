/*
 * Runs the accounts dialog and turns actions chosen in its view into changes to the stored account
 * configuration. ShowAccounts builds the shared _model, subscribes to account add/modify/delete
 * and connection-state events, asks for a connectivity check and shows the modal form. The finally
 * block undoes each of these steps and clears _model. While the form is open, the view calls
 * ExecuteCommand and AddAccount, which write through AccountsConfigManager; the detection events
 * then rebuild _model. For ProductiveService accounts, the default is the one whose Priority is 0,
 * and a demoted default gets Priority 1.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.CredentialManagement.Model;
using SolvaTra.CredentialManagement.View;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Config.Notifications;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Login;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

namespace SolvaTra.CredentialManagement
{
    /// <summary>
    /// Coordinates view with model and vice versa.
    /// <para/>
    /// Admittedly, this controller is not the best controller example in the world. For example, we could infer <see cref="AccountAction"/> from the model's state and
    /// avoid passing <see cref="AccountAction"/> between the controller and view (and even have it accessible to internal classes).
    /// The reason I didn't do that is that this is not really going to spare lines of code in the controller and will make the view to be pretty hard to maintain since
    /// because it will be aware of the full enumeration of states and actions, not only the actions it is interested in.
    /// </summary>
    public static class AccountsController
    {
        #region Fields

        /// <summary>
        /// Logger named after the declaring type, found by reflection, so log lines carry this
        /// controller's name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared state that is non-null only while ShowAccounts runs; commands and callbacks
        /// dereference it without a check, so they rely on the dialog being open.
        /// </summary>
        private static AccountsModel _model;

        #endregion

        #region Methods

        /// <summary>
        /// Displays the Users form.
        /// </summary>
        /// <param name="dialogOwner">form owner</param>
        public static void ShowAccounts(IWin32Window dialogOwner = null)
        {
            // The try/finally makes the unsubscription and the connectivity-check stop run even if
            // subscribing or InvokeForm throws.
            try
            {
                _model = new AccountsModel();

                // Add, modify and delete all go to one handler, which rebuilds the whole account
                // list rather than patching it.
                AccountsConfigManager.DetectedAccountModified += OnAccountsChanged;
                AccountsConfigManager.DetectedAccountAdded += OnAccountsChanged;
                AccountsConfigManager.DetectedAccountDeleted += OnAccountsChanged;
                SolvaTraContext.Context.GetEventHolder<ConnectionStateChangedEventArgs>().Event += OnConnectionStateChanged;
                // The argument true starts the check; its results come back through the
                // connection-state handler subscribed on the line above.
                SolvaTraContext.Context.Invoke(typeof(AccountsController), new RequestConnectivityCheckEventArgs(true)); // start connectivity check

                // The lambda captures dialogOwner so ShowForm can run inside the context's
                // InvokeForm call.
                SolvaTraContext.Context.InvokeForm(() =>
                {
                    ShowForm(dialogOwner);
                });
            }
            finally
            {
                // stop connectivity check when the form is closed
                SolvaTraContext.Context.Invoke(typeof(AccountsController), new RequestConnectivityCheckEventArgs(false));

                AccountsConfigManager.DetectedAccountModified -= OnAccountsChanged;
                AccountsConfigManager.DetectedAccountAdded -= OnAccountsChanged;
                AccountsConfigManager.DetectedAccountDeleted -= OnAccountsChanged;
                SolvaTraContext.Context.GetEventHolder<ConnectionStateChangedEventArgs>().Event -= OnConnectionStateChanged;
                // Releases the model built for this session; the next ShowAccounts call creates a
                // fresh one.
                _model = null;
            }
        }

        /// <summary>
        /// Executes a given command on a given model.
        /// </summary>
        /// <param name="accountModel">model to execute the command on</param>
        /// <param name="action">action to perform</param>
        internal static void ExecuteCommand(AccountModel accountModel, AccountAction action)
        {
            // Fails before the log line below, which dereferences accountModel.Account.
            ArgChecker.AssertArgNotNull(accountModel, "accountModel");
            
            _log.InfoFormat("Action {0} on account {1}", action, accountModel.Account);

            // Account-changing actions go to the private helpers below; ExportTasks and
            // TakeTheTour only raise context events and ignore the account.
            switch (action)
            {
                case AccountAction.SetAsDefault:
                    SetAccountAsDefault(accountModel);
                    break;
                case AccountAction.Edit:
                    EditProviderAccount(accountModel);
                    break;
                case AccountAction.Enable:
                    EnableAccount(accountModel);
                    break;
                case AccountAction.Disable:
                    DisableAccount(accountModel);
                    break;
                case AccountAction.Remove:
                    RemoveAccount(accountModel);
                    break;
                
                case AccountAction.ExportTasks:
                    SolvaTraContext.Context.Invoke(typeof(AccountsController), new OpenExportTasksToProducteevEventArgs());
                    break;
                case AccountAction.TakeTheTour:
                    SolvaTraContext.Context.Invoke(typeof(AccountsController), new OpenProducteevTourEventsArgs(true));
                    break;
                case AccountAction.Logout:
                    LogoutAccount(accountModel);
                    break;
                // An action with no case is only logged as a warning; nothing is thrown.
                default:
                    _log.WarnFormat("Missing action implementation: {0}", action);
                    break;
            }
        }

        /// <summary>
        /// Adds a new account.
        /// </summary>
        /// <param name="accountType">account type</param>
        internal static void AddAccount(AccountType accountType)
        {
            _log.InfoFormat("Adding account of type {0}", accountType);
            
            try
            {
                // ProductiveService accounts are added through AddJiveAccount with both arguments
                // null; every other type goes through Login(accountType).
                switch (accountType)
                {
                    case AccountType.ProductiveService:
                        LoginProcessStarter.AddJiveAccount(null, null);
                        break;
                    
                    default:
                        LoginProcessStarter.Login(accountType);
                        break;
                }
            }
            catch (DuplicateAccountCreatedException e)
            {
                _log.Error("Duplicate account detected.", e);
                CommonUI.MessageBox.ShowErrorOk(GStrings.UsersForm_AddAccount_CannotAddAccountsSameUser);
            }
        }
                
        /// <summary>
        /// Shows the form.
        /// </summary>
        /// <param name="dialogOwner">form owner</param>
        private static void ShowForm(IWin32Window dialogOwner)
        {
            try
            {
                // The form gets the shared _model, and the using block disposes the form once
                // ShowDialog returns.
                using(var form = new AccountsForm(_model))
                {
                    // Without an owner, ShowDialog is called with no parent window.
                    if (dialogOwner != null)
                    {
                        form.ShowDialog(dialogOwner);
                    }
                    else
                    {
                        form.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to open the accounts form.", e);
            }
        }
        
        /// <summary>
        /// Logs off a given account.
        /// </summary>
        /// <param name="accountModel">account model</param>
        private static void LogoutAccount(AccountModel accountModel)
        {
            // The cast requires ProductiveService settings; AccountItem shows the Logout item only
            // for that type.
            var account = (JiveAccountSettings)accountModel.Account;
            var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(account.UniqueId);
            // If no provider is registered under the account's UniqueId, logout does nothing.
            if (provider != null)
            {
                provider.LogOff(null);
            }
        }
        
        /// <summary>
        /// Deletes an account.
        /// </summary>
        /// <param name="accountModel">account model</param>
        private static void RemoveAccount(AccountModel accountModel)
        {
            ArgChecker.AssertArgNotNull(accountModel, "accountModel");
            
            // Listeners of the before-remove event can set Cancel during Invoke; the flag is read
            // straight after.
            var context = new BeforeAccountRemoveEventArgs(accountModel.Account);
            SolvaTraContext.Context.Invoke(typeof(AccountsController), context);
            if (context.Cancel)
            {
                _log.InfoFormat("Remove account operation was canceled by the user.");
                return;
            }

            // Only ProductiveService accounts carry a Priority, so only they need a replacement
            // default.
            if (accountModel.Account.AccountType == AccountType.ProductiveService)
            {
                AccountModel newDefaultAccountModel = null;
                if (((JiveAccountSettings) (accountModel.Account)).Priority == 0) // default?
                {
                    // Picks the first other ProductiveService account in model order that is not
                    // Disabled. Example: removing default A from [A, B (Disabled), C] makes C the
                    // default.
                    newDefaultAccountModel = _model.Accounts.FirstOrDefault(
                        model =>
                        model.Account.AccountType == AccountType.ProductiveService &&
                        model.AccountStatus != AccountStatus.Disabled && model != accountModel);
                    if (newDefaultAccountModel != null)
                    {
                        _log.InfoFormat("Default account was disabled. Setting account '{0}' as default.", newDefaultAccountModel.Account);
                        ((JiveAccountSettings) (newDefaultAccountModel.Account)).Priority = 0;                        
                    }
                }
                // The new default is saved before the account is removed.
                if (newDefaultAccountModel != null)
                {
                    AccountsConfigManager.SetAccount(newDefaultAccountModel.Account);
                }
            }
            
            AccountsConfigManager.RemoveAccount(accountModel.Account);

            // Refreshes the list so the view stops showing the removed account.
            _model.UpdateAccounts();
        }

        /// <summary>
        /// Edits the given provider account.
        /// </summary>
        /// <param name="accountModel">account model</param>
        private static void EditProviderAccount(AccountModel accountModel)
        {
            var account = accountModel.Account;
            if (account.AccountType == AccountType.ProductiveService)
            {
                // The provider may be null; it is passed on as is.
                var jiveServiceProvider = SolvaTraContext.Context.ProvidersManager.GetProviderById(account.UniqueId);

                try
                {
                    LoginProcessStarter.EditJiveAccount(jiveServiceProvider, null);
                }
                catch (Exception e)
                {
                    _log.Error("Failed to edit jive account", e);
                }
            }
            else if (account.AccountType == AccountType.OpenCalendar)
            {
                // Editing an OpenCalendar account reruns that type's login flow.
                LoginProcessStarter.Login(AccountType.OpenCalendar);
            }
            else
            {
                // Any other account type cannot be edited; only a warning is logged.
                _log.WarnFormat("Cannot edit an account of type {0}", account.AccountType);
            }
        }

        /// <summary>
        /// Disables an account. If the account is default, sets the next default account.
        /// </summary>
        /// <param name="accountModel">account model</param>
        private static void DisableAccount(AccountModel accountModel)
        {
            // Disabling raises the same before-remove event as removing, so the same listeners can
            // cancel it.
            var context = new BeforeAccountRemoveEventArgs(accountModel.Account);
            SolvaTraContext.Context.Invoke(typeof(AccountsController), context);
            if (context.Cancel)
            {
                _log.InfoFormat("Disable account operation was canceled by the user.");
                return;
            }

            AccountModel newDefaultAccountModel = null;
            // The cast requires ProductiveService settings; AccountItem shows Disable only for
            // that type.
            var account = (JiveAccountSettings)accountModel.Account;
            account.Enabled = false;
            // Priority 0 marks the default; it is demoted to 1 so the disabled account stops being
            // the default.
            if (account.Priority == 0) // default?
            {
                account.Priority = 1;
                // Takes the first ProductiveService account in model order whose status is not
                // Disabled.
                newDefaultAccountModel = _model.Accounts.FirstOrDefault(
                    model => (model.Account.AccountType == AccountType.ProductiveService) &&
                             (model.AccountStatus != AccountStatus.Disabled));
                if (newDefaultAccountModel != null)
                {
                    _log.InfoFormat("Default account was disabled. Setting account '{0}' as default.", newDefaultAccountModel.Account);
                    ((JiveAccountSettings)newDefaultAccountModel.Account).Priority = 0;
                }
            }

            // When a new default was chosen, both accounts are saved in one SetAccounts call;
            // otherwise only the disabled one is saved.
            if (newDefaultAccountModel != null)
            {
                AccountsConfigManager.SetAccounts(account, newDefaultAccountModel.Account);
            }
            else
            {
                AccountsConfigManager.SetAccount(account);
            }
        }

        /// <summary>
        /// Enables disabled account. If no default account exists, sets the given account as such.
        /// </summary>
        /// <param name="accountModel">account model</param>
        private static void EnableAccount(AccountModel accountModel)
        {
            var account = (JiveAccountSettings)accountModel.Account;
            account.Enabled = true;
            // All is true when no model reports IsDefault, also for an empty list; only then does
            // the enabled account become the default. If another account is already default, this
            // one keeps its Priority.
            if (_model.Accounts.All(model => !model.IsDefault))
            {
                account.Priority = 0;
            }

            AccountsConfigManager.SetAccount(account);
        }
        
        /// <summary>
        /// Sets the given model as the default account.
        /// </summary>
        /// <param name="serviceAccountModel">account model corresponding to account to set as the default</param>
        private static void SetAccountAsDefault(AccountModel serviceAccountModel)
        {
            // First throws InvalidOperationException when no model is default. Otherwise the old
            // default drops to Priority 1 and the chosen one takes 0.
            var currentDefaultService = _model.Accounts.First(model => model.IsDefault);
            ((JiveAccountSettings)currentDefaultService.Account).Priority = 1;

            // new default priority is 0
            ((JiveAccountSettings)serviceAccountModel.Account).Priority = 0;

            // Both changed accounts are saved in one call.
            AccountsConfigManager.SetAccounts(currentDefaultService.Account, serviceAccountModel.Account);
        }

        #endregion

        #region Callback

        private static void OnAccountsChanged(object sender, EventArgs e)
        {
            // Any add, modify or delete rebuilds the model's account list.
            _model.UpdateAccounts();
        }

        private static void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Events with no account, or for an account not in the list, are ignored.
            if (e.Account != null)
            {
                var account = _model.Accounts.FirstOrDefault(model => model.Account.UniqueId == e.Account.UniqueId);
                if (account != null)
                {
                    account.AccountStatus = TranslateConnectionState(e.NewConnectionState);
                }
            }
        }

        /// <summary>
        /// Maps each connection state to the account status of the same name.
        /// </summary>
        private static AccountStatus TranslateConnectionState(Common.Enums.ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case Common.Enums.ConnectionState.Connecting:
                    return AccountStatus.Connecting;
                case Common.Enums.ConnectionState.Disconnected:
                    return AccountStatus.Disconnected;
                case Common.Enums.ConnectionState.NotAuthorized:
                    return AccountStatus.NotAuthorized;
                case Common.Enums.ConnectionState.Connected:
                    return AccountStatus.Connected;
                case Common.Enums.ConnectionState.NotSupported:
                    return AccountStatus.NotSupported;
                default:
                    // An unlisted state throws, and the exception leaves the connection-state
                    // event handler.
                    throw new ArgumentOutOfRangeException("connectionState");
            }
        }

        #endregion
    }
}
