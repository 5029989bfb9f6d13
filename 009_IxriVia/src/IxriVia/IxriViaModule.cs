/*
 * Pushes captions, tooltips, visibility, key tips and images onto the add-in's Office UI controls,
 * where each command appears as several parallel controls: a ribbon button and ribbon item, plus
 * buttons on the main menu, context menu, side menu, panel, bar and toolbar. Each write-only
 * property fans one value out to every control of one command. Each Set...Image method passes one
 * image key to SetButtonImage for command bar buttons, with the list given as imageList16, and to
 * SetRibbonImage for ribbon controls, with the list given as imageList32. The dashboard also has a
 * deferred variant that stores a delegate in pressedChanged instead of changing images at once.
 * None of the properties keeps its value, so a later change means setting the property again.
 */
namespace IxriVia
{
    #region Usings.

    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using AddinExpress.MSO;

    using SolvaTra.AddinCommon;
    using SolvaTra.Common;
    using SolvaTra.Common.Interfaces;

    #endregion

    // Add-in Express add-in module
    public partial class IxriViaModule : ADXAddinModule, IOfficeAddIn
    {
        #region Public properties.

        /// <summary>
        /// Write-only, with no getter, so the text exists only in the controls. It sets ScreenTip
        /// on PermissionsItem and permissionsRibbonButton, Description on the ribbon button, and
        /// TooltipText on the six command bar buttons, so all eight permissions controls show the
        /// same text.
        /// </summary>
        public string PermissionsControlsToolTip
        {
            set
            {
                // Change tooltip in Permissions Ribbon Controls
                this.PermissionsItem.ScreenTip = value;
                // The ribbon button takes the text twice, as ScreenTip and as Description, so a
                // change to how it is labelled has to keep both assignments in step.
                this.permissionsRibbonButton.ScreenTip = value;
                this.permissionsRibbonButton.Description = value;

                // Change tooltip in Permissions Toolbar Controls
                this.permissionsPanelButton.TooltipText = value;
                // The six command bar variants match the six that PermissionsControlsVisiblity
                // shows and hides, so text and visibility always cover the same buttons.
                this.permissionsMainButton.TooltipText = value;
                this.permissionsContextButton.TooltipText = value;
                this.permissionsBarButton.TooltipText = value;
                this.permissionsToolbarButton.TooltipText = value;
                this.permissionsSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Same fan-out written as one chained assignment. C# evaluates it right to left, and each
        /// assignment yields the value assigned, so all nine targets receive exactly value:
        /// SyncItem, the ribbon button's ScreenTip and Description, and six command bar buttons.
        /// The value is not checked, so null or an empty string reaches every target as is.
        /// </summary>
        public string CheckFileUpdatesToolTip
        {
            set
            {
                // Change tooltip in File Updates Controls
                this.SyncItem.ScreenTip =
                    this.checkFileUpdatesRibbonButton.ScreenTip =
                    this.checkFileUpdatesRibbonButton.Description =
                    this.checkFileUpdatesPanelButton.TooltipText =
                    this.checkFileUpdatesMainButton.TooltipText =
                    this.checkFileUpdatesContextButton.TooltipText =
                    this.checkFileUpdatesBarButton.TooltipText =
                    this.checkFileUpdatesToolbarButton.TooltipText =
                    this.checkFileUpdatesSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// The update-file text goes to mergeModeGallery and ribbonMenu on the ribbon side, not to
        /// a ribbon button named for update file. SetUpdateImage targets the same two ribbon
        /// controls, so tooltip and image stay on one pair.
        /// </summary>
        public string UpdateFileToolTip
        {
            set
            {
                // Change tooltip in Update File Controls
                this.mergeModeGallery.ScreenTip =
                    this.ribbonMenu.ScreenTip =
                    this.ribbonMenu.Description =
                    this.updateFilePanelButton.TooltipText =
                    this.updateFileMainButton.TooltipText =
                    this.updateFileContextButton.TooltipText =
                    this.updateFileBarButton.TooltipText =
                    this.updateFileToolbarButton.TooltipText =
                    this.updateFileSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// The dashboard set uses syncStatusButton where other commands use a panel button.
        /// SetDashboardImage and the delegate built by SetDashboardClickedImage include that same
        /// control, so text and images cover the same eight controls.
        /// </summary>
        public string DashboardToolTip
        {
            set
            {
                // Change tooltip in Dashboard Controls
                this.DashboardItem.ScreenTip =
                    this.dashboardRibbonButton.ScreenTip =
                    this.dashboardRibbonButton.Description =
                    this.syncStatusButton.TooltipText =
                    this.dashboardMainButton.TooltipText =
                    this.dashboardContextButton.TooltipText =
                    this.dashboardBarButton.TooltipText =
                    this.dashboardToolbarButton.TooltipText =
                    this.dashboardSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Preview merge text is set on OpenItem as its ribbon item, besides the previewMerge
        /// buttons. SetOpenImage targets OpenFileItem and the open* buttons instead, so none of
        /// these previewMerge controls gets an image from the methods here.
        /// </summary>
        public string PreviewMergeToolTip
        {
            set
            {
                // Change tooltip in Preview Merge Controls
                this.OpenItem.ScreenTip =
                    this.previewMergeRibbonButton.ScreenTip =
                    this.previewMergeRibbonButton.Description =
                    this.previewMergePanelButton.TooltipText =
                    this.previewMergeMainButton.TooltipText =
                    this.previewMergeContextButton.TooltipText =
                    this.previewMergeBarButton.TooltipText =
                    this.previewMergeToolbarButton.TooltipText =
                    this.previewMergeSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Manual merge text also lands on PublishItem. SetMergeImage covers this same
        /// eight-control set of the manualMerge buttons plus PublishItem.
        /// </summary>
        public string ManualMergeToolTip
        {
            set
            {
                // Change tooltip in Manual Merge Controls
                this.PublishItem.ScreenTip =
                    this.manualMergeRibbonButton.ScreenTip =
                    this.manualMergeRibbonButton.Description =
                    this.manualMergePanelButton.TooltipText =
                    this.manualMergeMainButton.TooltipText =
                    this.manualMergeContextButton.TooltipText =
                    this.manualMergeBarButton.TooltipText =
                    this.manualMergeToolbarButton.TooltipText =
                    this.manualMergeSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Auto merge text goes to ReviewItem and the autoMerge buttons. None of these controls is
        /// given an image by the methods in this class.
        /// </summary>
        public string AutoMergeToolTip
        {
            set
            {
                // Change tooltip in Auto Merge Controls
                this.ReviewItem.ScreenTip =
                    this.autoMergeRibbonButton.ScreenTip =
                    this.autoMergeRibbonButton.Description =
                    this.autoMergePanelButton.TooltipText =
                    this.autoMergeMainButton.TooltipText =
                    this.autoMergeContextButton.TooltipText =
                    this.autoMergeBarButton.TooltipText =
                    this.autoMergeToolbarButton.TooltipText =
                    this.autoMergeSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// The property is named for override, but the controls are the replaceContent ones plus
        /// ShareItem, and SetOverwriteImage sets images on that same set. ShareItem is a different
        /// control from ShareFileItem, which SetShareImage handles.
        /// </summary>
        public string OverrideToolTip
        {
            set
            {
                // Change tooltip in Overwrite Controls
                this.ShareItem.ScreenTip =
                    this.replaceContentRibbonButton.ScreenTip =
                    this.replaceContentRibbonButton.Description =
                    this.replaceContentPanelButton.TooltipText =
                    this.replaceContentMainButton.TooltipText =
                    this.replaceContentContextButton.TooltipText =
                    this.replaceContentBarButton.TooltipText =
                    this.replaceContentToolbarButton.TooltipText =
                    this.replaceContentSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Web search has only four controls: a ribbon button, whose Description is not set, and
        /// the main, context and side menu buttons. There are no panel, bar or toolbar variants to
        /// update.
        /// </summary>
        public string WebSearchToolTip
        {
            set
            {
                // Change tooltip in Search in Web
                this.webSearchRibbonButton.ScreenTip =
                    this.webSearchMainButton.TooltipText =
                    this.webSearchContextButton.TooltipText =
                    this.webSearchSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Same four-control shape as WebSearchToolTip. Neither search command has an image method
        /// here.
        /// </summary>
        public string ImageSearchToolTip
        {
            set
            {
                // Change tooltip in Image Search
                this.imageSearchRibbonButton.ScreenTip =
                    this.imageSearchMainButton.TooltipText =
                    this.imageSearchContextButton.TooltipText =
                    this.imageSearchSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Settings text reaches settingsGallery and the settings buttons. SetSettingsImage sets
        /// only the two ribbon-side images, so the six command bar settings buttons get no image
        /// from this class.
        /// </summary>
        public string SettingsToolTip
        {
            set
            {
                // Change tooltip in Settings Controls
                this.settingsGallery.ScreenTip =
                    this.settingsRibbonButton.ScreenTip =
                    this.settingsRibbonButton.Description =
                    this.settingsPanelButton.TooltipText =
                    this.settingsMainButton.TooltipText =
                    this.settingsContextButton.TooltipText =
                    this.settingsBarButton.TooltipText =
                    this.settingsToolbarButton.TooltipText =
                    this.settingsSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Accounts follows the nine-target pattern, with AccountsItem as its ribbon item. No image
        /// method here covers the accounts controls.
        /// </summary>
        public string AccountsToolTip
        {
            set
            {
                // Change tooltip in Accounts Controls
                this.AccountsItem.ScreenTip =
                    this.accountsRibbonButton.ScreenTip =
                    this.accountsRibbonButton.Description =
                    this.accountsPanelButton.TooltipText =
                    this.accountsMainButton.TooltipText =
                    this.accountsContextButton.TooltipText =
                    this.accountsBarButton.TooltipText =
                    this.accountsToolbarButton.TooltipText =
                    this.accountsSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Options follows the same nine-target pattern with OptionsItem, and likewise has no image
        /// method here.
        /// </summary>
        public string OptionsToolTip
        {
            set
            {
                // Change tooltip in Options Controls
                this.OptionsItem.ScreenTip =
                    this.optionsRibbonButton.ScreenTip =
                    this.optionsRibbonButton.Description =
                    this.optionsPanelButton.TooltipText =
                    this.optionsMainButton.TooltipText =
                    this.optionsContextButton.TooltipText =
                    this.optionsBarButton.TooltipText =
                    this.optionsToolbarButton.TooltipText =
                    this.optionsSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// These eight controls are the same ones SetCheckForUpdatesImage fills, with
        /// CheckForUpdatesItem as the ribbon item.
        /// </summary>
        public string CheckForUpdatesToolTip
        {
            set
            {
                // Change tooltip in Check For Updates Controls
                this.CheckForUpdatesItem.ScreenTip =
                    this.checkForUpdatesRibbonButton.ScreenTip =
                    this.checkForUpdatesRibbonButton.Description =
                    this.checkForUpdatesPanelButton.TooltipText =
                    this.checkForUpdatesMainButton.TooltipText =
                    this.checkForUpdatesContextButton.TooltipText =
                    this.checkForUpdatesBarButton.TooltipText =
                    this.checkForUpdatesToolbarButton.TooltipText =
                    this.checkForUpdatesSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Matches the control set of SetFeedbackImage, with FeedbackItem as the ribbon item.
        /// </summary>
        public string SendFeedbackToolTip
        {
            set
            {
                // Change tooltip in Feedback Controls
                this.FeedbackItem.ScreenTip =
                    this.feedbackRibbonButton.ScreenTip =
                    this.feedbackRibbonButton.Description =
                    this.feedbackPanelButton.TooltipText =
                    this.feedbackMainButton.TooltipText =
                    this.feedbackContextButton.TooltipText =
                    this.feedbackBarButton.TooltipText =
                    this.feedbackToolbarButton.TooltipText =
                    this.feedbackSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Matches the control set of SetBugReportImage, with BugReportItem as the ribbon item.
        /// </summary>
        public string BugReportToolTip
        {
            set
            {
                // Change tooltip in Bug Report Controls
                this.BugReportItem.ScreenTip =
                    this.bugReportRibbonButton.ScreenTip =
                    this.bugReportRibbonButton.Description =
                    this.bugReportPanelButton.TooltipText =
                    this.bugReportMainButton.TooltipText =
                    this.bugReportContextButton.TooltipText =
                    this.bugReportBarButton.TooltipText =
                    this.bugReportToolbarButton.TooltipText =
                    this.bugReportSideButton.TooltipText = value;
            }
        }

        /// <summary>
        /// Renames the containers rather than single buttons. The three menu popups, the ribbon
        /// menu and the ribbon tab get Caption, and the three command bars get CommandBarName. All
        /// eight take one string, so the tab, the menus and every command bar show one shared name.
        /// </summary>
        public string ToolbarsName
        {
            set
            {
                // Change caption in Toolbars Name
                this.mainMenuPopup.Caption = value;
                this.contextMenuPopup.Caption = value;
                this.sideMenuPopup.Caption = value;
                this.mainRibbonMenu.Caption = value;
                this.ribbonTab.Caption = value;
                // Command bars are named through CommandBarName rather than Caption, unlike the
                // popups and ribbon controls above.
                this.OfficeCommandBar.CommandBarName = value;
                this.HostCommandBar.CommandBarName = value;
                this.WordCommandBar.CommandBarName = value;
            }
        }

        /// <summary>
        /// Shows or hides all eight permissions controls together: the same eight that
        /// PermissionsControlsToolTip labels and SetPermissionsImage draws. One call therefore
        /// never leaves one surface showing the command while another hides it. Like the other
        /// properties it is write-only, so current visibility has to be read from the controls
        /// themselves.
        /// </summary>
        public bool PermissionsControlsVisiblity
        {
            set
            {
                // Change visibility in Permissions Ribbon Controls
                this.PermissionsItem.Visible = value;
                this.permissionsRibbonButton.Visible = value;

                // Change visibility in Permissions Toolbar Controls
                this.permissionsContextButton.Visible = value;
                this.permissionsMainButton.Visible = value;
                this.permissionsPanelButton.Visible = value;
                this.permissionsBarButton.Visible = value;
                this.permissionsSideButton.Visible = value;
                this.permissionsToolbarButton.Visible = value;
            }
        }

        /// <summary>
        /// Only the ribbon tab takes a key tip. No button key tips are set in this class.
        /// </summary>
        public string RibbonTabKeyTip
        {
            set
            {
                // Change key tip for the Ribbon Tab
                this.ribbonTab.KeyTip = value;
            }
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Ribbon side only: mainRibbonMenu takes the image from the list passed as imageList32.
        /// The three menu popups captioned by ToolbarsName get no image here.
        /// </summary>
        public void SetRibbonMenuImage(ImageList imageList32, string imageKey)
        {
            this.SetRibbonImage(imageList32, imageKey, this.mainRibbonMenu);
        }

        /// <summary>
        /// Gives all eight dashboard controls the same key at once. The six command bar buttons,
        /// including syncStatusButton, draw from imageList16, and the ribbon button and
        /// DashboardItem draw from imageList32. Because one key serves both lists, both lists must
        /// use the same key names for the picture to appear on every surface.
        /// </summary>
        public void SetDashboardImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.dashboardMainButton);
            this.SetButtonImage(imageList16, imageKey, this.dashboardToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.dashboardContextButton);
            this.SetButtonImage(imageList16, imageKey, this.dashboardSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.dashboardRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.DashboardItem);
            this.SetButtonImage(imageList16, imageKey, this.syncStatusButton);
            this.SetButtonImage(imageList16, imageKey, this.dashboardBarButton);
        }

        /// <summary>
        /// Changes no image at once. It builds a delegate and stores it in pressedChanged,
        /// replacing any earlier one because it uses = rather than +=. When the delegate is called
        /// with true, all eight dashboard controls get imageKey; with false they get
        /// defaultImageKey. For example, after a call with "pressed" and "normal",
        /// pressedChanged(true) sets the ribbon button and DashboardItem from imageList32 and the
        /// six buttons from imageList16, all to "pressed".
        /// </summary>
        public void SetDashboardClickedImage(
            ImageList imageList32, ImageList imageList16, string imageKey, string defaultImageKey)
        {
            // The lambda captures imageList32, imageList16, imageKey and defaultImageKey, so both
            // lists stay reachable for as long as pressedChanged holds the delegate. Switching to
            // different keys needs a new call to this method.
            Action<bool> changeImage =
                (showClickedImage) =>
                    {
                        // The choice between imageKey and defaultImageKey is repeated per call, so
                        // every control follows the same flag. The eight targets, and their order,
                        // match SetDashboardImage.
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardMainButton);
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardToolbarButton);
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardContextButton);
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardSideButton);
                        // The two ribbon controls draw from imageList32 and the rest from
                        // imageList16, as in SetDashboardImage.
                        this.SetRibbonImage(
                            imageList32,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardRibbonButton);
                        this.SetRibbonImage(
                            imageList32,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.DashboardItem);
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.syncStatusButton);
                        this.SetButtonImage(
                            imageList16,
                            showClickedImage ? imageKey : defaultImageKey,
                            this.dashboardBarButton);
                    };

            // Images change only when pressedChanged is later invoked with a flag. Until then the
            // dashboard controls keep their current images.
            this.pressedChanged = changeImage;
        }

        /// <summary>
        /// The open image goes to mainRibbonButton and OpenFileItem on the ribbon plus the six
        /// open* command bar buttons. It does not go to OpenItem, which carries the preview merge
        /// tooltip.
        /// </summary>
        public void SetOpenImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.openMainButton);
            this.SetButtonImage(imageList16, imageKey, this.openToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.openContextButton);
            this.SetButtonImage(imageList16, imageKey, this.openSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.mainRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.OpenFileItem);
            this.SetButtonImage(imageList16, imageKey, this.openPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.openBarButton);
        }

        /// <summary>
        /// Share has only ribbon controls here, shareRibbonButton and ShareFileItem, so only the
        /// list passed as imageList32 is needed.
        /// </summary>
        public void SetShareImage(ImageList imageList32, string imageKey)
        {
            this.SetRibbonImage(imageList32, imageKey, this.shareRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.ShareFileItem);
        }

        /// <summary>
        /// Same eight controls as PermissionsControlsToolTip and PermissionsControlsVisiblity, so
        /// text, visibility and image all address one set.
        /// </summary>
        public void SetPermissionsImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.permissionsMainButton);
            this.SetButtonImage(imageList16, imageKey, this.permissionsToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.permissionsContextButton);
            this.SetButtonImage(imageList16, imageKey, this.permissionsSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.permissionsRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.PermissionsItem);
            this.SetButtonImage(imageList16, imageKey, this.permissionsPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.permissionsBarButton);
        }

        /// <summary>
        /// ribbonMenu and mergeModeGallery are the two ribbon targets of UpdateFileToolTip. The
        /// updateFile command bar buttons get no image from this method.
        /// </summary>
        public void SetUpdateImage(ImageList imageList32, string imageKey)
        {
            this.SetRibbonImage(imageList32, imageKey, this.ribbonMenu);
            this.SetRibbonImage(imageList32, imageKey, this.mergeModeGallery);
        }

        /// <summary>
        /// Sets settingsRibbonButton and settingsGallery only, both from the list passed as
        /// imageList32.
        /// </summary>
        public void SetSettingsImage(ImageList imageList32, string imageKey)
        {
            this.SetRibbonImage(imageList32, imageKey, this.settingsRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.settingsGallery);
        }

        /// <summary>
        /// Help has no tooltip property in this class, so this method is its only setter here. It
        /// follows the usual eight-control shape, with HelpItem as the ribbon item.
        /// </summary>
        public void SetHelpImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.helpMainButton);
            this.SetButtonImage(imageList16, imageKey, this.helpToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.helpContextButton);
            this.SetButtonImage(imageList16, imageKey, this.helpSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.helpRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.HelpItem);
            this.SetButtonImage(imageList16, imageKey, this.helpPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.helpBarButton);
        }

        /// <summary>
        /// Same eight-control shape as the help image, with AboutItem as the ribbon item. About
        /// also has no tooltip property here.
        /// </summary>
        public void SetAboutImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.aboutMainButton);
            this.SetButtonImage(imageList16, imageKey, this.aboutToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.aboutContextButton);
            this.SetButtonImage(imageList16, imageKey, this.aboutSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.aboutRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.AboutItem);
            this.SetButtonImage(imageList16, imageKey, this.aboutPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.aboutBarButton);
        }

        /// <summary>
        /// Same shape, with SaveItem as the ribbon item; the save controls have no tooltip property
        /// in this class.
        /// </summary>
        public void SetSaveImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.saveMainButton);
            this.SetButtonImage(imageList16, imageKey, this.saveToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.saveContextButton);
            this.SetButtonImage(imageList16, imageKey, this.saveSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.saveRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.SaveItem);
            this.SetButtonImage(imageList16, imageKey, this.savePanelButton);
            this.SetButtonImage(imageList16, imageKey, this.saveBarButton);
        }

        /// <summary>
        /// Same shape for the save-as controls, with SaveAsItem as the ribbon item.
        /// </summary>
        public void SetSaveAsImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.saveAsMainButton);
            this.SetButtonImage(imageList16, imageKey, this.saveAsToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.saveAsContextButton);
            this.SetButtonImage(imageList16, imageKey, this.saveAsSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.saveAsRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.SaveAsItem);
            this.SetButtonImage(imageList16, imageKey, this.saveAsPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.saveAsBarButton);
        }

        /// <summary>
        /// Uses SyncItem as the ribbon item, the same control that CheckFileUpdatesToolTip labels,
        /// so text and image cover one set.
        /// </summary>
        public void SetCheckFileUpdatesImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesMainButton);
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesContextButton);
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.checkFileUpdatesRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.SyncItem);
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.checkFileUpdatesBarButton);
        }

        /// <summary>
        /// Covers the replaceContent buttons and ShareItem, the controls that OverrideToolTip
        /// labels, despite the different names.
        /// </summary>
        public void SetOverwriteImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.replaceContentMainButton);
            this.SetButtonImage(imageList16, imageKey, this.replaceContentToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.replaceContentContextButton);
            this.SetButtonImage(imageList16, imageKey, this.replaceContentSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.replaceContentRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.ShareItem);
            this.SetButtonImage(imageList16, imageKey, this.replaceContentPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.replaceContentBarButton);
        }

        /// <summary>
        /// Sets only the manual merge controls and PublishItem. The autoMerge and previewMerge
        /// controls are left untouched even though the method name is general.
        /// </summary>
        public void SetMergeImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.manualMergeMainButton);
            this.SetButtonImage(imageList16, imageKey, this.manualMergeToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.manualMergeContextButton);
            this.SetButtonImage(imageList16, imageKey, this.manualMergeSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.manualMergeRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.PublishItem);
            this.SetButtonImage(imageList16, imageKey, this.manualMergePanelButton);
            this.SetButtonImage(imageList16, imageKey, this.manualMergeBarButton);
        }

        /// <summary>
        /// Same eight-control shape, with EmailItem as the ribbon item; email has no tooltip
        /// property in this class.
        /// </summary>
        public void SetEmailImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.emailMainButton);
            this.SetButtonImage(imageList16, imageKey, this.emailToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.emailContextButton);
            this.SetButtonImage(imageList16, imageKey, this.emailSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.emailRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.EmailItem);
            this.SetButtonImage(imageList16, imageKey, this.emailPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.emailBarButton);
        }

        /// <summary>
        /// Same shape, with OpenOnlineItem as the ribbon item.
        /// </summary>
        public void SetOpenOnlineImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.openOnlineMainButton);
            this.SetButtonImage(imageList16, imageKey, this.openOnlineToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.openOnlineContextButton);
            this.SetButtonImage(imageList16, imageKey, this.openOnlineSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.openOnlineRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.OpenOnlineItem);
            this.SetButtonImage(imageList16, imageKey, this.openOnlinePanelButton);
            this.SetButtonImage(imageList16, imageKey, this.openOnlineBarButton);
        }

        /// <summary>
        /// Same shape, with CopyLinkItem as the ribbon item.
        /// </summary>
        public void SetCopyLinkImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.copyLinkMainButton);
            this.SetButtonImage(imageList16, imageKey, this.copyLinkToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.copyLinkContextButton);
            this.SetButtonImage(imageList16, imageKey, this.copyLinkSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.copyLinkRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.CopyLinkItem);
            this.SetButtonImage(imageList16, imageKey, this.copyLinkPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.copyLinkBarButton);
        }

        /// <summary>
        /// Same eight controls as CheckForUpdatesToolTip.
        /// </summary>
        public void SetCheckForUpdatesImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesMainButton);
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesContextButton);
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.checkForUpdatesRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.CheckForUpdatesItem);
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.checkForUpdatesBarButton);
        }

        /// <summary>
        /// Same eight controls as SendFeedbackToolTip.
        /// </summary>
        public void SetFeedbackImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.feedbackMainButton);
            this.SetButtonImage(imageList16, imageKey, this.feedbackToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.feedbackContextButton);
            this.SetButtonImage(imageList16, imageKey, this.feedbackSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.feedbackRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.FeedbackItem);
            this.SetButtonImage(imageList16, imageKey, this.feedbackPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.feedbackBarButton);
        }

        /// <summary>
        /// Same eight controls as BugReportToolTip. Like every image method here, the caller owns
        /// both lists and the key.
        /// </summary>
        public void SetBugReportImage(ImageList imageList32, ImageList imageList16, string imageKey)
        {
            this.SetButtonImage(imageList16, imageKey, this.bugReportMainButton);
            this.SetButtonImage(imageList16, imageKey, this.bugReportToolbarButton);
            this.SetButtonImage(imageList16, imageKey, this.bugReportContextButton);
            this.SetButtonImage(imageList16, imageKey, this.bugReportSideButton);
            this.SetRibbonImage(imageList32, imageKey, this.bugReportRibbonButton);
            this.SetRibbonImage(imageList32, imageKey, this.BugReportItem);
            this.SetButtonImage(imageList16, imageKey, this.bugReportPanelButton);
            this.SetButtonImage(imageList16, imageKey, this.bugReportBarButton);
        }

        #endregion
    }
}
