/*
 * Sets up the add-in inside the Office host and keeps its ribbon in step with document and server
 * state. OnStartup registers skins, detects the host application and builds ServiceCore with
 * SignalCompletion as its callback. It then subscribes handlers to co-authoring, document-state,
 * task-pane and caching-manager events, and only after that starts the online/offline monitor.
 * OnAddinStartup fills ribbon captions, menus and tooltips from the resourceProvider field, which
 * ResetSolvaTraResources can swap for a provider loaded by reflection from an assembly named in
 * global configuration. Status and focus events are marshalled to the UI thread before
 * RefreshDocumentState runs, and ApplyMergeCapabilities turns capability flags into the visible
 * and enabled state of each merge control.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;

namespace IxriVia
{
    public partial class IxriViaModule : AddinExpress.MSO.ADXAddinModule, SolvaTra.Common.Interfaces.IOfficeAddIn
    {
        /// <summary>
        /// Pushes localized text into ribbon controls, menus and command bars, one resource key per
        /// control. Every value is read from the resourceProvider field when this runs, so
        /// whichever provider is assigned at that moment decides the text. Replacing the provider
        /// later does not change controls already filled.
        /// </summary>
        private void LoadRibbonResources()
        {
            // Log the currect thread culture(UI and culture) at time of finding the resource text
            SolvaTra.Common.Log.LoggerManager.Logger.Debug($"Initializing addin with ui culture: {System.Threading.Thread.CurrentThread.CurrentUICulture} and culture: {System.Threading.Thread.CurrentThread.CurrentCulture}");
            // Tooltips are set through helper methods here. LoadTooltips later assigns the same
            // keys to the matching ToolTip properties, so a key change must be made in both places
            // to stay consistent.
            SetPermissionsControlsToolTip(resourceProvider.GetStringResource("chrome_permissions_default_extended"));
            SetCheckFileUpdatesToolTip(resourceProvider.GetStringResource("chrome_checkfileupdates_default_extended"));
            SetUpdateFileToolTip(resourceProvider.GetStringResource("chrome_updatefile_default_extended"));
            SetPreviewMergeToolTip(resourceProvider.GetStringResource("chrome_previewmerge_default_extended"));
            SetManualMergeToolTip(resourceProvider.GetStringResource("chrome_manualmerge_default_extended"));
            SetAutoMergeToolTip(resourceProvider.GetStringResource("chrome_automerge_default_extended"));
            SetOverrideToolTip(resourceProvider.GetStringResource("chrome_override_default_extended"));
            SetWebSearchToolTip(resourceProvider.GetStringResource("chrome_websearch_default_extended"));
            SetImageSearchToolTip(resourceProvider.GetStringResource("chrome_imagesearch_default_extended"));
            SetSettingsToolTip(resourceProvider.GetStringResource("chrome_additionalapp_settings_extended"));
            SetAccountsToolTip(resourceProvider.GetStringResource("chrome_additionalapp_accounts_extended"));
            SetOptionsToolTip(resourceProvider.GetStringResource("chrome_additionalapp_options_extended"));
            SetCheckForUpdatesToolTip(resourceProvider.GetStringResource("chrome_additionalapp_checkforupdates_extended"));
            SetSendFeedbackToolTip(resourceProvider.GetStringResource("chrome_additionalapp_sendfeedback_extended"));
            SetBugReportToolTip(resourceProvider.GetStringResource("chrome_additionalapp_bugreport_extended"));
            // Captions and control names follow the tooltips. PermissionsControls and
            // CheckFileUpdates are written here and written again by the Reapply helpers in
            // LoadTooltips.
            SetPermissionsControlsName(resourceProvider.GetStringResource("chrome_permissions_default_title_diet"));
            SetCheckFileUpdatesCaption(resourceProvider.GetStringResource("chrome_checkfileupdates_default_title_diet"));
            SetUpdateFileCaption(resourceProvider.GetStringResource("chrome_updatefile_default_title_diet"));
            SetDashboardControlsName(resourceProvider.GetStringResource("chrome_dashboard_default_title_diet"));
            SetPreviewMergeCaption(resourceProvider.GetStringResource("chrome_rapidinsert_previewmerge_default_title_full"));
            SetManualMergeCaption(resourceProvider.GetStringResource("chrome_rapidinsert_manualmerge_default_title_full"));
            SetSaveCaption(resourceProvider.GetStringResource("chrome_resource_text_22"));
            SetSaveAsCaption(resourceProvider.GetStringResource("chrome_resource_text_23"));
            SetEmailCaption(resourceProvider.GetStringResource("chrome_resource_text_24"));
            SetCopyLinkCaption(resourceProvider.GetStringResource("chrome_resource_text_25"));
            SetOpenOnlineCaption(resourceProvider.GetStringResource("chrome_resource_text_26"));
            // Controls without a Set helper get their text by direct property assignment. Each
            // menu has its own CommandBarName key.
            mainMenu.CommandBarName         = resourceProvider.GetStringResource("chrome_additionalapps_default_extended_lower");
            mainRibbonButton.Description    = resourceProvider.GetStringResource("chrome_resource_text_28");
            ribbonMenu.ScreenTip            = resourceProvider.GetStringResource("chrome_additionalapps_default_extended");
            mainRibbonGroup.Caption         = resourceProvider.GetStringResource("chrome_group_collab_diet");
            mergeRibbonGroup.Caption        = resourceProvider.GetStringResource("chrome_group_buildinfo_diet");
            accountRibbonGroup.Caption      = resourceProvider.GetStringResource("chrome_group_addins_diet");
            statusRibbonLabel.Caption       = resourceProvider.GetStringResource("chrome_buildinfo_dashboardrefreshed");
            settingsRibbonGroup.Caption     = resourceProvider.GetStringResource("chrome_group_rapidinsert_diet");
            secondaryMainMenu.CommandBarName = resourceProvider.GetStringResource("sharedmenus_text_submenutext_lower");
            contextMainMenu.CommandBarName  = resourceProvider.GetStringResource("chrome_resource_text_36");
        }

        /// <summary>
        /// The out value starts as the current field and is replaced only when every reflection
        /// step succeeds and a non-null provider comes back. Any failure logs and returns, leaving
        /// the out value on the existing provider. The field this.resourceProvider itself is not
        /// assigned here, so the caller must store the result if it wants it used.
        /// </summary>
        private void ResetSolvaTraResources(out SolvaTra.Resources.GalriTo resourceProvider)
        {
            resourceProvider = this.resourceProvider;

            string assemblyName = SolvaTra.Common.Config.ConfigManager.GlobalConfiguration.AddinResourcesTypeAssemblyFullName;
            string resourcesTypeName = SolvaTra.Common.Config.ConfigManager.GlobalConfiguration.AddinResourcesTypeFullName;
            // Both the assembly name and the type name must be non-empty. If either is missing,
            // loading is skipped with a debug entry rather than an error, so running without the
            // resource assembly is treated as normal.
            if (string.IsNullOrEmpty(resourcesTypeName) || string.IsNullOrEmpty(assemblyName))
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Debug("Skip loading addin resource assembly, please install ObveVex.VS17.Resources.dll in Addin folder.");
                return;
            }

            Assembly assembly;
            try
            {
                // Assembly.Load resolves the configured full name and throws when the assembly
                // cannot be found or loaded. That exception is caught and logged, and the method
                // ends there.
                assembly = Assembly.Load(assemblyName);
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error($"Cannot get assembly reference: {assemblyName} Error: {ex}");
                return;
            }
            if (assembly is null)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error($"Cannot find assembly reference: {assemblyName}");
                return;
            }

            // With this overload, Assembly.GetType returns null instead of throwing when the type
            // is missing, which is why the result is null-checked.
            Type type = assembly.GetType(resourcesTypeName);
            if (type is null)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error($"Cannot find type : {resourcesTypeName} from assembly: { assemblyName }");
                return;
            }


            // An empty Type array asks for a public parameterless instance constructor. A type
            // that offers only constructors with parameters yields null here.
            System.Reflection.ConstructorInfo resourcesCtor = type.GetConstructor(new Type[] { });
            if (resourcesCtor is null)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error($"Cannot type default constructor: {resourcesTypeName} from assembly: { assemblyName }");
                return;
            }

            // The try block covers constructor invocation, InitializeOfficeAddin and
            // GetResourceProvider. An exception thrown inside the constructor arrives wrapped by
            // reflection, and all of these end in the single logged catch below.
            try {
                object instance = resourcesCtor.Invoke(new object[] {});
                if (instance is null)
                {
                    SolvaTra.Common.Log.LoggerManager.Logger.Error($"Cannot create instance of : {resourcesTypeName} from assembly: {assemblyName }");
                    return;
                }
                else if (!(instance is SolvaTra.Common.Interfaces.IAddinResourceProvider))
                {
                    SolvaTra.Common.Log.LoggerManager.Logger.Error($"The instance created from {resourcesTypeName} is not implemented IAddinResourceProvider, from assembly: {assemblyName }");
                    return;
                }

                SolvaTra.Common.Interfaces.IAddinResourceProvider addinResourceProvider = (SolvaTra.Common.Interfaces.IAddinResourceProvider)instance;
                // The provider receives this module as its IOfficeAddIn before it is asked for a
                // resource provider, so it can use the host while building one.
                addinResourceProvider.InitializeOfficeAddin(this);
                SolvaTra.Resources.GalriTo galriTo = addinResourceProvider.GetResourceProvider();
                // A null provider is ignored and the current one kept, so the out value is never
                // set to null by this path.
                if (!(galriTo is null))
                {
                    resourceProvider = galriTo;
                }
            }
            catch(Exception e)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Error($"Exception when calling constructor or GetResourceProvider func from {resourcesTypeName}, from assembly: {assemblyName }, Error: {e}");
            }
        }

        #region Addin Express Event Handler
        /// <summary>
        /// Runs colors, the sync button state and the what's-new check before any text is loaded.
        /// LoadTooltips comes after LoadRibbonResources, so where both write the same control, the
        /// later assignment is the one that remains.
        /// </summary>
        private void OnAddinStartup(object sender, EventArgs e)
        {
            ApplyControlColors();
            // Puts the sync status button into its released, unpressed state at startup.
            syncStatusButton.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
            ShowWhatsNewIfNeeded();
            LoadRibbonResources();
            LoadTooltips();
        }
        #endregion

        #region Overrided Addin Express Event Listeners
        /// <summary>
        /// Only the Online status releases the sync button, and that happens on the UI thread.
        /// Every status, Online or not, then triggers a document-state refresh.
        /// </summary>
        private void OnServerStatusChanged(object sender, SolvaTra.Common.Interfaces.StatusEventArgs args)
        {
            if(args.ServerStatus == SolvaTra.Common.Offline.ServerStatuses.Online)
            {
                SolvaTra.Common.Utilities.UIThreadHelper.RunInUIThread(() => { this.ReleaseSyncStatusButton(); });
            }

            RefreshOnUIThread();
        }

        /// <summary>
        /// Routes RefreshDocumentState through the UI-thread helper. This lets event sources that
        /// do not guarantee the UI thread, such as the caching manager and focus events, update
        /// ribbon controls.
        /// </summary>
        private void RefreshOnUIThread()
        {
            SolvaTra.Common.Utilities.UIThreadHelper.RunInUIThread(() => { this.RefreshDocumentState(); });
        }

        /// <summary>
        /// Only logs whether the runtime is terminating and the exception object. It neither
        /// handles the exception nor stops termination.
        /// </summary>
        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SolvaTra.Common.Log.LoggerManager.Logger.Error("Unhandled exception is terminating: {0}, exception object: {1}", e.IsTerminating, e.ExceptionObject);
        }

        private void OnStartup(object sender, EventArgs e)
        {
            SolvaTra.Common.Log.LoggerManager.Logger.Debug("Initializing");

            // Apply the "Office Skins" styles to components within the add-in.
            DevExpress.UserSkins.OfficeSkins.Register();

            // The detected host application is passed straight to ServiceCore, which receives it
            // along with the completion callback.
            var officeApp = DetectHostApplication();

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            // The gate is created in the non-signalled state before ServiceCore is built with
            // SignalCompletion. Any wait on StartupGate therefore blocks until it is explicitly
            // set.
            this.StartupGate = new System.Threading.ManualResetEvent(false);
            this.serviceCore = new ServiceCore(officeApp, SignalCompletion);
           
            // Listen to the CoAuth state change
            this.serviceCore.CoAuthoringHandler.OnMergeAvailable += new Action<SolvaTra.Common.Core.DocumentState, SolvaTra.Common.Objects.SolvaTraFileMetadata, SolvaTra.Common.Interfaces.MergeCapabilities>(HandleDocumentMerge);
            this.serviceCore.CoAuthoringHandler.OnMergeCompleted += new Action<SolvaTra.Common.Core.DocumentState, SolvaTra.Common.Objects.SolvaTraFileMetadata>(HandleDocumentMetadataChanged);
            // These DocumentState events are static. A second run of OnStartup would attach every
            // handler again, and each event would then call them twice.
            SolvaTra.Common.Core.DocumentState.OnOnlineDocumentAdded += new Action<SolvaTra.Common.Core.DocumentState>(HandleSameDocumentState);
            SolvaTra.Common.Core.DocumentState.OnDocumentDetached += new Action<SolvaTra.Common.Core.DocumentState, bool>(ResetDocumentState);
            SolvaTra.Common.Core.DocumentState.OnDocumentUpdated += new Action<SolvaTra.Common.Core.DocumentState, bool>(UpdateDocumentState);
            SolvaTra.Common.Core.DocumentState.OnChangeDashboardVisibility += OnChangeDashboardVisibility;

            SolvaTra.Common.Core.DocumentState.OnFocusGained += new Action(RefreshOnUIThread);
            // The PowerPoint and Excel pane events are also static and are subscribed whichever
            // host is running. Their handlers carry the presentation or workbook affected.
            IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.OnConflictsSet += new Action<PowerPoint.Presentation, IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.Conflict[]>(OnPresentationChanged);

            IxriVia.TaskPanes.PPT.PowerPointConflictsTaskPane.OnSetTaskPaneVisibility += new Action<bool>(OnPowerPointPaneVisibilityChanged);
            IxriVia.TaskPanes.Excel.ExcelMergePane.ConflictsChanged += new Action<Excel.Workbook, MergeCore.MergeSession>(OnWorkbookChanged);
            IxriVia.TaskPanes.Excel.ExcelMergePane.SetTaskPaneVisibility += new Action<bool>(OnExcelMergePaneVisibilityChanged);

            SolvaTra.Common.Log.LoggerManager.Logger.Info("Editing environment detected - {0}", System.Environment.OSVersion.Version);
            SolvaTra.Common.Log.LoggerManager.Logger.Info("Office bitness: " + SolvaTra.Common.Utilities.CommonUtilities.OfficeBuild);
            SolvaTra.Common.Log.LoggerManager.Logger.Info("Office version: {0}", SolvaTra.Common.Utilities.CommonUtilities.OfficeVersion);
            SolvaTra.Common.Log.LoggerManager.Logger.Info("Add-In Version: {0}", this.GetType().Assembly.GetName().Version);

            // The host theme name is used as the DevExpress skin name only when it does not
            // contain "skin" in any letter case. For example, "Colorful" becomes SkinName
            // "Colorful", while "Black Skin" leaves the skin registered above untouched.
            if (-1 == SolvaTra.Common.Utilities.CommonUtilities.ThemeName.ToLower().IndexOf("skin"))
            {
                // Check if we can figure out a better theme for the current theme
                this.LookAndFeelProvider.LookAndFeel.SkinName = SolvaTra.Common.Utilities.CommonUtilities.ThemeName;
                SolvaTra.Common.Log.LoggerManager.Logger.Debug("Set DevExpress LookAndFeel to commonized SkinName:" + this.LookAndFeelProvider.LookAndFeel.SkinName);
            }

            Word._Application wordApp = this.WordApp;
            // The version check is an exact string match on "14.0". For that Word version only,
            // the OnActivate handler is detached from DocumentChange.
            if (wordApp != null && wordApp.Version == "14.0")
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Info("The event DocumentChanged is cugly with 2010, remove it.");
                wordAppEvents.DocumentChange -= new EventHandler(OnActivate);
            }

            // Listen for offline/online changes
            SolvaTra.Common.Offline.SolvaTraCachingManager.Instance.AfterStatusChanged += new EventHandler<SolvaTra.Common.Interfaces.StatusEventArgs>(OnServerStatusChanged);
            SolvaTra.Common.Offline.SolvaTraCachingManager.Instance.StartMonitor();
            SolvaTra.Common.Log.LoggerManager.Logger.Debug("Finish On Demand Loading");
        }
        #endregion

        /// <summary>
        /// Only records the new visibility of the Excel merge pane. No pane is shown or hidden
        /// here.
        /// </summary>
        private void OnExcelMergePaneVisibilityChanged(bool visible)
        {
            SolvaTra.Common.Log.LoggerManager.Logger.Info("Excel merge pane visibility changed: {0}", visible);
        }

        /// <summary>
        /// Showing sets the pane position, then calls ShowTaskPane and returns. Hiding needs an
        /// existing TaskPaneInstance, because a pane that was never created has nothing to hide.
        /// </summary>
        private void OnPowerPointPaneVisibilityChanged(bool visible)
        {
            SolvaTra.Common.Log.LoggerManager.Logger.Info("PowerPoint conflicts pane visibility changed: {0}", visible);
            if (visible)
            {
                conflictsTaskPaneItem.Position = (AddinExpress.PP.ADXPowerPointTaskPanePosition)6;
                conflictsTaskPaneItem.ShowTaskPane();
                return;
            }

            if (conflictsTaskPaneItem.TaskPaneInstance != null)
            {
                conflictsTaskPaneItem.TaskPaneInstance.Hide();
            }
        }

        // A tiny helper function to add/remove merge capability from colloction
        private void SetGalleryItemVisibility(AddinExpress.MSO.ADXRibbonItem obj, AddinExpress.MSO.ADXRibbonGallery gall, bool shouldBeAdded)
        {
            // Keeps the gallery free of duplicates. Adding an item already present, or removing
            // one that is absent, leaves the collection unchanged, so repeated calls with the same
            // flag are harmless.
            if (shouldBeAdded)
            {
                if (!gall.Items.Contains(obj))
                {
                    gall.Items.Add(obj);
                }
            }
            else if (gall.Items.Contains(obj))
            {
                gall.Items.Remove(obj);
            }
        }

        /// <summary>
        /// A null args object hides and disables every merge control, because each flag is combined
        /// with the args != null test. Preview and manual merge have separate visibility and
        /// enabled flags. For example, ShowPreviewMerge true with CanPreviewMerge false leaves the
        /// preview buttons visible but greyed out. Auto merge and replace content only toggle their
        /// enabled state here.
        /// </summary>
        private void ApplyMergeCapabilities(SolvaTra.Common.Interfaces.MergeCapabilities args)
        {
            bool showPreview = args != null && args.ShowPreviewMerge;
            // OpenItem's place in the merge mode gallery follows the preview flag, while
            // PublishItem below follows the manual flag.
            SetGalleryItemVisibility(
                this.OpenItem,
                mergeModeGallery,
                showPreview);

            // Each action exists as five controls (ribbon, main menu, context menu, toolbar and
            // side), and all five receive the same value so they never disagree.
            previewMergeRibbonButton.Visible = showPreview;
            previewMergeMainButton.Visible = showPreview;
            previewMergeContextButton.Visible = showPreview;
            previewMergeToolbarButton.Visible = showPreview;
            previewMergeSideButton.Visible = showPreview;

            bool showManual = args != null && args.ShowManualMerge;
            SetGalleryItemVisibility(
                this.PublishItem,
                mergeModeGallery,
                showManual);
            manualMergeRibbonButton.Visible = showManual;
            manualMergeMainButton.Visible = showManual;
            manualMergeContextButton.Visible = showManual;
            manualMergeToolbarButton.Visible = showManual;
            manualMergeSideButton.Visible = showManual;

            bool canQueryPreview = args != null && args.CanPreviewMerge;
            previewMergeRibbonButton.Enabled = canQueryPreview;
            previewMergeMainButton.Enabled = canQueryPreview;
            previewMergeContextButton.Enabled = canQueryPreview;
            previewMergeToolbarButton.Enabled = canQueryPreview;
            previewMergeSideButton.Enabled = canQueryPreview;

            bool canQueryManual = args != null && args.CanManualMerge;
            manualMergeRibbonButton.Enabled = canQueryManual;
            manualMergeMainButton.Enabled = canQueryManual;
            manualMergeContextButton.Enabled = canQueryManual;
            manualMergeToolbarButton.Enabled = canQueryManual;
            manualMergeSideButton.Enabled = canQueryManual;

            // Auto merge and replace content are enabled or disabled but never hidden by this
            // method, so their visibility is set elsewhere.
            bool canQueryAuto = args != null && args.CanAutoMerge;
            autoMergeRibbonButton.Enabled = canQueryAuto;
            autoMergeMainButton.Enabled = canQueryAuto;
            autoMergeContextButton.Enabled = canQueryAuto;
            autoMergeToolbarButton.Enabled = canQueryAuto;
            autoMergeSideButton.Enabled = canQueryAuto;

            bool canQueryReplace = args != null && args.CanReplaceContent;
            replaceContentRibbonButton.Enabled = canQueryReplace;
            replaceContentMainButton.Enabled = canQueryReplace;
            replaceContentContextButton.Enabled = canQueryReplace;
            replaceContentToolbarButton.Enabled = canQueryReplace;
            replaceContentSideButton.Enabled = canQueryReplace;
        }

        /// <summary>
        /// Runs after LoadRibbonResources during startup. It sets group captions and the auto merge
        /// and replace captions, reapplies two captions, and then assigns every tooltip property,
        /// including DashboardToolTip, which LoadRibbonResources does not set.
        /// </summary>
        private void LoadTooltips()
        {
            SetMergeGroupCaption(resourceProvider.GetStringResource("chrome_group_advanced_merge_new_diet"));
            SetMainGroupCaption(resourceProvider.GetStringResource("chrome_group_simple_diet"));
            SetAutoMergeCaption(resourceProvider.GetStringResource("chrome_rapidinsert_mergeasnew_default_label"));
            // The replace-content caption and the override tooltip below both use unmerge keys.
            // The unmerge-specific override tooltip is set here, while OverrideToolTip further
            // down still takes the general override key.
            SetReplaceContentCaption(resourceProvider.GetStringResource("vso_merge_control_unmerge"));
            SetOverrideToolTipForUnmerge(resourceProvider.GetStringResource("vso_merge_unmerge_toolTip"));
            // Writes the same two keys that LoadRibbonResources used for these controls, through
            // separate Reapply helpers.
            ReapplyPermissionsControlsName(resourceProvider.GetStringResource("chrome_permissions_default_title_diet"));
            ReapplyCheckFileUpdatesCaption(resourceProvider.GetStringResource("chrome_checkfileupdates_default_title_diet"));

            // These property assignments reuse the tooltip keys already passed to the Set helpers,
            // so both paths end with the same text when the provider is unchanged.
            PermissionsControlsToolTip = resourceProvider.GetStringResource("chrome_permissions_default_extended");
            CheckFileUpdatesToolTip = resourceProvider.GetStringResource("chrome_checkfileupdates_default_extended");
            UpdateFileToolTip = resourceProvider.GetStringResource("chrome_updatefile_default_extended");
            DashboardToolTip = resourceProvider.GetStringResource("chrome_dashboard_default_extended");
            PreviewMergeToolTip = resourceProvider.GetStringResource("chrome_previewmerge_default_extended");
            ManualMergeToolTip = resourceProvider.GetStringResource("chrome_manualmerge_default_extended");
            AutoMergeToolTip = resourceProvider.GetStringResource("chrome_automerge_default_extended");
            OverrideToolTip = resourceProvider.GetStringResource("chrome_override_default_extended");
            WebSearchToolTip = resourceProvider.GetStringResource("chrome_websearch_default_extended");
            ImageSearchToolTip = resourceProvider.GetStringResource("chrome_imagesearch_default_extended");
            SettingsToolTip = resourceProvider.GetStringResource("chrome_additionalapp_settings_extended");
            AccountsToolTip = resourceProvider.GetStringResource("chrome_additionalapp_accounts_extended");
            OptionsToolTip = resourceProvider.GetStringResource("chrome_additionalapp_options_extended");
            CheckForUpdatesToolTip = resourceProvider.GetStringResource("chrome_additionalapp_checkforupdates_extended");
            SendFeedbackToolTip = resourceProvider.GetStringResource("chrome_additionalapp_sendfeedback_extended");
            BugReportToolTip = resourceProvider.GetStringResource("chrome_additionalapp_bugreport_extended");
        }
    }
}
