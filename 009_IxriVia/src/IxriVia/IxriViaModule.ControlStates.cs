/*
 * Spreads one state across several Office add-in UI surfaces (ribbon controls, command bar buttons
 * and menu items) and connects the module to its host (Word, Excel or PowerPoint). Each public
 * setter writes one value to every control that shows the same feature, so callers change a
 * feature in one place. The image helpers look up an image key in a WinForms ImageList and assign
 * its index. The private helpers run startup steps: EULA acceptance, the What's New dialog, host
 * detection and button transparency. Other helpers run host menu commands by control id, restoring
 * the clipboard after a paste.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace IxriVia
{
	public partial class IxriViaModule: AddinExpress.MSO.ADXAddinModule, SolvaTra.Common.Interfaces.IOfficeAddIn
	{
		/// <summary>
		/// Set Accounts Image
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetAccountsImage(System.Windows.Forms.ImageList imageList32, System.Windows.Forms.ImageList imageList16, string imageKey)
		{
			// Command bar buttons take the 16-pixel list and the two ribbon controls take the
			// 32-pixel list. A key missing from either list leaves those controls' current images
			// unchanged.
			SetButtonImage(imageList16, imageKey, btnAccounts);
			SetButtonImage(imageList16, imageKey, btnAccounts2);
			SetButtonImage(imageList16, imageKey, btnAccounts3);
			SetButtonImage(imageList16, imageKey, btnAccounts4);
			SetRibbonImage(imageList32, imageKey, ribbonAccounts);
			SetRibbonImage(imageList32, imageKey, ribbonAccounts2);
			SetButtonImage(imageList16, imageKey, btnAccounts5);
			SetButtonImage(imageList16, imageKey, btnAccounts6);
		}
		
		/// <summary>
		/// Set Image Search Image
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetImageSearchImage(System.Windows.Forms.ImageList imageList16, string imageKey)
		{
			// Unlike SetAccountsImage, the ribbon control here also gets the 16-pixel list,
			// because only one list is passed in.
			SetButtonImage(imageList16, imageKey, btnImageSearch);
			SetButtonImage(imageList16, imageKey, btnSearchMenu);
			SetButtonImage(imageList16, imageKey, btnImageSearch2);
			SetButtonImage(imageList16, imageKey, btnOpenSearchSite);
			SetRibbonImage(imageList16, imageKey, ribbonImageSearch);
			SetButtonImage(imageList16, imageKey, btnImageSearch3);
			SetButtonImage(imageList16, imageKey, btnImageSearch4);
		}
		
		/// <summary>
		/// Set Web Search Image
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetWebSearchImage(System.Windows.Forms.ImageList imageList16, string imageKey)
		{
			SetButtonImage(imageList16, imageKey, btnWebSearch);
			SetButtonImage(imageList16, imageKey, mnuSitelets);
			SetButtonImage(imageList16, imageKey, btnWebSearch2);
			SetButtonImage(imageList16, imageKey, btnGo2);
			SetRibbonImage(imageList16, imageKey, ribbonWebSearch);
			SetButtonImage(imageList16, imageKey, btnWebSearch3);
			SetButtonImage(imageList16, imageKey, btnWebSearch4);
		}
		
		/// <summary>
		/// Set Inner Help Image
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetInnerHelpImage(System.Windows.Forms.ImageList imageList16, string imageKey)
		{
			// Only the ribbon help control gets an image here; the command bar help buttons are
			// left as they are.
			SetRibbonImage(imageList16, imageKey, ribbonInnerHelp);
		}
		
		/// <summary>
		/// Assigns a ribbon control's image by key. The ImageList is set first and the image as a
		/// numeric index into it, so the index only has meaning against that list.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void SetRibbonImage(System.Windows.Forms.ImageList imageList, string targetImageKey, AddinExpress.MSO.ADXRibbonCustomControl ribbonControl)
		{
			// An unknown key is ignored silently: the control keeps its previous ImageList and
			// index, and nothing is thrown.
			if (imageList.Images.ContainsKey(targetImageKey))
			{
				int index = imageList.Images.IndexOfKey(targetImageKey);
				ribbonControl.AsRibbon.ImageList = imageList;
				ribbonControl.AsRibbon.Image = index;
			}
		}
		
		/// <summary>
		/// Command bar version of SetRibbonImage, with the same key check and the same assignment
		/// order of list then index.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void SetButtonImage(System.Windows.Forms.ImageList imageList, string targetImageKey, AddinExpress.MSO.ADXCommandBarButton commandButton)
		{
			// Example: with keys "a","b","c" in the list, key "c" gives index 2. Key "d" fails
			// ContainsKey and the button is not touched.
			if (imageList.Images.ContainsKey(targetImageKey))
			{
				int index = imageList.Images.IndexOfKey(targetImageKey);
				commandButton.ImageList = imageList;
				commandButton.Image = index;
			}
		}
		
		/// <summary>
		/// Write-only. The same caption goes to every permissions button and menu entry, so they
		/// always read alike.
		/// </summary>
		public string PermissionsControlsName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnPermissionsFileForShare.Caption = value;
				btnPermissionsFileForShare2.Caption = value;
				btnPermissionsFileBtn.Caption = value;
				btnPermissionsFileBtn2.Caption = value;
				btnPermissionsFileBtn3.Caption = value;
				btnPermissionsFileBtn4.Caption = value;
				btnPermissionsFileForShare3.Caption = value;
				btnPermissionsFileBtn5.Caption = value;
			}
		}
		
		/// <summary>
		/// syncStatusButton shares the dashboard caption, so renaming the dashboard also renames
		/// that button.
		/// </summary>
		public string DashboardControlsName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnDashboard.Caption = value;
				btnDashboard2.Caption = value;
				btnMenuDashboard.Caption = value;
				btnMenuDashboard2.Caption = value;
				syncStatusButton.Caption = value;
				btnMenuDashboard4.Caption = value;
				btnMenuDashboard5.Caption = value;
				btnMenuDashboard6.Caption = value;
			}
		}
		
		/// <summary>
		/// dropDownOpenUrl is also written by CopyLinkControlsEnabled and EmailLinkControlsEnabled,
		/// so whichever of the three setters runs last decides its enabled state.
		/// </summary>
		public bool OpenUrlControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				dropDownOpenUrl.Enabled = value;
				btnOpenUrl.Enabled = value;
				btnOpenUrl2.Enabled = value;
				btnOpenUrl3.Enabled = value;
			}
		}
		
		public bool PermissionsControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnPermissionsFileForShare.Enabled = value;
				btnPermissionsFileForShare2.Enabled = value;
				btnPermissionsFileForShare3.Enabled = value;
				btnPermissionsFileBtn5.Enabled = value;
			}
		}
		
		/// <summary>
		/// Besides the copy-link button, this also enables or disables the shared dropDownOpenUrl
		/// and two of the open-url buttons.
		/// </summary>
		public bool CopyLinkControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnCopyLink.Enabled = value;
				dropDownOpenUrl.Enabled = value;
				btnOpenUrl4.Enabled = value;
				btnOpenUrl5.Enabled = value;
			}
		}
		
		public bool Word2003ToolBarVisible
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				WordCommandBar.Visible = value;
			}
		}
		
		public bool FileUpdateControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				mergeModeGallery.Enabled = value;
				ribbonMenu.Enabled = value;
				btnFileUpdates2.Enabled = value;
				btnFileUpdates3.Enabled = value;
			}
		}
		
		public bool CheckFileUpdatesControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnPopupFileUpdates.Enabled = value;
				btnPopupFileUpdates2.Enabled = value;
				btnPopupFileUpdates3.Enabled = value;
				btnPopupFileUpdates4.Enabled = value;
				btnPopupFileUpdates5.Enabled = value;
			}
		}
		
		/// <summary>
		/// Also writes the shared dropDownOpenUrl. Calling this with false after
		/// OpenUrlControlsEnabled = true leaves that drop-down disabled.
		/// </summary>
		public bool EmailLinkControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnEmailLink.Enabled = value;
				dropDownOpenUrl.Enabled = value;
				mnuEmail.Enabled = value;
				btnEmailLink2.Enabled = value;
			}
		}
		
		/// <summary>
		/// Not every dashboard control is covered: btnMenuDashboard and btnMenuDashboard2 keep
		/// their enabled state.
		/// </summary>
		public bool DashboardControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnDashboard.Enabled = value;
				btnDashboard2.Enabled = value;
				// Keeps a copy of the value in a field because the property has no getter for
				// other code to read.
				m_bDashboardControlEnabled = value;
				btnMenuDashboard6.Enabled = value;
				btnMenuDashboard5.Enabled = value;
			}
		}
		
		/// <summary>
		/// The getter reads the first connected surface in a fixed order: Office command bar, then
		/// toolbar, then the Word command bar (from the cached flag), then the ribbon button. The
		/// setter pushes the value to all of them, which keeps the getter consistent whichever
		/// surface is connected.
		/// </summary>
		public bool DashboardControlsPressed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// The order matters: if both the Office command bar and the toolbar are connected,
				// only the Office command bar's button state is reported.
				if (OfficeCommandBar.IsConnected)
				{
					return (btnMenuDashboard.State == AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown);
				}
				if (toolbar.IsConnected)
				{
					return (btnMenuDashboard2.State == AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown);
				}
				if (WordCommandBar.IsConnected)
				{
					// The Word command bar has no button state that is read here, so the flag
					// stored by the setter stands in for it.
					return dashboardToggleState;
				}
				// Reached when no command bar is connected, so the ribbon toggle is the source.
				return btnDashboard.Pressed;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// Ribbon toggles take a bool while command bar buttons take a down/up state, so
				// the value is converted below for the menu buttons.
				btnDashboard.Pressed = value;
				btnDashboard2.Pressed = value;
				// Stored for the Word command bar branch of the getter.
				dashboardToggleState = value;
				if (value)
				{
					btnMenuDashboard.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown;
					btnMenuDashboard2.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown;
					btnMenuDashboard5.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown;
					btnMenuDashboard6.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown;
				}
				else
				{
					btnMenuDashboard.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
					btnMenuDashboard2.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
					btnMenuDashboard5.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
					btnMenuDashboard6.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
				}
				// Listeners are notified after every control is updated, so a handler that reads
				// DashboardControlsPressed sees the new value. The event is raised even when the
				// value has not changed.
				if (pressedChanged != null)
				{
					pressedChanged(value);
				}
			}
		}
		
		/// <summary>
		/// Enables or disables the save-as drop-down and all three save-as buttons together.
		/// </summary>
		public bool SaveAsControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				dropDownSaveAs.Enabled = value;
				btnSaveAs.Enabled = value;
				btnSaveAs2.Enabled = value;
				btnSaveAs3.Enabled = value;
			}
		}
		
		public bool BugReportControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				BugReport.Enabled = value;
				btnBugReport.Enabled = value;
				btnBugReport2.Enabled = value;
			}
		}
		
		public bool SendFeedBackControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnFeedback.Enabled = value;
				mnuFeedback.Enabled = value;
				btnFeedback2.Enabled = value;
			}
		}
		
		public bool CheckForUpdatesControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				CheckForUpdatesItem.Enabled = value;
				mnuCheckForUpdates.Enabled = value;
				btnCheckUpdates.Enabled = value;
			}
		}
		
		public bool SaveControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				dropDownSave.Enabled = value;
				btnSave.Enabled = value;
				btnSave2.Enabled = value;
				btnSave3.Enabled = value;
			}
		}
		
		/// <summary>
		/// The status label, the combo box and both search ribbon buttons are disabled with the
		/// search menus, so the search area greys out as one block.
		/// </summary>
		public bool WebSearchControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				comboBox.Enabled = value;
				statusRibbonLabel.Enabled = value;
				ribbonImageSearch.Enabled = value;
				ribbonWebSearch.Enabled = value;
				btnSearchMenu.Enabled = value;
				btnOpenSearchSite.Enabled = value;
				mnuSitelets.Enabled = value;
				btnGo2.Enabled = value;
			}
		}
		
		public bool SettingsControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnSettings.Enabled = value;
				dropDownSettings.Enabled = value;
				btnSettings3.Enabled = value;
				btnSettings4.Enabled = value;
			}
		}
		
		/// <summary>
		/// Covers the ribbon help control and all the help buttons and menu entries.
		/// </summary>
		public bool HelpControlsEnabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				btnHelp.Enabled = value;
				ribbonInnerHelp.Enabled = value;
				btnHelp2.Enabled = value;
				btnHelp3.Enabled = value;
				btnHelpMenu.Enabled = value;
				btnHelpMenuPopUp.Enabled = value;
			}
		}
		
		/// <summary>
		/// Returns true when the EULA is turned off or a stored value already shows acceptance.
		/// Otherwise it shows the EULA dialog and returns its result. A false result is meant to
		/// stop the caller.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool CheckEulaAccepted()
		{
			if (!SolvaTra.Common.Config.ConfigManager.GlobalConfiguration.ShowEula)
			{
				return true;
			}
			// A null or empty setting means no answer is stored yet, so the check falls through to
			// the dialog.
			string valueAsString = SolvaTra.Common.Config.ConfigManager.GetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.AgreeToEula);
			if (!string.IsNullOrEmpty(valueAsString))
			{
				// The comparison is exact after trimming and lowercasing only the literal.
				// Example: " true " passes, but a stored "True" does not match and the dialog is
				// shown again.
				if (valueAsString.Trim() == true.ToString().ToLower())
				{
					return true;
				}
			}
			
			// The dialog is reached only when the EULA is configured to show and no accepted value
			// is stored. A refusal warns the user and returns false. The form stores an acceptance
			// in the setting read above.
			SolvaTra.Common.Eula.EulaForm eulaForm = new SolvaTra.Common.Eula.EulaForm(false, true);
			bool bAgree;
			eulaForm.ShowDialog(out bAgree);
			if (!bAgree)
			{
				SolvaTra.Common.Utilities.MessageBoxHandler.ShowWarn(SolvaTra.Resources.GalriTo.Instance.GetStringResource("EULA_MSG_Agree"));
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Sets LightGray as the transparent image color on the direct button children of one
		/// collection. It does not recurse, which is why ApplyControlColors passes each nested
		/// popup collection on its own.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ApplyTransparentButtonColor(AddinExpress.MSO.ADXBaseControlCollection controls)
		{
			foreach (AddinExpress.MSO.ADXCommandBarControl ctrl in controls)
			{
				// Non-button controls such as popups are skipped. Buttons are also skipped when
				// the OS major version is 5.
				if (ctrl is AddinExpress.MSO.ADXCommandBarButton && Environment.OSVersion.Version.Major != 5)
				{
					((AddinExpress.MSO.ADXCommandBarButton)ctrl).ImageTransparentColor = System.Drawing.Color.LightGray;
				}
			}
		}
		
		/// <summary>
		/// Shows the What's New dialog when the feature is enabled and the stored flags do not
		/// match, then records the current assembly version as the displayed version.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ShowWhatsNewIfNeeded()
		{
			if (!SolvaTra.Common.Config.ConfigManager.GlobalConfiguration.ShowWhatsNew)
			{
				return;
			}
			string version = this.GetType().Assembly.GetName().Version.ToString();
			string displayedVersion = SolvaTra.Common.Config.ConfigManager.GetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.WhatsNewDisplayedVersion);
			string settingValue = SolvaTra.Common.Config.ConfigManager.GetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.WhatsNewDisplay);
			if ((settingValue == null) || settingValue.Trim() != "1" || (displayedVersion == null) || version != displayedVersion)
			{
				IxriVia.Forms.WhatsNew whatsNewForm = new IxriVia.Forms.WhatsNew(SolvaTra.Common.Config.ConfigManager.GlobalConfiguration.ProductDisplayName);
				// When the form returns false, "0" is stored for the display setting.
				if (!whatsNewForm.ShowWhatsNew())
				{
					SolvaTra.Common.Config.ConfigManager.SetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.WhatsNewDisplay, "0");
				}
				// The version is written whether or not the form returned true, so the next check
				// compares against this run's version.
				SolvaTra.Common.Config.ConfigManager.SetSetting(SolvaTra.Common.Config.ConfigManager.SettingName.WhatsNewDisplayedVersion, version);
			}
		}
		
		/// <summary>
		/// Registers the host application object with the shared document helper, records its
		/// theme, version and build for other code, and returns which host it is. Any other host
		/// returns None.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private SolvaTra.Common.Enums.SolvaTraApplicationEnum DetectHostApplication()
		{
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("OnApplicationConnect() Start ..");
			
			// The theme is recorded before the host check, so it is set even when the host is not
			// recognised.
			SolvaTra.Common.Utilities.CommonUtilities.OfficeTheme = this.OfficeColorScheme.ToString();
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("Configured OfficeTheme as : {0}", this.OfficeColorScheme);
			
			// Stays None if none of the three host types match, and OfficeBuild and OfficeVersion
			// are then left unchanged.
			SolvaTra.Common.Enums.SolvaTraApplicationEnum app = SolvaTra.Common.Enums.SolvaTraApplicationEnum.None;
			if (HostApplication is Word._Application)
			{
				SolvaTra.AddinCommon.OfficeDocumentHelper.SetWordApp(WordApp);
				SolvaTra.Common.Log.LoggerManager.Logger.Debug("Word application configured in Document Helper");
				SolvaTra.Common.Utilities.CommonUtilities.OfficeBuild = WordApp.Build;
				SolvaTra.Common.Utilities.CommonUtilities.OfficeVersion = WordApp.Version;
				app = SolvaTra.Common.Enums.SolvaTraApplicationEnum.Word;
			}
			else if (HostApplication is Excel._Application)
			{
				SolvaTra.AddinCommon.OfficeDocumentHelper.SetExcelApp(ExcelApp);
				SolvaTra.Common.Log.LoggerManager.Logger.Debug("Excel application configured in Document Helper");
				// Excel's Build is read inside an ExcelUIHelper scope and converted with ToString,
				// unlike Word and PowerPoint, whose values are used directly.
				using (new SolvaTra.AddinCommon.OfficeDocumentHelper.ExcelUIHelper())
				{
					SolvaTra.Common.Utilities.CommonUtilities.OfficeBuild = ExcelApp.Build.ToString();
					SolvaTra.Common.Utilities.CommonUtilities.OfficeVersion = ExcelApp.Version;
				}
				app = SolvaTra.Common.Enums.SolvaTraApplicationEnum.Excel;
			}
			else if (HostApplication is PowerPoint._Application)
			{
				SolvaTra.AddinCommon.OfficeDocumentHelper.SetPpApp(PowerPointApp);
				SolvaTra.Common.Log.LoggerManager.Logger.Debug("Power Point application configured in Document Helper");
				SolvaTra.Common.Utilities.CommonUtilities.OfficeBuild = PowerPointApp.Build;
				SolvaTra.Common.Utilities.CommonUtilities.OfficeVersion = PowerPointApp.Version;
				app = SolvaTra.Common.Enums.SolvaTraApplicationEnum.PowerPoint;
			}
			// Example: version "16.0" and build "4266" give "16.0_4266". With an unknown host,
			// whatever values were stored before are sent.
			SolvaTra.AddinCommon.Telemetry.TelemetryManager.SetOfficeBuild(SolvaTra.Common.Utilities.CommonUtilities.OfficeVersion + "_" + SolvaTra.Common.Utilities.CommonUtilities.OfficeBuild);
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("OnApplicationConnect() End ..");
			return app;
		}
		
		/// <summary>
		/// Returns the host's current document, workbook or presentation as a plain object. The
		/// result is null when the host is unknown or the host call throws.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private object GetActiveDocument()
		{
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("ActiveApplicationDocument() Start..");
			try
			{
				if (HostApplication is Word._Application)
				{
					SolvaTra.Common.Log.LoggerManager.Logger.Debug("Getting Active Document from Word");
					return WordApp.ActiveDocument;
				}
				else if (HostApplication is Excel._Application)
				{
					SolvaTra.Common.Log.LoggerManager.Logger.Debug("Getting Active Document from Excel");
					Excel.Workbook myActiveWorkbook = ExcelApp.ActiveWorkbook;
					// Excel may report no active workbook while workbooks are open. The first one
					// is returned instead, using the 1-based COM collection index.
					if ((myActiveWorkbook == null) && (ExcelApp.Workbooks.Count > 0))
					{
						return ExcelApp.Workbooks[1];
					}
					return myActiveWorkbook;
				}
				else if (HostApplication is PowerPoint._Application)
				{
					SolvaTra.Common.Log.LoggerManager.Logger.Debug("Getting Active Document from Power Point");
					return PowerPointApp.ActivePresentation;
				}
			}
			catch (Exception ex)
			{
				// Exceptions from the host, for example when no document is open, are only logged
				// at debug level and turned into null, so callers must handle null.
				SolvaTra.Common.Log.LoggerManager.Logger.Debug("Exception in getting Active Document from Document Helper: " + ex.Message);
				return null;
			}
			finally
			{
				SolvaTra.Common.Log.LoggerManager.Logger.Debug("ActiveApplicationDocument() End..");
			}
			
			// Reached only for a host that is none of the three types.
			return null;
		}
		
		/// <summary>
		/// Runs the version check delegate against the host application and its Version string.
		/// When no delegate has been assigned, it falls back to HasNonNullProperty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool EvaluateHostVersion()
		{
			// The default is assigned lazily, so a check set earlier by other code is kept and not
			// overwritten.
			if (hostVersionCheck == null)
			{
				hostVersionCheck = HasNonNullProperty;
			}
			
			if (HostApplication is Word._Application)
			{
				return hostVersionCheck(WordApp, WordApp.Version);
			}
			else if (HostApplication is Excel._Application)
			{
				// The Excel check runs inside an ExcelUIHelper scope that wraps the Excel calls,
				// and the scope is disposed even if the check throws.
				using (new SolvaTra.AddinCommon.OfficeDocumentHelper.ExcelUIHelper(ExcelApp))
				{
					return hostVersionCheck(ExcelApp, ExcelApp.Version);
				}
			}
			else if (HostApplication is PowerPoint._Application)
			{
				return hostVersionCheck(PowerPointApp, PowerPointApp.Version);
			}
			
			// An unrecognised host is reported as failing the check.
			return false;
		}
		
		/// <summary>
		/// Applies the transparent button color to each command bar and menu that exists, and to
		/// the popup collections nested inside them. The helper only handles direct children, so
		/// each nested collection is listed here by hand.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ApplyControlColors()
		{
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("AddLibraryIcons(): Adding Library Icons");
			// Each group is guarded by a null check on its bar, so bars that were not created are
			// skipped along with their nested popups.
			if (this.OfficeCommandBar != null)
			{
				ApplyTransparentButtonColor(OfficeCommandBar.Controls);
				ApplyTransparentButtonColor(popFileForShare2.Controls);
				ApplyTransparentButtonColor(beginGroupPopFileForShare2.Controls);
				ApplyTransparentButtonColor(popupFileUpdates2.Controls);
			}
			if (this.WordCommandBar != null)
			{
				ApplyTransparentButtonColor(WordCommandBar.Controls);
				ApplyTransparentButtonColor(buttonGroup1.Controls);
				ApplyTransparentButtonColor(buttonGroupTTop.Controls);
				ApplyTransparentButtonColor(buttonGroup2.Controls);
				
			}
			if (this.toolbar != null)
			{
				ApplyTransparentButtonColor(toolbar.Controls);
				ApplyTransparentButtonColor(popFileForShare.Controls);
				ApplyTransparentButtonColor(beginGroupPopFileForShare.Controls);
				ApplyTransparentButtonColor(popupFileUpdates.Controls);
			}
			if (this.secondaryMainMenu != null)
			{
				// These menus are walked through their first control's popup, which assumes the
				// menu has at least one control and that the control is a popup.
				ApplyTransparentButtonColor(((AddinExpress.MSO.ADXCommandBar)this.secondaryMainMenu).Controls[0].AsPopup.Controls);
				ApplyTransparentButtonColor(popSettings.Controls);
				ApplyTransparentButtonColor(btnPopupFileForShare.Controls);
				ApplyTransparentButtonColor(beginGroupBtnPopupFileForShare.Controls);
				
			}
			if (this.mainMenu != null)
			{
				ApplyTransparentButtonColor(((AddinExpress.MSO.ADXCommandBar)this.mainMenu).Controls[0].AsPopup.Controls);
				ApplyTransparentButtonColor(btnSettings3.Controls);
				ApplyTransparentButtonColor(btnFileUpdates2.Controls);
				ApplyTransparentButtonColor(mnuHelp.Controls);
			}
			if (this.contextMainMenu != null)
			{
				ApplyTransparentButtonColor(((AddinExpress.MSO.ADXCommandBar)this.contextMainMenu).Controls[0].AsPopup.Controls);
				ApplyTransparentButtonColor(btnSettings4.Controls);
				ApplyTransparentButtonColor(btnFileUpdates3.Controls);
				ApplyTransparentButtonColor(mnuSubFileForShare.Controls);
			}
			SolvaTra.Common.Log.LoggerManager.Logger.Debug("AddLibraryIcons(): Adding Library Icons ..");
		}
		
		/// <summary>
		/// Finds control id 19 on the host's active menu bar, searching recursively, and runs it.
		/// It returns false on any exception and true otherwise, including when the host matches
		/// none of the three types.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool ExecuteMenuCommand()
		{
			try
			{
				if (HostApplication is Word._Application)
				{
					// If FindControl returns null, Execute throws and the catch below turns that
					// into false.
					Office.CommandBarControl xx = WordApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 19, Type.Missing, Type.Missing, true);
					xx.Execute();
				}
				if (HostApplication is Excel._Application)
				{
					Office.CommandBarControl xx = ExcelApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 19, Type.Missing, Type.Missing, true);
					xx.Execute();
				}
				if (HostApplication is PowerPoint._Application)
				{
					Office.CommandBarControl xx = PowerPointApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 19, Type.Missing, Type.Missing, true);
					xx.Execute();
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Finds control id 22 on the active menu bar and runs it, then restores the clipboard.
		/// Unlike ExecuteMenuCommand this method has no try/catch, so a null control or a host
		/// error reaches the caller.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ExecutePasteCommand()
		{
			if (HostApplication is Word._Application)
			{
				Office.CommandBarControl pasteControl = WordApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 22, Type.Missing, Type.Missing, true);
				pasteControl.Execute();
				// The clipboard is restored straight after the command for Word and Excel.
				ClipboardHelper.RestoreClipBoard();
			}
			if (HostApplication is Excel._Application)
			{
				Office.CommandBarControl pasteControl = ExcelApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 22, Type.Missing, Type.Missing, true);
				pasteControl.Execute();
				ClipboardHelper.RestoreClipBoard();
			}
			if (HostApplication is PowerPoint._Application)
			{
				Office.CommandBarControl pasteControl = PowerPointApp.CommandBars.ActiveMenuBar.FindControl(Type.Missing, 22, Type.Missing, Type.Missing, true);
				pasteControl.Execute();
				
				// For PowerPoint the restore is delayed by a WinForms timer, 1500 ms after the
				// command. Each call creates a new timer and stores it in the field, replacing any
				// earlier reference.
				clipboardTimer = new System.Windows.Forms.Timer();
				clipboardTimer.Tick +=  OnClipboardRestoreTick;
				clipboardTimer.Interval = 1500;
				clipboardTimer.Start();
			}
		}
		
		/// <summary>
		/// Timer tick that restores the clipboard once, then stops the timer so the restore does
		/// not repeat.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnClipboardRestoreTick( object sender, EventArgs e)
		{
			ClipboardHelper.RestoreClipBoard();
			System.Windows.Forms.Timer timer = sender as System.Windows.Forms.Timer;
			if (timer != null)
			{
				timer.Stop();
			}
			// The field timer is also stopped. It is normally the same object as the sender, so
			// this call matters only when sender is not a Timer.
			clipboardTimer.Stop();
		}
		
		/// <summary>
		/// Sets the initial state before the designer controls are built, then subscribes to the
		/// module's send-message event and creates the resource provider.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public IxriViaModule()
		{
			messageFilterSuspended = true;
			comboText = string.Empty;
			// Visual styles are enabled before InitializeComponent, so the WinForms controls
			// created there draw with visual styles.
			System.Windows.Forms.Application.EnableVisualStyles();
			InitializeComponent();
			// The handler is attached only after InitializeComponent has created the module's
			// components.
			this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.HandlePresentationSaveMessage);
			InitializeResourceProvider(out resourceProvider);
		}
	}
}
