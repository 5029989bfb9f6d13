/*
 * Routes the add-in's ribbon, command bar, context menu and combo box events to the document
 * actions behind them: dashboard visibility, opening, saving and syncing online, sharing links,
 * the merge variants, and the account, options, update, help and feedback dialogs. Many actions
 * first require CheckEulaAccepted, then fetch the active document, validate its DocumentState and
 * only then hand off to serviceCore or its CoAuthoringHandler. When there is no active document,
 * these actions do nothing. Merge and overwrite commands also need NewMetadata on the state and
 * the matching MergeCapabilities flag, and warn the user otherwise. UpdateControlsState recomputes
 * the enabled flags under syncLock, while SetDashboardVisible keeps the pressed state in line with
 * what the document actually accepted.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using SolvaTra.AddinCommon;
using SolvaTra.AddinCommon.DocumentHandler;
using SolvaTra.AddinCommon.Telemetry;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Core;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Offline;
using SolvaTra.Common.Telemetry;
using SolvaTra.Common.Utilities;
using SolvaTra.CredentialManagement.Forms;
using SolvaTra.Resources;
using IxriVia.COM;

namespace IxriVia
{
	public partial class IxriViaModule : ADXAddinModule, IOfficeAddIn
	{
		/// <summary>
		/// Ribbon toggle callback: the new pressed value is passed straight through, so the
		/// dashboard follows the toggle's own state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDashboardPressedChanged(object sender, IRibbonControl control, bool pressed)
		{
			SetDashboardVisible(pressed);
		}

		/// <summary>
		/// Ribbon callbacks for help and about ignore the pressed argument and share their targets
		/// with the command bar handlers further down.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnHelpRibbonClicked(object sender, IRibbonControl control, bool pressed)
		{
			ShowHelp();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAboutRibbonClicked(object sender, IRibbonControl control, bool pressed)
		{
			ShowAbout();
		}

		/// <summary>
		/// This ribbon callback runs CheckForFileUpdates and ignores the pressed argument.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDashboardRibbonClicked(object sender, IRibbonControl control, bool pressed)
		{
			CheckForFileUpdates();
		}

		/// <summary>
		/// Returns true only when the state is non-null, has FileMetadata, is not merged, and
		/// SolvaTraCachingManager reports the file as flagged. A flagged file also shows an info
		/// box unless silent is set. A null or merged state returns false with no message, even if
		/// the file is flagged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool CheckFlaggedFile(DocumentState documentState, bool silent = false)
		{
			bool result;
			if (documentState != null && documentState.FileMetadata != null && !documentState.IsMerged)
			{
				bool flag = SolvaTraCachingManager.Instance.IsFileFlagged(documentState.FileMetadata);
				if (flag && !silent)
				{
					MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("8.%?*@p1+%?-$#p3}9!$$c)&#?$?)$2<!%,]#(*/!)%f-#9&#*.!,:%o#%.-*'*+#"), new object[0]);
				}
				result = flag;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Flips the dashboard relative to the dashboardToggleState field rather than to the
		/// document's own state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDashboardToggleClicked(object sender)
		{
			bool visible = dashboardToggleState;
			SetDashboardVisible(!visible);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCommandBarDashboardClicked(object sender)
		{
			// The cast assumes the sender is an ADXCommandBarButton; any other sender throws
			// InvalidCastException. A button already down means the dashboard is shown, so the
			// click asks for the opposite.
			ADXCommandBarButton button = (ADXCommandBarButton)sender;
			bool pressed = button.State == ADXMsoButtonState.adxMsoButtonDown;
			SetDashboardVisible(!pressed);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPreviewMergeClicked(object sender)
		{
			PreviewMerge();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnManualMergeClicked(object sender)
		{
			ManualMerge();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAutoMergeClicked(object sender)
		{
			AutoMerge();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOverwriteClicked(object sender)
		{
			OverwriteContent();
		}

		/// <summary>
		/// Inverts the current DashboardControlsPressed value, the same way the command bar handler
		/// inverts its button state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDashboardPressedToggled(object sender)
		{
			bool pressed = DashboardControlsPressed;
			SetDashboardVisible(!pressed);
		}

		/// <summary>
		/// The offline-disabled event opens the search form with false, and the offline-enabled
		/// event below opens it with true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOfflineDisabled(object sender)
		{
			ShowSearchForm(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOfflineEnabled(object sender)
		{
			ShowSearchForm(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOpenOnlineClicked(object sender)
		{
			// The two debug lines bracket the call, so a missing closing line in the log points at
			// a failure inside OpenOnlineDocument.
			LoggerManager.Logger.Debug("26.'#6a(1<)*!<-#--$3%-3~&.<a(!)/$.+((-3+&+<<*9$)a<)!>,&/.+$3 MS_EXCEL_CONTEXTMENU_COLLAB", new object[0]);
			OpenOnlineDocument();
			LoggerManager.Logger.Debug("26.'#6a/6/.+&.)a/3)!,,/#$3 MS_EXCEL_CONTEXTMENU_COLLAB", new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBugReportClicked(object sender)
		{
			ReportBug();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSaveOnlineClicked(object sender)
		{
			LoggerManager.Logger.Debug("26.'#6a<#-3(,%a(1<)*!<-#--$3%-3~&.<a(#,-%<--*/a<)!>,&/.+$3 MS_EXCEL_CONTEXTMENU_NEWVERSION", new object[0]);
			SaveOnline();
			LoggerManager.Logger.Debug("26.'#6a/6/.+&.)a<#-3(,%3 MS_EXCEL_CONTEXTMENU_NEWVERSION", new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSyncNowClicked(object sender)
		{
			LoggerManager.Logger.Debug("26.'#6a(1<)*!<-#--$3%-3~&.<a<,3&((#-,.a<)!>,&/.+$3 MS_EXCEL_CONTEXTMENU_OVERWRITE", new object[0]);
			SyncNow();
			LoggerManager.Logger.Debug("26.'#6a/6/.+&.)a<,3&((#-,.3 MS_EXCEL_CONTEXTMENU_OVERWRITE", new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCollaborateClicked(object sender)
		{
			CollaborateDocument();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEmailLinkClicked(object sender)
		{
			EmailDocument();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCopyLinkClicked(object sender)
		{
			CopyLinkToClipboard();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOpenUrlClicked(object sender)
		{
			OpenUrlInBrowser();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnManageAccountsClicked(object sender)
		{
			ShowAccountsForm();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOptionsClicked(object sender)
		{
			ShowOptionsDialog();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCheckUpdatesClicked(object sender)
		{
			CheckForUpdates();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSendFeedbackClicked(object sender)
		{
			SendFeedbackRequest();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnHelpButtonClicked(object sender)
		{
			ShowHelp();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAboutButtonClicked(object sender)
		{
			ShowAbout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCheckFileUpdatesClicked(object sender)
		{
			CheckForFileUpdates();
		}

		/// <summary>
		/// Monitor.Enter and Exit on syncLock act as a lock block, so control-state updates never
		/// overlap with other code holding syncLock. The outer finally releases the monitor even
		/// when the inner catch logs an error.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateControlsState(DocumentState documentState)
		{
			object obj;
			Monitor.Enter(obj = syncLock);
			try
			{
				try
				{
					// When messageFilterSuspended is false, MessageFilter is registered here and
					// revoked in the finally. When it is true, both steps are skipped and the flag
					// is cleared, so one suspension covers a single call.
					if (!messageFilterSuspended)
					{
						LoggerManager.Logger.Info("0ryota%a+*&&/$a-%).a9.8.a,$/)%3&(a8<*3- add-in see66checking78select66check3&#/--<", new object[0]);
						MessageFilter.Register();
					}
					try
					{
						// Only documents that are non-null and not local can use the online
						// controls.
						bool flag = documentState != null && !documentState.IsLocal;
						// The chained assignment gives all seven enabled flags the same value. The
						// lines below then narrow some of them.
						OpenUrlControlsEnabled = (DashboardControlsEnabled = (PermissionsControlsEnabled = (CopyLinkControlsEnabled = (FileUpdateControlsEnabled = (EmailLinkControlsEnabled = (CheckFileUpdatesControlsEnabled = flag))))));
						if (flag)
						{
							// Permissions depend on whether the provider can list collaborators.
							// Merge controls follow the document's own MergeCapabilities.
							PermissionsControlsEnabled = documentState.FileMetadata.Provider.Capabilities.CanGetCollaborators;
							ApplyMergeCapabilities(documentState.MergeCapabilities);
						}
						// Past-version documents lose permissions, file update, merge, dashboard
						// and email. Open URL, copy link and check-file-updates keep the value
						// computed above.
						if (documentState != null && documentState.IsPastVersionDocument)
						{
							PermissionsControlsEnabled = false;
							FileUpdateControlsEnabled = false;
							ApplyMergeCapabilities(null);
							DashboardControlsEnabled = false;
							EmailLinkControlsEnabled = false;
						}
						// The dashboard counts as shown only for a non-local, non-past-version
						// document whose state says it is shown. A null state gives false.
						bool dashboardShown = documentState != null && !documentState.IsLocal && documentState.IsDashboardShown && !documentState.IsPastVersionDocument;
						UpdateDashboardState(documentState, dashboardShown, true);
					}
					finally
					{
						if (!messageFilterSuspended)
						{
							LoggerManager.Logger.Info("0ryota%a+*&&/$a$*!.*$$--a9.8.a,$/)%3&(a8<*3- add-in see66checking83unregister", new object[0]);
							MessageFilter.Revoke();
						}
						else
						{
							messageFilterSuspended = false;
						}
					}
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed, so a bad state leaves the controls as far
					// as they got but never escapes to the event source.
					LoggerManager.Logger.Error("qnbryota%.#$/$/&a#%/.%+*.# - sendtonewsynchronizationstatusfinish%.<)a,#3<7)-%.a%.#/=-a88<*3- +3<3)/%a9.8.a,$/)%3&(a8<*3- add-in see66checking94flag66check8flag>,.<$<&*.%./=-", new object[]
					{
						ex
					});
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		/// <summary>
		/// With no active document, the button is simply unpressed. Otherwise, if the state exists,
		/// differs from the request, and ChangeDashboardVisibility refuses the change, the pressed
		/// flag is reverted. Example: the user presses to show, the state is hidden, the change
		/// returns false, and DashboardControlsPressed becomes false. In every other case,
		/// including a null state, UpdateDashboardState receives the requested value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDashboardVisible(bool visible)
		{
			object obj = GetActiveDocument();
			if (obj == null)
			{
				DashboardControlsPressed = false;
			}
			else
			{
				DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(obj));
				if (documentState != null && documentState.IsDashboardShown != visible && !documentState.ChangeDashboardVisibility(visible, false))
				{
					DashboardControlsPressed = !visible;
				}
				else
				{
					UpdateDashboardState(documentState, visible, false);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CollaborateDocument()
		{
			LoggerManager.Logger.Debug("26.'#6a#%9<3a.*<)a/((.+$3 CollaborateDocument", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			try
			{
				// A null active document skips the action silently. A document failing strict
				// validation returns before serviceCore is called.
				object obj = GetActiveDocument();
				if (obj != null)
				{
					if (!ValidateDocument(obj, true, false))
					{
						return;
					}
					serviceCore.CollaborateDocument(obj);
				}
			}
			catch (Exception ex)
			{
				LoggerManager.Logger.Error("bryota#%9<3a.*<)a/((.+$", new object[]
				{
					ex
				});
				// The inner exception's message is preferred because it usually carries the
				// underlying cause. It is appended to the resource text rather than passed as a
				// format argument.
				string text;
				if (ex.InnerException != null)
				{
					text = ex.InnerException.Message;
				}
				else
				{
					text = ex.Message;
				}
				MessageBoxHandler.ShowError(resourceProvider.GetStringResource("!$,+%/-a%-a89&,,!%/-&+5a") + text, new object[0]);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OpenOnlineDocument()
		{
			LoggerManager.Logger.Debug("2.*. VSTOWrapper_OpenOnline", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			// Unlike the link actions, this one needs no active document;
			// serviceCore.OpenOnlineDocument is called directly.
			try
			{
				LoggerManager.Logger.Debug("7.$>a#$*&).-a/0.+a$.#!*/$a<)*!<-#--3a~7336VSTOWrapper_OpenOnline", new object[0]);
				serviceCore.OpenOnlineDocument();
				LoggerManager.Logger.Debug("+%,33a/0.+a$.#!*/", new object[0]);
			}
			catch (Exception ex)
			{
				// The inner message replaces the outer one when present and is passed as a format
				// argument to the error resource.
				string text = ex.Message;
				if (ex.InnerException != null)
				{
					text = ex.InnerException.Message;
				}
				LoggerManager.Logger.Error("%a$.#!*/a</.+)<))3&( (a.%, ,-.>a*Oa<).+ %&+a?63 VSTOWrapper_OpenOnline", new object[]
				{
					ex
				});
				MessageBoxHandler.ShowError(resourceProvider.GetStringResource("(8.%?*@p2<).+)<))3&( (su%+p@%(&9p cp//*n$%a%,&p#* 3p,.#(<<*9$)p+%..*4p"), new object[]
				{
					text
				});
			}
			LoggerManager.Logger.Debug("+%,33a65*<-a65<($+ VSTOWrapper_OpenOnline", new object[0]);
		}

		/// <summary>
		/// Copies the combo box text into comboText before the search form opens with false.
		/// OnComboTextApplied below does the same with true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnComboTextEntered()
		{
			comboText = comboBox.Text;
			ShowSearchForm(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveOnline()
		{
			LoggerManager.Logger.Debug("26.'#6a.3$3<<)?-3a-%9.8a6 New Version ,3<,3&(%).a#*+&-.%9", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			// When the server status is Manual, CheckServerOffline shows its message and the save
			// is skipped entirely.
			if (!CheckServerOffline(false))
			{
				// IsProcessing stays true for the whole save and is reset in finally even if
				// SaveDocumentOnline throws. Exceptions are not caught here and reach the caller.
				IsProcessing = true;
				try
				{
					LoggerManager.Logger.Debug("!.&a.3$3<<)?-3a-%9.8a6 New Version 7.$>a.3$3<<)?-3a#$)<6#.a/,++/#-(,", new object[0]);
					object obj = GetActiveDocument();
					if (obj != null)
					{
						// Compared with SyncNow, the call differs only in the second argument,
						// which is true here and false there.
						serviceCore.SaveDocumentOnline(obj, false, true, false, true);
					}
				}
				finally
				{
					LoggerManager.Logger.Debug("7.$>a&<)?<3a9&(($+a$)-$9&/$/a.3$3<<)?-3a-%9.8a6 New Version", new object[0]);
					IsProcessing = false;
				}
				LoggerManager.Logger.Debug("26.'#6a,&)%3&(a.3$3<<)?-3a-%9.8a6 New Version", new object[0]);
				return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void EmailDocument()
		{
			LoggerManager.Logger.Debug("26.'#6a*+)a8)2%.*<)a.*<-a.%7)  VSTOWrapper_EmailLink", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			try
			{
				object obj = GetActiveDocument();
				if (obj != null)
				{
					if (!ValidateDocument(obj, true, false))
					{
						return;
					}
					serviceCore.EmailDocument(obj);
				}
			}
			catch (Exception ex)
			{
				// Same message choice as OpenOnlineDocument: the inner exception's text wins and
				// fills the resource's format argument.
				string text = ex.Message;
				if (ex.InnerException != null)
				{
					text = ex.InnerException.Message;
				}
				MessageBoxHandler.ShowError(resourceProvider.GetStringResource("6>a*+)a8)2%.*<)a.*<-a.%7) A fa9+$-9a(. +,,&(6%.) A P... %0  c fa//*n$%!a%,&a#*8)a.3)a.*<-a.%7)a8*-4!a%3+), }a/.&//5a<#.*8$%&(a?P"), new object[]
				{
					text
				});
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnComboTextApplied()
		{
			comboText = comboBox.Text;
			ShowSearchForm(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OpenUrlInBrowser()
		{
			LoggerManager.Logger.Debug("26.'#6a4 VSTOWrapper_OpenInBrowser", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			// No try/catch here, so exceptions from validation or serviceCore propagate to the
			// event handler. CopyLinkToClipboard below follows the same shape.
			object obj = GetActiveDocument();
			if (obj != null)
			{
				if (!ValidateDocument(obj, true, false))
				{
					return;
				}
				serviceCore.OpenUrlInBrowser(obj);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CopyLinkToClipboard()
		{
			LoggerManager.Logger.Debug("26.'#6a( VSTOWrapper_CopyLink", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			object obj = GetActiveDocument();
			if (obj != null)
			{
				if (!ValidateDocument(obj, true, false))
				{
					return;
				}
				serviceCore.CopyUrlToClipboard(obj);
			}
		}

		/// <summary>
		/// Each merge command passes four gates in order: an active document, a valid state, valid
		/// new metadata, and a non-null NewMetadata. The capability flag then decides between
		/// running and warning.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewMerge()
		{
			object obj = GetActiveDocument();
			if (obj != null)
			{
				DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(obj));
				if (ValidateDocumentState(documentState, true, true, false))
				{
					if (ValidateNewMetadata(documentState))
					{
						if (documentState != null && documentState.NewMetadata != null)
						{
							if (documentState.MergeCapabilities.CanPreviewMerge)
							{
								serviceCore.CoAuthoringHandler.RunPreview(documentState, documentState.NewMetadata);
								// Telemetry is counted only after RunPreview returns, tagged with
								// the provider and account names from FileMetadata.
								TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.PreviewMerge, documentState.FileMetadata.Provider.ProviderName, documentState.FileMetadata.Provider.AccountName));
							}
							else
							{
								MessageBoxHandler.ShowWarn(resourceProvider.GetStringResource("8.%?*@p2<3p63)*)(p%&+,)a%,&p,3<,3&(p%+&38*.*3&(p%.p,*4p9.8p3/%$$+p).&.p)$p.%%+&%,3/$p&.p=-a#3<<"), new object[0]);
							}
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowHelp()
		{
			serviceCore.ShowHelp();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowAbout()
		{
			serviceCore.ShowAbout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AutoMerge()
		{
			object obj = GetActiveDocument();
			if (obj != null)
			{
				DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(obj));
				if (ValidateDocumentState(documentState, true, true, false))
				{
					if (ValidateNewMetadata(documentState))
					{
						if (documentState != null && documentState.NewMetadata != null)
						{
							// AutoMerge counts no telemetry, unlike preview and overwrite.
							if (documentState.MergeCapabilities.CanAutoMerge)
							{
								serviceCore.CoAuthoringHandler.RunAutoMerge(documentState, documentState.NewMetadata);
							}
							else
							{
								MessageBoxHandler.ShowWarn(resourceProvider.GetStringResource("8.%?*@p2<3p63)*)(p%&+,)a0-.p,3<,3&(p%+&38*.*3&(p%.p,*4p9.8p3/%$$+p).&.p)$p.%%+&%,3/$p&.p3-%8)p,+6 #"), new object[0]);
							}
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ManualMerge()
		{
			object obj = GetActiveDocument();
			if (obj != null)
			{
				DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(obj));
				if (ValidateDocumentState(documentState, true, true, false))
				{
					if (ValidateNewMetadata(documentState))
					{
						if (documentState != null && documentState.NewMetadata != null)
						{
							// A missing manual-merge capability gives a warning box instead of an
							// exception.
							if (documentState.MergeCapabilities.CanManualMerge)
							{
								serviceCore.CoAuthoringHandler.RunManualMerge(documentState, documentState.NewMetadata);
							}
							else
							{
								MessageBoxHandler.ShowWarn(resourceProvider.GetStringResource("8.%?*@p2<3p63)*)(p%&+,)a/-/+p,3<,3&(p%+&38*.*3&(p%.p,*4p9.8p3/%$$+p).&.p)$p.%%+&%,3/$p&.p/-.+8<3 $-/)$"), new object[0]);
							}
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OverwriteContent()
		{
			object obj = GetActiveDocument();
			if (obj != null)
			{
				DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(obj));
				if (ValidateDocumentState(documentState, true, true, false))
				{
					if (ValidateNewMetadata(documentState))
					{
						if (documentState != null && documentState.NewMetadata != null)
						{
							if (documentState.MergeCapabilities.CanReplaceContent)
							{
								// Overwrite is reported to telemetry as OverwriteOffline after
								// RunOverwrite returns.
								serviceCore.CoAuthoringHandler.RunOverwrite(documentState, documentState.NewMetadata);
								TelemetryManager.CountAction(new TelemetryServiceProviderAction(TelemetryActionEnum.OverwriteOffline, documentState.FileMetadata.Provider.ProviderName, documentState.FileMetadata.Provider.AccountName));
							}
							else
							{
								MessageBoxHandler.ShowWarn(resourceProvider.GetStringResource("8.%?*@p2<3p63)*)(p%&+,)a(,3&((#-,.a,+6p&.p,3<,3&(p%+&38*.*3&(p%.p,*4p9.8p3/%$$+p).&.p)$p.%%+&%,3/$p&.p39*-4p,+6 #"), new object[0]);
							}
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncNow()
		{
			LoggerManager.Logger.Debug("26.'#6a/(.&.3$3<<)?-3a,&)%3&(%).a%).<>a.3$3<<)?-3a-%9.8a~7336_mnuOverwriteOnline", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			// IsProcessing is set before the try, so the finally clears it on every exit,
			// including the EvaluateHostVersion early return. That return skips the closing debug
			// line.
			IsProcessing = true;
			try
			{
				LoggerManager.Logger.Debug("6*)$)%.-a.3$3<<)?-3a#$)<6#.a/,++/#-(,", new object[0]);
				// When EvaluateHostVersion returns true, the sync is refused with an info box.
				// Unlike SaveOnline, no server-offline check is made.
				if (EvaluateHostVersion())
				{
					MessageBoxHandler.ShowInfo(resourceProvider.GetStringResource("^-($-?a,+6 #p+,.8<-)!p73p$*-p!*33+p%$p+%/.p&.p%).%.p$+%+<*.N4VNaU_CNKN-$*-)a+%!!."), new object[0]);
					return;
				}
				else
				{
					object obj = GetActiveDocument();
					if (obj != null)
					{
						serviceCore.SaveDocumentOnline(obj, false, false, false, true);
					}
				}
			}
			finally
			{
				LoggerManager.Logger.Debug("/,++/#-(,a.3$3<<)?-3a,&)%3&(3+a), .. A 3/++5a.3$3<<)?-3a-%9.8a~7336_mnuOverwriteOnline", new object[0]);
				IsProcessing = false;
			}
			LoggerManager.Logger.Debug("26.'#6a(,3&((#-,.a+.%3&(%).a%).<>a.3$3<<)?-3a-%9.8a~7336_mnuOverwriteOnline", new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowAccountsForm()
		{
			LoggerManager.Logger.Debug("26.'#6a*+)a*)%.3<3$66<(#<) VSTOWrapper_MenuCommand_Users", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			// The three account handlers are attached before the modal ShowDialog, so they fire
			// while the dialog is open. The using block disposes the form once it closes.
			using (UsersForm usersForm = new UsersForm())
			{
				usersForm.AccountEngineRemoveAction += RemoveAccountSettings;
				usersForm.AccountEngineAddAction += AddAccountSettings;
				// A modify action is handled as RemoveProviderAndAddAccount.
				usersForm.AccountEngineModifyAction += RemoveProviderAndAddAccount;
				usersForm.ShowDialog();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowOptionsDialog()
		{
			LoggerManager.Logger.Debug("26.'#6a/(.&.3$3<<)?-3a<#$$/3+ VSTOWrapper_RibbonButton_Settings", new object[0]);
			if (!CheckEulaAccepted())
			{
				return;
			}
			serviceCore.ShowOptions();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckForUpdates()
		{
			serviceCore.CheckForUpdates();
			// The telemetry count follows the update check, so a throwing check is not counted.
			TelemetryManager.CountAction(new TelemetryAction(TelemetryActionEnum.UpdateClickCheckNow));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendFeedbackRequest()
		{
			LoggerManager.Logger.Debug("26.'#6a</.+#)a*)(/.+$!a(,)4Ba3<3)*.#-*4<) VSTOWrapper_MenuCommand_ReportBUg_Feedback", new object[0]);
			serviceCore.SendFeedback();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReportBug()
		{
			LoggerManager.Logger.Debug("26.'#6a</.+#)a*)(/.+$-aa(.8  VSTOWrapper_MenuCommand_ReportBUg_Feedback", new object[0]);
			serviceCore.BugReport();
		}

		/// <summary>
		/// Returns true only when SolvaTraCachingManager's status is Manual, showing an info box
		/// unless silent is set. Environment.NewLine is passed as the message's format argument.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool CheckServerOffline(bool silent = false)
		{
			bool result;
			if (SolvaTraCachingManager.Instance.CurrentStatus == ServerStatuses.Manual)
			{
				if (!silent)
				{
					MessageBoxHandler.ShowInfo(GalriTo.Instance.GetStringResource("^)*.a--. ćæ¬ę%-$ćäøę&--ę¼((ę²,-(0add-in~?--~&.8a03$3)*.+/a,.%<"), new object[]
					{
						Environment.NewLine
					});
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Defaults to strict validation without the extended check. The active document is passed
		/// on without a null check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateCurrentDocument(bool strictCheck = true, bool extendedCheck = false)
		{
			object obj = GetActiveDocument();
			return ValidateDocument(obj, strictCheck, extendedCheck);
		}

		/// <summary>
		/// Resolves the document's handler and state, and always passes false as the last
		/// ValidateDocumentState argument.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateDocument(object document, bool strictCheck = true, bool extendedCheck = false)
		{
			DocumentState documentState = DocumentState.Get(DocumentHandlerCommon.GetDocumentHandler(document));
			return ValidateDocumentState(documentState, strictCheck, extendedCheck, false);
		}
	}
}
