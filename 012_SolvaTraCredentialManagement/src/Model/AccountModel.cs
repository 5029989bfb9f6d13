using System;
using System.Drawing;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Utilities;
using CommonUI.Properties;

namespace SolvaTra.CredentialManagement.Model
{
    /// <summary>
    /// The account status.
    /// </summary>
    internal enum AccountStatus
    {
        /// <summary>
        /// The account is connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// The account is connected.
        /// </summary>
        Connected,

        /// <summary>
        /// The account is disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// The account is not authorized (usually due to incorrect credentials).
        /// </summary>
        NotAuthorized,

        /// <summary>
        /// The account type is not supported
        /// </summary>
        NotSupported,

        /// <summary>
        /// The account is disabled
        /// </summary>
        Disabled
    }

    /// <summary>
    /// A model for a single account.
    /// </summary>
    internal class AccountModel
    {
        #region Private read-only fields

        /// <summary>
        /// The account.
        /// </summary>
        private readonly AccountSettings _account;
        #endregion

        #region Private fields
        /// <summary>
        /// The account status.
        /// </summary>
        private AccountStatus _accountStatus;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountModel"/> class.
        /// </summary>
        /// <param name="account">The account.</param>
        public AccountModel(AccountSettings account)
        {
            // Every member reads _account, so a null account is rejected here.
            ArgChecker.AssertArgNotNull(account, "account");

            _account = account;
        }

        /// <summary>
        /// Gets the account.
        /// </summary>
        public AccountSettings Account
        {
            get { return _account; }
        }

        /// <summary>
        /// Gets the name of the account.
        /// </summary>
        /// <value>The name of the account.</value>
        public string Name
        {
            get
            {
                switch (_account.AccountType)
                {
                    case AccountType.Twitter:
                        return "Twitter";
                    case AccountType.Facebook:
                        return "Facebook";
                    case AccountType.LinkedIn:
                        return "LinkedIn";
                    case AccountType.Producteev:
                        return "Producteev";
                    case AccountType.Jive:
                        // Assumes settings whose type is Jive are JiveAccountSettings; any other
                        // class throws InvalidCastException.
                        JiveAccountSettings jiveSettings = (JiveAccountSettings)_account;
                        if (jiveSettings.Enabled)
                        {
                            // The provider is looked up only for enabled accounts; a disabled
                            // account or a missing provider falls back to the server address.
                            var jiveProvider = SolvaTraContext.Context.ProvidersManager.GetProviderById(jiveSettings.UniqueId);
                            if (jiveProvider != null)
                            {
                                return jiveProvider.InstanceName;
                            }
                        }
                        return jiveSettings.ServerAddress.ToString();
                    default:
                        // A new AccountType needs a case here and in Icon, or reading the property
                        // throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gets the name of the user/account.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            {
                return _account.UserName;
            }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public Image Icon
        {
            get
            {
                switch (_account.AccountType)
                {
                    case AccountType.Twitter:
                        return CachedResources.Twitter;
                    case AccountType.Facebook:
                        return CachedResources.Facebook;
                    case AccountType.LinkedIn:
                        return CachedResources.Linkedin;
                    case AccountType.Producteev:
                        return CachedResources.Producteev;
                    case AccountType.Jive:
                        // Jive icons come per account from branding rather than a fixed resource.
                        return SolvaTraContext.Context.BrandingManager.GetDarkIcon(_account.UniqueId);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gets the account status.
        /// </summary>
        /// <value>The account status.</value>
        public AccountStatus AccountStatus
        {
            get
            {
                // A disabled Jive account reports Disabled whatever was stored; the stored value
                // is kept and shows again once the account is enabled.
                JiveAccountSettings jiveAccountSettings = _account as JiveAccountSettings;
                if (jiveAccountSettings != null && !jiveAccountSettings.Enabled)
                {
                    return AccountStatus.Disabled;
                }

                return _accountStatus;
            }

            set
            {
                // StatusChanged fires on every set, including setting the same value again.
                _accountStatus = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            get
            {
                // Only 1 SOI account can be default
                JiveAccountSettings jiveAccountSettings = _account as JiveAccountSettings;
                // Priority 0 marks the default; non-Jive accounts are never default.
                return jiveAccountSettings != null && jiveAccountSettings.Priority == 0;
            }
        }

        /// <summary>
        /// Gets the secure credential retrieval error.
        /// </summary>
        /// <value>The secure credential retrieval error.</value>
        public string SecureCredentialRetrievalError
        {
            // Empty string when the account is not Jive, has no credentials, or has no error, so
            // callers test for empty rather than null.
            get { return (_account as JiveAccountSettings)?.Credentials?.SecureCredentialRetrievalError ?? string.Empty; }
        }

        /// <summary>
        /// Occurs when the account status changes.
        /// </summary>
        public event Action StatusChanged;

        /// <summary>
        /// Called when the status changes.
        /// </summary>
        private void OnStatusChanged()
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var handler = StatusChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
