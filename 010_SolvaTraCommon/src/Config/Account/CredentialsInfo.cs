/*
 * Base type for an account's login credentials, saved as a CredentialsInfo XML element whose
 * LoginType child picks the concrete subclass. Load creates that subclass and attaches the owning
 * account. It then lets the subclass read its own elements through Initialize and finally pulls
 * any stored secret back in. Subclasses that return true from UsingSecureCredential keep their
 * secret in a locked SecureString instead of the XML. Serialize writes that secret through
 * Advapi32 under a key built from the account, or deletes the entry when the secret is null, so
 * Account must be set before any of these calls.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// When inheriting from this class, make sure to also update 
    /// CredentialsInfo.Load()
    /// </summary>
    public abstract class CredentialsInfo
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The name of the XML node to save
        /// </summary>
        internal const string RootNode = "CredentialsInfo";
        /// <summary>
        /// The node of the type of login
        /// </summary>
        private const string LoginTypeNode = "LoginType";
        /// <summary>
        /// Guards both reading and replacing _secureCredential, so a reader never gets an instance
        /// that a concurrent setter is disposing.
        /// </summary>
        private readonly object _secureCredSyncObj = new object();

        /// <summary>
        /// Null means no secret; once assigned, the instance is read-only and is replaced as a
        /// whole by the setter.
        /// </summary>
        private SecureString _secureCredential;
        public abstract LoginType LoginType { get; }

        /// <summary>
        /// Initailizes the object with a xml element
        /// </summary>
        protected abstract void Initialize(XElement xml);
        
        public bool IsDirty { get; set; }

        /// <summary>
        /// When false, ReadStoredCredentials, StoreCredentials and DeleteCredentials all do
        /// nothing.
        /// </summary>
        protected virtual bool UsingSecureCredential { get { return false; } }
        protected string SecureCredential
        {
            get
            {
                lock (_secureCredSyncObj)
                {
                    return _secureCredential == null ? null : _secureCredential.CreateString();
                }
            }
            set
            {
                lock (_secureCredSyncObj)
                {
                    // The old SecureString is disposed before being dropped; assigning null
                    // therefore leaves no secret at all.
                    if(_secureCredential != null)
                    {
                        _secureCredential.Dispose();  //Clear data
                        _secureCredential = null;
                    }
                    // An empty string still creates a SecureString, just one with zero characters.
                    if(value != null)
                    {
                        _secureCredential = new SecureString();
                        value.ForEach(_secureCredential.AppendChar);
                        // Read-only, so the only way to change the secret is through this setter.
                        _secureCredential.MakeReadOnly();
                    }
                }
            }
        }

        /// <summary>
        /// Set by ReadStoredCredentials when the stored value is missing or empty; it is never
        /// cleared here.
        /// </summary>
        public string SecureCredentialRetrievalError { get; set; }

        internal AccountSettings Account { get; set; }

        /// <summary>
        /// Serializes this object
        /// </summary>
        internal virtual XElement Serialize()
        {
            // Storing runs on every Serialize, so saving configuration also writes or deletes the
            // secret in the credential store.
            StoreCredentials();
            return new XElement(RootNode, new XElement(LoginTypeNode, LoginType));
        }
        internal void ReadStoredCredentials()
        {
            if (UsingSecureCredential)
            {
                string uniqueKey = GetCredentialUniqueKey();

                string password = Advapi32.ReadCred(uniqueKey);

                // An empty result records an error but is still assigned below, replacing any
                // secret already held.
                if(password.IsNullOrEmpty())
                {
                    _log.WarnFormat("The credential for the key '{0}' were empty", uniqueKey);

                    SecureCredentialRetrievalError = GStrings.SecureCredentialRetrievalError;
                }
            
                SecureCredential = password;
            }
        }

        private void StoreCredentials()
        {
            if (UsingSecureCredential)
            {
                // The SecureString itself, not the plain string, is handed to WriteCred; a null
                // secret removes the stored entry instead.
                if(SecureCredential != null)
                {
                    Advapi32.WriteCred(GetCredentialUniqueKey(), _secureCredential);
                }
                else
                {
                    DeleteCredentials();
                }
            }
        }

        internal void DeleteCredentials()
        {
            if (UsingSecureCredential)
            {
                string key = GetCredentialUniqueKey();
                // Deletion happens only when a non-empty value exists; a failure during deletion
                // is logged and swallowed.
                if (!string.IsNullOrEmpty(Advapi32.ReadCred(key)))
                {
                    try
                    {
                        _log.WarnFormat("Deleting credential for the key '{0}' ... StackTrace: {1}", key, new StackTrace());
                        Advapi32.DeleteCred(key);
                    }
                    catch (Exception ex)
                    {
                        _log.Warn("Error while removing credentials. Ignore.",ex);
                    }
                }
            }
        }

        private string GetCredentialUniqueKey()
        {
            return string.Format("{0}\\{1}", Account.UniqueId, Account.UserName);
        }


        /// <summary>
        /// Loads a new Credentials Info object from XML
        /// </summary>
        internal static CredentialsInfo Load(AccountSettings account, XElement xml)
        {
            ArgChecker.AssertArgNotNull(xml, "xml");
            LoginType credentialsType = xml.GetElementEnumVal<LoginType>(LoginTypeNode);
            CredentialsInfo retVal;
            // Every subclass needs a case here; an unlisted LoginType throws
            // ArgumentOutOfRangeException.
            switch (credentialsType)
            {
                case LoginType.Basic:
                    retVal = new BasicCredentialsInfo();
                    break;
                case LoginType.SessionBased:
                    retVal = new SessionBasedCredentialsInfo();
                    break;
                case LoginType.OAuth:
                    retVal = new OAuthCredentialsInfo();
                    break;
                case LoginType.OAuth10A:
                    retVal = new OAuth10ACredentialsInfo();
                    break;
                case LoginType.OAuth20:
                    retVal = new OAuth20CredentialsInfo();
                    break;
                case LoginType.WindowsAuthentication:
                    retVal = new WindowsCredentialsInfo();
                    break;
                case LoginType.Anonymous:
                    retVal = new AnonymousCredentialsInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Account is set before Initialize and ReadStoredCredentials because the credential
            // key is derived from it.
            retVal.Account = account;
            retVal.Initialize(xml);
            retVal.ReadStoredCredentials();
            return retVal;
        }
    }
}
