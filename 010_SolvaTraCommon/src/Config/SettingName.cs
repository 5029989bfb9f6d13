using System;
using SolvaTra.Common.Cache;

namespace SolvaTra.Common.Config
{
	public static partial class ConfigManager
	{
	/// <summary>
	/// Keys for stored settings. A stored key is its name, so renaming an entry loses its saved
	/// value.
	/// </summary>
	public enum SettingName
	{
		/// <summary>
		/// Current version of the assembly
		/// </summary>
		CurrentAssemblyVersion,

		/// <summary>
		/// Auto Update Polling Interval
		/// </summary>
		AutoUpdatePollingInterval,

		/// <summary>
		/// Auto Update Polling Delay
		/// </summary>
		AutoUpdateDelayPolling,

		/// <summary>
		/// Outlook SocialBar State
		/// </summary>
		OutlookSocialBarState,

		/// <summary>
		/// Download To folder
		/// </summary>
		DownloadToFolder,

		/// <summary>
		/// Polling mins for BackgroundDocuments
		/// </summary>
		PollingIntervalMinuteForBackgroundDocuments,

		/// <summary>
		/// Verbose log for PowerPoint merge
		/// </summary>
		PptMergeVerboseLog,

		/// <summary>
		/// Data size threshold used by the Excel features.
		/// </summary>
		XlDevDataThreshold,

		DisableNotificationMailsBrowser,

		/// <summary>
		/// Disabled Streams Components if this field was set.
		/// </summary>
		DisableStreamsFeature,

		SuperContextSearchProviderDisabled,

		/// <summary>
		/// Enabled or not of Super Search Components.
		/// </summary>
		SuperSearchComponentEnabled,

		/// <summary>
		/// LastIndexReconciliationRunDate
		/// </summary>
		LastIndexReconciliationRunDate,

		/// <summary>
		/// LastPrimaryIndexReconciliationRunDate
		/// </summary>
		LastPrimaryIndexReconciliationRunDate,

		/// <summary>
		/// LastIndexDbsVacuumRunDate
		/// </summary>
		LastIndexDbsVacuumRunDate,

		/// <summary>
		/// Turns on cookie testing.
		/// </summary>
		EnableCookieTesting,

		/// <summary>
		/// Installation ID
		/// </summary>
		InstallationId,

		/// <summary>
		/// Post Component Cleanup version that has already been run
		/// </summary>
		PostComponentCleanupVersion,

		/// <summary>
		/// Override All settings for RibbonGroupPosEnd
		/// </summary>
		JiveRibbonGroupPosEnd,

		/// <summary>
		/// IndexingOnlineExchange
		/// </summary>
		DisableIndexingOnlineExchange,

		/// <summary>
		/// address for the local off line data resides.
		/// </summary>
		AppDataPath,

		/// <summary>
		/// address for the local off line data resides.
		/// </summary>
		BigAppDataPath,

		/// <summary>
		/// Used to remove the old inspector command bar with the SolvaTra buttons.
		/// </summary>
		RemovedOldInspectorCommandBar,

		/// <summary>
		/// Used to enable the Convert to discussion Tester.
		/// </summary>
		EnableConvertToDiscussionTester,

		/// <summary>
		/// Used to add QAT ribbon controls
		/// </summary>
		AddQATRibbon,

		/// <summary>
		/// Used to prevent showing the producteev popup. Used when person marked the dont show me again.
		/// </summary>
		DontShowProducteevTour,

		/// <summary>
		/// The ignored folders list.
		/// </summary>
		IgnoredFolders,

		/// <summary>
		/// Auto update address that overrides the per-server one.
		/// </summary>
		GlobalAutoUpdateUrl,

		/// <summary>
		/// To exclude content type based on the settings
		/// </summary>
		JViewContentTypeIgnoreList,

		/// <summary>
		/// To determine when to show the notification.
		/// </summary>
		InboxCounterMinutesInterval,

		/// <summary>
		/// Force using TLS1.2 for network transfer
		/// </summary>
		EnforceTLS12,

		/// <summary>
		/// Shows the Office dashboard.
		/// </summary>
		ShowOfficeDashboard,

		EditorDocumentUpdatePolling,
		
		CheckoutDocumentUpdatePolling,

		DisablePostToEntireCommunity,

		/// <summary>
		/// Runs in FedRAMP mode.
		/// </summary>
		FedrampEnabled,

		DisableInvalidCertificatePages,

		/// <summary>
		/// Should SolvaTra operate in FIPS enabled state
		/// </summary>
		FIPSEnabled,
		ConvertDocOnUpload,
		WhatsNewDisplay,
		WhatsNewDisplayedVersion,
		AgreeToEula,
		UserDisabledShowTrialExpired,
		UserDisabledShowLicenseExpired,
		LicenseCheckInterval,
		LastTimeChecked,
		IsAutoUpdateCache,
		AutoUpdateCacheIntervalInSeconds,
		MaxNumberOfFilesInCache,
		IsSupportOfflineMode,
		OfflineCheckInterval,
		IsShow30SecondsInConflictResolutionForm,
		AutoUpdateSyncDataTimeInMin,
		UserNotbookBarVisible,
		ExcelUserNoteBookBarVisible,
		PowerPointUserNoteBookBarVisible,
		GoogleHelperAuthToken,
		Update_Sites,
		UseProxy,
		ProxyServer,
		ProxyPort,
		ProxyRequireAuthentication,
		ProxyUser,
		ProxyPassword,
		Use_Proxy,
		Proxy_Address,
		Proxy_Port,
		Webrequest_AllowOfflineLogin,
	}
	}
}
