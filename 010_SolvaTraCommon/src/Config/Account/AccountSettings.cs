using System;
using System.Xml.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// One configured account, saved as an Account element of the accounts file. Two settings
    /// are the same account when their UniqueId is the same.
    /// </summary>
    public class AccountSettings
    {
        internal const string RootNode = "Account";
        private const string UniqueIdNode = "UniqueId";
        private const string AccountTypeNode = "AccountType";
        private const string UserNameNode = "UserName";
        private const string ServiceProviderNode = "ServiceProvider";
        private const string LastChangeTicksNode = "LastChangeTicks";
        private const string CustomPropertiesNode = "CustomProperties";

        private CredentialsInfo _credentials;

        public AccountSettings(AccountType accountType)
        {
            AccountType = accountType;
            // Social accounts exist once per type, so the type names them until set otherwise.
            UniqueId = accountType.ToString();
        }

        /// <summary>
        /// Copy constructor, used to view an account through a provider-specific settings class.
        /// </summary>
        public AccountSettings(AccountSettings other)
        {
            ArgChecker.AssertArgNotNull(other, "other");
            SetAccountProperties(other);
        }

        public string UniqueId { get; set; }
        public AccountType AccountType { get; private set; }
        public string UserName { get; set; }

        public string Username
        {
            get { return UserName; }
            set { UserName = value; }
        }

        /// <summary>
        /// The name of the service provider the account belongs to (e.g. Provider.GoogleDocs).
        /// </summary>
        public string ServiceProvider { get; set; }
        public long LastChangeTicks { get; set; }
        public XElement CustomProperties { get; set; }

        public CredentialsInfo Credentials
        {
            get { return _credentials; }
            set
            {
                _credentials = value;
                if (value != null)
                {
                    value.Account = this;
                }
            }
        }

        /// <summary>
        /// Copies every property of the other account into this one.
        /// </summary>
        public virtual void SetAccountProperties(AccountSettings other)
        {
            ArgChecker.AssertArgNotNull(other, "other");
            UniqueId = other.UniqueId;
            AccountType = other.AccountType;
            UserName = other.UserName;
            ServiceProvider = other.ServiceProvider;
            LastChangeTicks = other.LastChangeTicks;
            CustomProperties = other.CustomProperties == null ? null : new XElement(other.CustomProperties);
            Credentials = other.Credentials;
        }

        /// <summary>
        /// Writes this account back to the accounts file.
        /// </summary>
        public void Save()
        {
            AccountsConfigManager.SetAccount(this);
        }

        /// <summary>
        /// True when the updated copy was changed later than the old one.
        /// </summary>
        public static bool IsNewer(AccountSettings oldAccount, AccountSettings updatedAccount)
        {
            ArgChecker.AssertArgNotNull(oldAccount, "oldAccount");
            ArgChecker.AssertArgNotNull(updatedAccount, "updatedAccount");
            return updatedAccount.LastChangeTicks > oldAccount.LastChangeTicks;
        }

        public static AccountSettings Load(XElement xml)
        {
            ArgChecker.AssertArgNotNull(xml, "xml");
            var accountType = (AccountType)Enum.Parse(typeof(AccountType), ReadElement(xml, AccountTypeNode));
            AccountSettings account = accountType == AccountType.Jive ? new JiveAccountSettings() : new AccountSettings(accountType);
            account.UniqueId = ReadElement(xml, UniqueIdNode) ?? account.UniqueId;
            account.UserName = ReadElement(xml, UserNameNode);
            account.ServiceProvider = ReadElement(xml, ServiceProviderNode);
            long ticks;
            account.LastChangeTicks = long.TryParse(ReadElement(xml, LastChangeTicksNode), out ticks) ? ticks : 0;
            XElement custom = xml.Element(CustomPropertiesNode);
            account.CustomProperties = custom == null ? null : new XElement(custom);
            account.LoadProperties(xml);
            // Credentials come last: their store key is built from UniqueId and UserName.
            XElement credentials = xml.Element(CredentialsInfo.RootNode);
            if (credentials != null)
            {
                account.Credentials = CredentialsInfo.Load(account, credentials);
            }

            return account;
        }

        public XElement Serialize()
        {
            var xml = new XElement(RootNode,
                new XElement(UniqueIdNode, UniqueId),
                new XElement(AccountTypeNode, AccountType),
                new XElement(UserNameNode, UserName),
                new XElement(ServiceProviderNode, ServiceProvider),
                new XElement(LastChangeTicksNode, LastChangeTicks));
            SerializeProperties(xml);
            if (Credentials != null)
            {
                xml.Add(Credentials.Serialize());
            }

            if (CustomProperties != null)
            {
                xml.Add(new XElement(CustomPropertiesNode, CustomProperties.Elements()));
            }

            return xml;
        }

        /// <summary>
        /// Reads the properties a subclass adds to the Account element.
        /// </summary>
        protected virtual void LoadProperties(XElement xml)
        {
        }

        /// <summary>
        /// Writes the properties a subclass adds to the Account element.
        /// </summary>
        protected virtual void SerializeProperties(XElement xml)
        {
        }

        protected static string ReadElement(XElement xml, string name)
        {
            XElement element = xml.Element(name);
            return element == null || element.IsEmpty ? null : element.Value;
        }

        public static bool operator ==(AccountSettings left, AccountSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.UniqueId == right.UniqueId;
        }

        public static bool operator !=(AccountSettings left, AccountSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == obj as AccountSettings;
        }

        public override int GetHashCode()
        {
            return UniqueId == null ? 0 : UniqueId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", UniqueId, AccountType, UserName);
        }
    }
}
