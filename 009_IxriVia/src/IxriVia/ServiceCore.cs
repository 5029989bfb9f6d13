using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SolvaTra.AddinCommon;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.AddinCommon.Telemetry;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Config.Notifications;
using SolvaTra.Common.Context;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Core;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Telemetry;
using SolvaTra.Common.Utilities;
using SolvaTra.Contacts.Controls;
using SolvaTra.Resources;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace IxriVia
{
    /// <summary>
    /// The add-in's work behind its commands: saving documents online through their provider (or
    /// into the offline cache), closing, links, e-mail, sharing, accounts, update checks, and the
    /// co-authoring of newer server versions.
    /// </summary>
    internal sealed class ServiceCore
    {
        private const string SupportAddress = "support@solvatra.com";
        private static readonly TimeSpan FocusPollInterval = TimeSpan.FromSeconds(1);
        private readonly SolvaTraApplicationEnum application;
        private readonly IxriVia.Core.WindowStatePoller focusPoller;

        public ServiceCore(SolvaTraApplicationEnum application, Action startupCompleted)
        {
            this.application = application;
            if (!SolvaTraContext.IsInitialized)
            {
                SolvaTraContext.Context = new AddinContext();
            }
            SolvaTraContext.Context.InitSynchronizationContext();
            CoAuthoringHandler = new CoAuthoringHandler();
            // The add-in follows the accounts file: the accounts saved there sign in now, and those
            // the accounts dialog (or its login program) adds, changes or removes follow.
            AccountsConfigManager.DetectedAccountAdded += OnAccountAdded;
            AccountsConfigManager.DetectedAccountModified += OnAccountModified;
            AccountsConfigManager.DetectedAccountDeleted += OnAccountDeleted;
            AccountSettings[] savedAccounts;
            try
            {
                savedAccounts = AccountsConfigManager.GetSupportedAccounts();
            }
            catch (IOException ex)
            {
                // A locked accounts file doesn't stop the start; nothing of it is kept, so a later
                // read tries again.
                LoggerManager.Logger.Error("Reading the accounts file failed", ex);
                savedAccounts = new AccountSettings[0];
            }
            foreach (AccountSettings account in savedAccounts)
            {
                OpenAccount(account);
            }
            // Office's window getting the focus back refreshes what the add-in shows of the documents.
            focusPoller = new IxriVia.Core.WindowStatePoller(FocusPollInterval);
            focusPoller.OnFocusGained += DocumentState.FocusGained;
            focusPoller.Start();
            TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.Run));
            LoggerManager.Logger.Info("Service core started for {0}", application);
            startupCompleted();
        }

        public CoAuthoringHandler CoAuthoringHandler { get; private set; }

        /// <summary>
        /// Office's own Save As on an online document: the copy goes where the user saves it and
        /// no longer stands for the online file.
        /// </summary>
        public bool OnOfficeSaveAsClicked(DocumentState state)
        {
            state.SavedToDifferentLocation();
            return true;
        }

        /// <summary>
        /// Saves the document and puts it online: a local document is uploaded where the user picks
        /// in the save dialog; an online one updates its file, as a new version or over the server's one.
        /// While the server is unreachable the file waits in the offline cache, flagged.
        /// </summary>
        public void SaveDocumentOnline(object document, bool checkIn, bool newVersion, bool silent, bool showErrors)
        {
            IDocumentHandler handler = DocumentHandlerCommon.GetDocumentHandler(document);
            DocumentState state = DocumentState.Get(handler) ?? DocumentState.Open(handler);
            SaveLocally(document);
            string path = handler.DocumentPath;
            try
            {
                if (state.IsLocal)
                {
                    if (ServiceProviderFactory.GetAllProviderInstances().Length == 0)
                    {
                        throw new InvalidOperationException(GalriTo.Instance.GetStringResource("IxriViaModule_IsDocumentOnline_SaveDocumentOnlineBeforeUsingFeature"));
                    }
                    // The user picks account, folder and name in the save dialog, with the account's save extras.
                    SolvaTraFileMetadata uploaded;
                    using (var form = new SolvaTra.FileBrowser.OpenSaveForms.SaveForms.PannelsSaveForm())
                    {
                        form.OnSavePressed += (name, folder, data) =>
                        {
                            var google = data as global::GoogleDocsServiceProvider.GoogleDocsAdvancedSaveData;
                            try
                            {
                                return folder.ServiceProvider.UploadFile(path, name, folder, google != null && google.ConvertDocument);
                            }
                            catch (Exception ex)
                            {
                                LoggerManager.Logger.Error("Saving online failed: " + path, ex);
                                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("ServiceCore_SaveDocumentOnline_ErrorOccurredDuringSave") + Environment.NewLine + ex.Message);
                                return null;
                            }
                        };
                        form.Initialize(ServiceProviderFactory.GetAllProviderInstances(), new[] { SolvaTraObjectHelper.GetTypeFromExtension(path) }, Path.GetFileNameWithoutExtension(path));
                        if (form.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        uploaded = form.SavedFile;
                    }
                    ISolvaTraServiceProvider provider = uploaded.Provider;
                    state.AttachMetadata(uploaded);
                    SolvaTraCachingManager.Instance.StoreFile(uploaded, path, true);
                    TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.FileAction, provider.ProviderName, provider.AccountName));
                    return;
                }

                SolvaTraFileMetadata metadata = state.FileMetadata;
                if (IsOffline())
                {
                    // The cache's own entry (its copy, URI and folder) takes the edit; the document's
                    // path is never the cached copy that the cache replaces (deletes).
                    SolvaTraFileMetadata cached = SolvaTraCachingManager.Instance.GetOfflineFileMetadata(metadata.UniqueIdWithProviderId);
                    if (cached == null)
                    {
                        metadata.OfflineUri = null;
                        cached = metadata;
                    }
                    SolvaTraCachingManager.Instance.StoreFile(cached, path, false);
                    SolvaTraCachingManager.Instance.FlagFile(cached, true);
                    if (!silent)
                    {
                        MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("ServiceCore_ServiceProviderUpdateFileCompleted_Offline"));
                    }
                    return;
                }
                state.StartFileUpdate();
                try
                {
                    // A check-in or a new version keeps the server's newer changes (the update is
                    // refused); "update file" overwrites them.
                    SolvaTraFileMetadata updated = metadata.Provider.UpdateFile(metadata, path, !newVersion && !checkIn);
                    state.DocumentMetadataUpdated(updated);
                    SolvaTraCachingManager.Instance.StoreFile(updated, path, true);
                }
                finally
                {
                    state.StopFileUpdate();
                }
                TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.FileAction, metadata.Provider.ProviderName, metadata.Provider.AccountName));
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Saving online failed: " + path, ex);
                if (showErrors && !silent)
                {
                    MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("IxriViaModule_OfficeEvents_BeforeSave_ErrorDuringSave") + Environment.NewLine + ex.Message);
                }
                if (checkIn)
                {
                    throw;
                }
            }
        }

        /// <summary>The document closes: its state goes. Never cancels the close.</summary>
        public bool DocumentBeforeClose(object document)
        {
            DocumentState state = DocumentState.GetByDocumentObject(document);
            if (document is Excel.Workbook)
            {
                IxriVia.TaskPanes.Excel.ExcelMergePane.CloseConflictsPane((Excel.Workbook)document);
            }
            if (state != null)
            {
                state.Close();
            }
            return false;
        }

        public void OnShutdown()
        {
            AccountsConfigManager.DetectedAccountAdded -= OnAccountAdded;
            AccountsConfigManager.DetectedAccountModified -= OnAccountModified;
            AccountsConfigManager.DetectedAccountDeleted -= OnAccountDeleted;
            focusPoller.Dispose();
            DocumentState.OfficeShutdown();
            LoggerManager.Logger.Info("Service core stopped for {0}", application);
        }

        /// <summary>
        /// Lets the user change who shares the online file, in the collaborators control of the
        /// file's provider; the provider's current metadata of the file (authors, collaborators)
        /// is what the dialog changes.
        /// </summary>
        public void CollaborateDocument(object document)
        {
            SolvaTraFileMetadata current = DocumentState.GetByDocumentObject(document).FileMetadata;
            ISolvaTraServiceProvider provider = current.Provider;
            CollaboratorsControl control = provider.UIManager.GetCollaboratorsControl(current);
            if (control == null)
            {
                MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("ServiceCore_CollaborateDocument_CollaborationSettingsCannotBeModified"));
                return;
            }
            SolvaTraFileMetadata metadata;
            try
            {
                metadata = provider.GetFileMetadata(current.UniqueId);
                metadata.Collaborators = provider.GetFileCollaborators(metadata);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Reading the collaborators failed: " + current, ex);
                MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("ServiceCore_CollaborateDocument_NoPermissionsViewCollaborators"));
                control.Dispose();
                return;
            }
            metadata.UpdateMetadata(provider);
            using (var form = new IxriVia.Forms.CollaborateForm(control, ServiceProviderFactory.GetAllProviderInstances(), metadata))
            {
                form.ShowDialog();
            }
        }

        /// <summary>Opens a new mail carrying the document's link.</summary>
        public void EmailDocument(object document)
        {
            SolvaTraFileMetadata metadata = GetOnlineMetadata(document);
            ProcessHelper.OpenUrl("mailto:?subject=" + Uri.EscapeDataString(metadata.Name) + "&body=" + Uri.EscapeDataString(GetUrl(metadata)));
            TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.SendEmail, metadata.Provider.ProviderName, metadata.Provider.AccountName));
        }

        public void OpenUrlInBrowser(object document)
        {
            SolvaTraFileMetadata metadata = GetOnlineMetadata(document);
            ProcessHelper.OpenUrl(GetUrl(metadata));
            TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.OpenOnline, metadata.Provider.ProviderName, metadata.Provider.AccountName));
        }

        public void CopyUrlToClipboard(object document)
        {
            SolvaTraFileMetadata metadata = GetOnlineMetadata(document);
            Clipboard.SetText(GetUrl(metadata));
            TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.CopyDocumentUrl, metadata.Provider.ProviderName, metadata.Provider.AccountName));
        }

        /// <summary>
        /// Lets the user pick an online file of the accounts in the open dialog; a file its account
        /// may open is opened as an online document, a refused one shows the refusal.
        /// </summary>
        public void OpenOnlineDocument()
        {
            using (var form = new SolvaTra.FileBrowser.OpenSaveForms.OpenForms.PannelsOpenForm())
            {
                form.OnOpenPressed += file =>
                {
                    var account = new SolvatraAccount(file.Provider, null);
                    if (!file.Provider.UIManager.ValidateOpenFile(file, account))
                    {
                        new OGURA.LicensingMessageBox(account.AccountName, OGURA.LicensingMessageBox.ShowMode.AddLicenseOnly, form.Text).ShowDialog(form);
                        return null;
                    }
                    try
                    {
                        OpenOnline(file);
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Logger.Error("Error opening the online document", ex);
                        MessageBoxHandler.ShowError(GalriTo.Instance.GetStringResource("ServiceCore_OpenOnlineDocument_ErrorWhileDownloading") + Environment.NewLine + ex.Message);
                        return null;
                    }
                    return new SolvaTraFile(file);
                };
                OfficeApplicationType host = application == SolvaTraApplicationEnum.Excel ? OfficeApplicationType.Excel
                    : application == SolvaTraApplicationEnum.PowerPoint ? OfficeApplicationType.PowerPoint : OfficeApplicationType.Word;
                form.Initialize(ServiceProviderFactory.GetAllProviderInstances(), SolvaTraObjectHelper.GetFileTypesForApplication(host).ToArray());
                form.ShowDialog();
            }
        }

        /// <summary>Downloads the online file next to the cache, marks it online and opens it in the host.</summary>
        internal static object OpenOnline(SolvaTraFileMetadata metadata)
        {
            string path = CoAuthoringHandler.Download(metadata);
            DocumentPropertiesFileHandler.SetPropertiesByFile(path, metadata);
            object document = OfficeDocumentHelper.OpenDocument(path, false);
            TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.OpenOnline, metadata.Provider.ProviderName, metadata.Provider.AccountName));
            return document;
        }

        /// <summary>No file names a help page or file for this add-in: the user is told help could not be opened.</summary>
        public void ShowHelp()
        {
            MessageBoxHandler.ShowWarn(GalriTo.Instance.GetStringResource("ServiceCore_ShowHelp_HelpCouldNotBeOpened"));
        }

        /// <summary>The About box, with the version the installer recorded, else the add-in's own.</summary>
        public void ShowAbout()
        {
            using (var form = new IxriVia.Forms.AboutForm(ConfigManager.GlobalConfiguration.ProductDisplayName, Solvatra.Common.VersionManager.VersionNumber ?? GetType().Assembly.GetName().Version))
            {
                form.ShowDialog();
            }
        }

        /// <summary>The add-in's settings: proxy server and local cache.</summary>
        public void ShowOptions()
        {
            using (var form = new SolvaTra.CredentialManagement.Forms.SettingsForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Reads the update feed the settings name; a newer version is downloaded (the user sees its
        /// progress) and installed when the user asks. Each failure is reported to the user.
        /// </summary>
        public void CheckForUpdates()
        {
            var texts = GalriTo.Instance;
            string feed = ConfigManager.GetSetting(ConfigManager.SettingName.GlobalAutoUpdateUrl);
            if (string.IsNullOrEmpty(feed))
            {
                LoggerManager.Logger.Warn("No update feed is set");
                MessageBoxHandler.ShowWarn(texts.GetStringResource("ServiceCore_CheckForUpdates_CantCheckForUpdates"));
                return;
            }
            using (var updater = new Solvatra.Setup.AutoUpdate.FenteRel(null, TimeSpan.Zero, feed))
            {
                object update = null;
                string version = null;
                Exception error = WaitFormHandler.RunWithWaitForm(texts.GetStringResource("ServiceCore_CheckForUpdates_CheckingForUpdates"), () => version = updater.GetUpdatedVersion(out update));
                if (error != null)
                {
                    LoggerManager.Logger.Error("Update check failed: {0}", error);
                    MessageBoxHandler.ShowError(texts.GetStringResource("ServiceCore_CheckForUpdates_ErrorWhileCheckingUpdates"));
                    return;
                }
                LoggerManager.Logger.Info("Update check: {0}", version ?? "up to date");
                if (version == null)
                {
                    MessageBoxHandler.ShowInfo(texts.GetStringResource("ServiceCore_CheckForUpdates_RunningLatestVersion"));
                    return;
                }
                SolvaTraUpdateAvailable(updater, version, update);
            }
        }

        /// <summary>Downloads the newer version with the user watching; installs it when the user asks.</summary>
        private static void SolvaTraUpdateAvailable(Solvatra.Setup.AutoUpdate.FenteRel updater, string version, object update)
        {
            var texts = GalriTo.Instance;
            using (var form = new IxriVia.Forms.AutoUpdateForm(updater, version, update))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    if (form.Error != null)
                    {
                        MessageBoxHandler.ShowError(texts.GetStringResource("ServiceCore_SolvaTraUpdateAvailable_ErrorDownloadingUpdate"));
                    }
                    return;
                }
            }
            try
            {
                updater.Install(update);
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("Installing version {0} failed: {1}", version, ex);
                MessageBoxHandler.ShowError(texts.GetStringResource("ServiceCore_SolvaTraUpdateAvailable_ErrorInstallingUpdate"));
            }
        }

        public void SendFeedback()
        {
            ProcessHelper.OpenUrl("mailto:" + SupportAddress + "?subject=" + Uri.EscapeDataString(ConfigManager.GlobalConfiguration.ProductDisplayName + " feedback"));
        }

        /// <summary>Opens a bug report mail to support, carrying the Office build and the add-in version.</summary>
        public void BugReport()
        {
            string body = string.Format("Office {0} {1}, add-in {2}", CommonUtilities.OfficeVersion, CommonUtilities.OfficeBuild, GetType().Assembly.GetName().Version);
            ProcessHelper.OpenUrl("mailto:" + SupportAddress + "?subject=" + Uri.EscapeDataString(ConfigManager.GlobalConfiguration.ProductDisplayName + " bug report") + "&body=" + Uri.EscapeDataString(body));
        }

        /// <summary>Signs the account in and keeps it in the settings.</summary>
        public void AddAccount(AccountSettings settings, NetworkCredential credential)
        {
            ISolvaTraServiceProvider provider = SolvaTra.ServiceProviders.AbstractServiceProvider.AddAccount(settings, credential);
            // The password goes to the credential store with the account, for the next start; an
            // account already kept (an edit) gets the new one.
            settings.Credentials = new BasicCredentialsInfo { UserName = credential.UserName, Password = credential.Password };
            AccountsConfigManager.SetAccount(settings);
            TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.AccountAdded, provider.ProviderName, provider.AccountName));
        }

        /// <summary>The account's providers go, with their files in the offline cache, and the account with its password.</summary>
        public void RemoveAccount(AccountSettings settings)
        {
            ISolvaTraServiceProvider provider = ServiceProviderFactory.GetProviderInstance(settings);
            if (provider != null)
            {
                SolvaTraCachingManager.Instance.RemoveProviderFromCache(provider);
                ServiceProviderFactory.RemoveProviderInstance(provider);
            }
            AccountsConfigManager.RemoveAccount(settings);
        }

        private void OnAccountAdded(object sender, AccountSettingAddedEventArgs e)
        {
            OpenAccount(e.Account);
        }

        /// <summary>A changed account signs in again with its new settings.</summary>
        private void OnAccountModified(object sender, AccountSettingModifiedEventArgs e)
        {
            ISolvaTraServiceProvider old = ServiceProviderFactory.GetAllProviderInstances().FirstOrDefault(p => p.IsDefinedBySettings(e.OldAccount));
            if (old != null)
            {
                ServiceProviderFactory.RemoveProviderInstance(old);
            }
            OpenAccount(e.NewAccount);
        }

        private void OnAccountDeleted(object sender, AccountSettingDeletedEventArgs e)
        {
            RemoveAccount(e.Account);
        }

        /// <summary>
        /// Signs a saved account in with the credential kept in its settings, unless it already has
        /// its provider. An account that cannot sign in is logged and left out.
        /// </summary>
        private static void OpenAccount(AccountSettings settings)
        {
            var basic = settings.Credentials as BasicCredentialsInfo;
            if (basic == null || ServiceProviderFactory.GetAllProviderInstances().Any(p => p.IsDefinedBySettings(settings)))
            {
                return;
            }
            try
            {
                SolvaTra.ServiceProviders.AbstractServiceProvider.AddAccount(settings, new NetworkCredential(basic.UserName, basic.Password));
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error("The account could not sign in: " + settings, ex);
            }
        }

        /// <summary>Asks the server for a version newer than the document's; one found opens the merge choices.</summary>
        public void CheckFileUpdates(object document, bool showMessage)
        {
            DocumentState state = DocumentState.GetByDocumentObject(document);
            SolvaTraFileMetadata newer = state.FileMetadata.Provider.GetFileUpdate(state.FileMetadata, state.CurrentUpdateToken);
            if (newer != null)
            {
                state.NewMetadata = newer;
                CoAuthoringHandler.NewVersionFound(state, newer);
            }
            else if (showMessage)
            {
                MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("IxriViaModule_IsCoAuthoringEnabled_DocumentNotUpdated"));
            }
        }

        /// <summary>Writes the host document to its file without the add-in taking the save over.</summary>
        internal static void SaveLocally(object document)
        {
            OfficeDocumentHelper.IgnoreSave = true;
            try
            {
                if (document is Word.Document) ((Word.Document)document).Save();
                else if (document is Excel.Workbook) ((Excel.Workbook)document).Save();
                else if (document is PowerPoint.Presentation) ((PowerPoint.Presentation)document).Save();
            }
            finally
            {
                OfficeDocumentHelper.IgnoreSave = false;
            }
        }

        /// <summary>The server cannot be reached, or the user chose to work offline.</summary>
        internal static bool IsOffline()
        {
            ServerStatuses status = SolvaTraCachingManager.Instance.CurrentStatus;
            return status == ServerStatuses.Offline || status == ServerStatuses.Manual;
        }

        private static SolvaTraFileMetadata GetOnlineMetadata(object document)
        {
            return DocumentState.GetByDocumentObject(document).FileMetadata;
        }

        /// <summary>
        /// The document's page in the service, as the provider names it: its alternate (page)
        /// address where it keeps one apart from its API address, else its address. A document
        /// reopened from its side file knows only its id; the provider's metadata gives the rest.
        /// </summary>
        private static string GetUrl(SolvaTraFileMetadata metadata)
        {
            SolvaTraFileMetadata online = metadata.AlternateUrl == null && metadata.Url == null ? metadata.Provider.GetFileMetadata(metadata.UniqueId) : metadata;
            return online.AlternateUrl ?? online.Url ?? online.Uri;
        }
    }
}
