/*
 * Holds what the storage providers share: the account they belong to, default members, exception
 * wrapping and small file helpers. The static AddAccount hands VelnoDor accounts to
 * VelnoDorServiceProvider.AddAccount. For any other account it builds the provider for the
 * account's service name, signs it in, attaches its UI manager, account and Google contact
 * provider, and registers it with ServiceProviderFactory. The account field is set only there.
 * Operations a subclass does not override throw NotSupportedException through NotOffered, while
 * comments, discussions and data sections default to empty or null results. Subclasses report
 * failures through HandleException, which logs and rethrows, or through
 * HandleExceptionAndDecideWhenToThrowOrNot, which only logs NotSupportedException and
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using IconsManager;
using NLog;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.DataSections;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Interfaces;

namespace SolvaTra.ServiceProviders
{
    /// <summary>
    /// Base of the storage providers (Google Docs, Google Sites): the account identity, argument
    /// checks, error handling and file helpers the providers share. Operations a provider does not
    /// offer throw NotSupportedException.
    /// </summary>
    public abstract class AbstractServiceProvider : ISolvaTraServiceProvider
    {
        /// <summary>
        /// NLog logger used by the exception handlers and UpdateTokens; separate from the
        /// ProviderLogger below, which writes to LoggerManager.Logger.
        /// </summary>
        protected readonly Logger logger = LogManager.GetLogger("SolvaTra.ServiceProviders");
        private readonly ProviderLogger providerLogger = new ProviderLogger();
        /// <summary>
        /// Set only by AddAccount. While it is null, UniqueId falls back to ProviderName, and
        /// AccountName, GetInitializationData and IsDefinedBySettings give null or false.
        /// </summary>
        private AccountSettings account;
        /// <summary>
        /// Returned by GetContactProvider; replaced when a later provider for the same login is
        /// added.
        /// </summary>
        private ISolvaTraContactProvider contactProvider;

        protected AbstractServiceProvider()
        {
            // The Google icons manager is the starting value; a subclass can replace it through
            // the protected setter.
            IconsManager = new SolvaTraGoogleIconsManager();
        }

        /// <summary>
        /// Creates the provider an account names (AccountSettings.ServiceProvider "GoogleDocs" or
        /// "GoogleSites"), signs it in with the account's credential and registers it with the
        /// ServiceProviderFactory.
        /// </summary>
        public static ISolvaTraServiceProvider AddAccount(AccountSettings settings, NetworkCredential credential)
        {
            ArgChecker.AssertArgNotNull(settings, "settings");
            ArgChecker.AssertArgNotNull(credential, "credential");
            // Accounts with this provider name go to VelnoDorServiceProvider.AddAccount and skip
            // everything below, including the contact provider and the registration here.
            if (settings.ServiceProvider == Solvatra.Providers.ServiceProviders.VelnoDor.VelnoDorHelper.ProviderName)
                return Solvatra.Providers.ServiceProviders.VelnoDor.VelnoDorServiceProvider.AddAccount(settings, credential);
            AbstractServiceProvider provider;
            // The service name is compared as text with the enum name, so it must be "GoogleDocs"
            // or "GoogleSites" exactly, case included.
            if (settings.ServiceProvider == Provider.GoogleDocs.ToString())
            {
                var docs = new GoogleDocsServiceProvider();
                // Signs in before the UI manager is attached; an exception from Login leaves
                // nothing registered.
                docs.Login(credential);
                docs.UIManager = new Solvatra.Providers.ServiceProviders.Google.GoogleDocs.UIManager.GoogleDocsUIManager(docs, new Solvatra.Providers.ServiceProviders.Google.GoogleDocs.Account.GoogleDocsAccountSettings(settings));
                provider = docs;
            }
            else if (settings.ServiceProvider == Provider.GoogleSites.ToString())
            {
                var sites = new GoogleSitesServiceProvider();
                sites.Login(credential);
                sites.UIManager = new Solvatra.Providers.ServiceProviders.Google.GoogleSites.UIManager.GoogleSitesUIManager(sites);
                provider = sites;
            }
            else
                throw new NotSupportedException("Unknown service provider: " + settings.ServiceProvider);
            // From here on UniqueId, AccountName and DisplayName come from the account.
            provider.account = settings;
            // The account's Google contacts, for the contact picker of the collaborators list; the
            // providers of one Google login share one contact provider, signed in with the credential
            // the login was last added with.
            provider.contactProvider = new SolvaTra.Contacts.ContactProviders.GoogleContactProvider(credential);
            // Providers are matched on AccountName ignoring case. The new provider is registered
            // only below, so the loop reaches the earlier providers of the same login. Example:
            // adding Sites for "User1" after Docs for "user1" gives the Docs provider the new
            // contact provider.
            foreach (var other in ServiceProviderFactory.GetAllProviderInstances().OfType<AbstractServiceProvider>()
                .Where(other => string.Equals(other.AccountName, provider.AccountName, StringComparison.OrdinalIgnoreCase)))
                other.contactProvider = provider.contactProvider;
            // Registration comes last, after sign-in and setup have succeeded.
            ServiceProviderFactory.AddProviderInstance(provider);
            return provider;
        }

        public abstract string ProviderName { get; }

        /// <summary>
        /// Without an account the id falls back to ProviderName, so account-less providers of one
        /// kind share an id.
        /// </summary>
        public virtual string UniqueId { get { return account == null ? ProviderName : account.UniqueId; } }
        public virtual string AccountName { get { return account == null ? null : account.UserName; } }
        /// <summary>
        /// Example: user "user1" on provider "P" gives "user1 (P)"; with no account the null name
        /// concatenates as empty, giving " (P)".
        /// </summary>
        public virtual string DisplayName { get { return AccountName + " (" + ProviderName + ")"; } }
        public SolvaTraProviderCapabilities Capabilities { get; protected set; }
        public OfficeApplicationType CurrentApplication { get; set; }
        public ISolvaTraIconsManager IconsManager { get; protected set; }
        public IOfflineObjectsFactory OfflineObjectsFactory { get { return PlainOfflineObjectsFactory.Instance; } }
        public IProviderUIManager UIManager { get; protected set; }

        public virtual void Initialize(string initializationData) { }
        /// <summary>
        /// The account's UniqueId, the same value IsDefinedBySettings compares against.
        /// </summary>
        public virtual string GetInitializationData() { return account == null ? null : account.UniqueId; }
        public virtual bool IsOnline() { return true; }

        public virtual bool IsDefinedBySettings(AccountSettings settings)
        {
            // Matches on UniqueId only; null settings or a provider with no account never match.
            // UsersForm's removal check uses this to find documents opened through an account.
            return settings != null && account != null && settings.UniqueId == account.UniqueId;
        }

        public virtual SolvaTraFileMetadata GetFileMetadata(string fileId) { throw NotOffered("GetFileMetadata"); }
        public virtual SolvaTraFileMetadata GetFileMetadata(string folderId, string fileTitle) { throw NotOffered("GetFileMetadata"); }
        public virtual SolvaTraFolder GetFolderMetadata(string folderId) { throw NotOffered("GetFolderMetadata"); }
        public virtual SolvaTraFile GetFile(SolvaTraFileMetadata fileMetadata) { throw NotOffered("GetFile"); }

        public virtual SolvaTraFileMetadata GetFileUpdate(SolvaTraFileMetadata fileMetadata, string updateToken)
        {
            // Relies on GetFileMetadata(string), which throws NotSupportedException unless the
            // subclass overrides it.
            SolvaTraFileMetadata current = GetFileMetadata(fileMetadata.UniqueId);
            // Returns the server metadata only when it is newer beyond HasConflict's one-second
            // margin, and null otherwise; a server file that is not found also gives null.
            return current == null || !HasConflict(fileMetadata.LastModified, current.LastModified) ? null : current;
        }

        public virtual SolvaTraFileMetadata UpdateFile(SolvaTraFileMetadata fileMetadata, string localFilePath, bool overwrite) { throw NotOffered("UpdateFile"); }
        public virtual SolvaTraFileMetadata UploadFile(string fileName, string documentName, SolvaTraFolder folder, bool convert) { throw NotOffered("UploadFile"); }
        public virtual SolvaTraFileMetadata UpdateFileMetadata(SolvaTraFileMetadata fileMetadata, SolvaTraMailSettings notificationOptions) { throw NotOffered("UpdateFileMetadata"); }
        public virtual void DeleteFile(SolvaTraFileMetadata fileMetadata, bool overwrite) { throw NotOffered("DeleteFile"); }
        public virtual bool RenameFile(SolvaTraFileMetadata fileMetadata, string newName) { throw NotOffered("RenameFile"); }
        public virtual void MoveFile(SolvaTraFileMetadata fileMetadata, SolvaTraFolder sourceFolder, SolvaTraFolder targetFolder) { throw NotOffered("MoveFile"); }
        public virtual List<SolvaTraFileMetadata> GetFilesList(SolvaTraFolder folder) { throw NotOffered("GetFilesList"); }
        public virtual List<SolvaTraFolder> GetFoldersList() { throw NotOffered("GetFoldersList"); }
        public virtual List<SolvaTraFolder> GetFoldersList(SolvaTraWorkspace workspace) { throw NotOffered("GetFoldersList"); }
        public virtual List<SolvaTraWorkspace> GetWorkspaceList() { throw NotOffered("GetWorkspaceList"); }
        public virtual SolvaTraFolder CreateFolder(string folderName, SolvaTraFolder parentFolder) { throw NotOffered("CreateFolder"); }
        public virtual SolvaTraFolder CreateFolder(string folderName, SolvaTraWorkspace workspace) { throw NotOffered("CreateFolder"); }
        public virtual SolvaTraWorkspace CreateWorkspace(string workspaceName) { throw NotOffered("CreateWorkspace"); }
        public virtual void DeleteFolder(SolvaTraFolder folder) { throw NotOffered("DeleteFolder"); }
        public virtual void MoveFolder(SolvaTraFolder sourceFolder, SolvaTraFolder parentDestinationFolder) { throw NotOffered("MoveFolder"); }
        public virtual List<SolvaTraFileMetadata> Search(string query) { throw NotOffered("Search"); }
        public virtual List<SolvaTraFileMetadata> Search(string query, SolvaTraWorkspace workspace) { throw NotOffered("Search"); }
        /// <summary>
        /// Unlike the operations above, this and the members below return empty arrays or null
        /// instead of throwing.
        /// </summary>
        public virtual SolvaTraComment[] GetComments(SolvaTraFileMetadata fileMetadata) { return new SolvaTraComment[0]; }
        public virtual List<SolvaTraCollaborator> GetFileCollaborators(SolvaTraFileMetadata fileMetadata) { throw NotOffered("GetFileCollaborators"); }
        /// <summary>
        /// The Google contact provider attached by AddAccount, or null for a provider not created
        /// there.
        /// </summary>
        public virtual ISolvaTraContactProvider GetContactProvider() { return contactProvider; }
        public virtual ISolvaTraDiscussionProvider GetDiscussionProvider() { return null; }
        public virtual SolvaTraSection[] GetDataSections() { return new SolvaTraSection[0]; }

        private NotSupportedException NotOffered(string operation)
        {
            // The message is the provider name, " does not offer " and the operation, e.g. "P does
            // not offer MoveFile".
            return new NotSupportedException(ProviderName + " does not offer " + operation);
        }

        // ---- helpers the providers share ----

        protected ProviderLogger Logger { get { return providerLogger; } }

        protected static void AssertArgNotNull(object arg, string argName) { ArgChecker.AssertArgNotNull(arg, argName); }
        /// <summary>
        /// Because of the cast, a non-string argument throws InvalidCastException before the check
        /// runs.
        /// </summary>
        protected static void AssertArgNotNullOrEmpty(object arg, string argName) { ArgChecker.AssertArgNotNullOrEmpty((string)arg, argName); }
        protected static void AssertFileExists(string fileName, string argName) { ArgChecker.AssertFileExists(fileName, argName); }

        /// <summary>Logs the failure and rethrows it; nothing is swallowed here.</summary>
        protected void HandleException(Exception ex)
        {
            logger.Error("{0}: {1}", ProviderName, ex);
            // Exceptions of these types, subclasses included (ArgumentNullException is an
            // ArgumentException), are rethrown as they are. Any other is wrapped in an
            // ApplicationException whose message is prefixed with ProviderName and ": ", with the
            // original kept as InnerException.
            throw ex is ApplicationException || ex is ArgumentException || ex is InvalidOperationException || ex is SolvaTra.Common.Exceptions.SolvaTraException
                ? ex : new ApplicationException(ProviderName + ": " + ex.Message, ex);
        }

        /// <summary>
        /// Limits of the remote side (an operation it does not implement) are logged and the call
        /// goes on with no result; every other failure is handled as by HandleException.
        /// </summary>
        protected void HandleExceptionAndDecideWhenToThrowOrNot(Exception ex)
        {
            // NotOffered throws NotSupportedException, so a call that reaches an operation this
            // base does not offer is also only logged here.
            if (ex is NotImplementedException || ex is NotSupportedException)
            {
                // The caller goes on after this returns, so it has to cope with having no result.
                logger.Warn("{0}: not supported by the remote side: {1}", ProviderName, ex.Message);
                return;
            }
            HandleException(ex);
        }

        protected static object GetServiceConfigValue(ConfigManager.SettingName name) { return ConfigManager.GetSetting(name); }
        protected static string GetUserName(NetworkCredential credential) { return credential.UserName; }
        protected static string GetPassword(NetworkCredential credential) { return credential.Password; }

        /// <summary>
        /// The id is passed unchanged to GetFileMetadata(string), so paths and ids are treated
        /// alike.
        /// </summary>
        protected SolvaTraFileMetadata GetFileMetadataByPath(string fileId) { return GetFileMetadata(fileId); }

        /// <summary>The update token of a file is its entry's ETag.</summary>
        protected void UpdateTokens(Google.GData.Client.AtomEntryCollection entries)
        {
            // Only writes each entry's Id and ETag to the debug log.
            foreach (var entry in entries)
                logger.Debug("Update token of {0}: {1}", entry.Id, entry.Etag);
        }

        /// <summary>True when the server copy changed after the local one was taken.</summary>
        protected bool HasConflict(DateTime local, DateTime remote)
        {
            // Example: local at t and remote at t+1s is no conflict, while remote at t+1.5s is a
            // conflict.
            return remote > local.AddSeconds(1);
        }

        protected static string GetTempFilePath(string fileName)
        {
            // Only the directory of a TempFileHandler temp path is used; the given file name is
            // joined onto it.
            string dir = Path.GetDirectoryName(TempFileHandler.GetTempFilePath("", true));
            // Creates the directory if it is missing; an existing one is left as it is.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }

        protected static string GetFileExtension(OfficeFileType fileType)
        {
            switch (fileType)
            {
                case OfficeFileType.WordDocument: return ".doc";
                case OfficeFileType.WordDocumentX: return ".docx";
                case OfficeFileType.ExcelSpreadsheet: return ".xls";
                case OfficeFileType.ExcelSpreadsheetX: return ".xlsx";
                case OfficeFileType.ExcelSpreadsheetMacro: return ".xlsm";
                case OfficeFileType.PowerPointPresentation: return ".ppt";
                case OfficeFileType.PowerPointPresentationX: return ".pptx";
                case OfficeFileType.Pdf: return ".pdf";
                // Any file type not listed above gives an empty string rather than an exception.
                default: return string.Empty;
            }
        }

        /// <summary>Logger of the providers' plain trace lines.</summary>
        protected class ProviderLogger
        {
            /// <summary>
            /// Forwards the format and arguments to LoggerManager.Logger.Debug; Log writes at Info
            /// level.
            /// </summary>
            public void Debug(string message, params object[] args) { LoggerManager.Logger.Debug(message, args); }
            public void Log(string message) { LoggerManager.Logger.Info(message); }
        }
    }
}
