/*
 * Exposes one Google Docs flag, whether the account is a Google Apps Premier account. The flag is
 * stored as an IsPremier child element inside the inherited CustomProperties XML, so it is kept
 * along with the other account settings.
 */
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;

namespace Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account
{
    /// <summary>
    /// Holds the account configuration settings
    /// </summary>
    public class GoogleDocsAccountSettings : AccountSettings
    {
        private static class AccountSettingNames
        {
            // ReSharper disable InconsistentNaming
            public const string IsPremierKey = "IsPremier";
                // ReSharper restore InconsistentNaming
        }

        public GoogleDocsAccountSettings(AccountSettings settings)
            : base(settings)
        {
        }

        public bool? IsGoogleAppsPremierAccount
        {
            get
            {
                // Null means unknown. It is returned when there is no CustomProperties element or
                // no IsPremier child, when the value is empty, or when bool.TryParse rejects the
                // text.
                if (CustomProperties != null)
                {
                    var elm = CustomProperties.Element(AccountSettingNames.IsPremierKey);
                    bool isPremier;
                    if (elm != null && !string.IsNullOrEmpty(elm.Value) && bool.TryParse(elm.Value, out isPremier))
                    {
                        return isPremier;
                    }
                }
                return null;
            }
            set
            {
                // A null value becomes an empty string, which the getter reads back as null. True
                // and false are written as "True" and "False", which TryParse accepts.
                var elm = new XElement(AccountSettingNames.IsPremierKey) {Value = value.ToString()};
                if (CustomProperties == null)
                {
                    CustomProperties = new XElement("CustomProperties");
                }
                var existing = CustomProperties.Element(AccountSettingNames.IsPremierKey);
                if (existing == null)
                {
                    CustomProperties.Add(elm);
                }
                else
                {
                    // Replacing rather than adding keeps only one IsPremier child, since Element
                    // reads just the first match.
                    existing.ReplaceWith(elm);
                }
            }
        }
        
    }
}
