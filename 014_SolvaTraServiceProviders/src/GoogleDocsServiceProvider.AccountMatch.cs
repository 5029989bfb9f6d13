/*
 * Decides whether saved account settings describe the same Google Docs account as the user name
 * held in this provider's credentials.
 */
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement;
using AtomEntryCollection=Google.GData.Client.AtomEntryCollection;
using SolvaTra.Common;
using Service=Google.GData.Client.Service;

namespace SolvaTra.ServiceProviders
{
    public partial class GoogleDocsServiceProvider:AbstractServiceProvider
    {
        #region Global

        bool IsSameAccount(AccountSettings accountSettings)
        {
            // True only when both checks pass. String == is case-sensitive and ordinal, so a user
            // name differing only in letter case counts as another account. The provider must
            // equal the GoogleDocs enum name exactly.
            return accountSettings.UserName == credentials.UserName && accountSettings.ServiceProvider == Provider.GoogleDocs.ToString();
        }

        #endregion
    }
}
