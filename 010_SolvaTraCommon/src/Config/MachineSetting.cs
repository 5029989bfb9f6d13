namespace SolvaTra.Common.Config
{
	/// <summary>
	/// Machine level settings
	/// </summary>
	public enum MachineSetting
	{
		/// <summary>
		/// Machine-wide switches; the Disable entries turn off the named feature.
		/// </summary>
		DisableProducteev,
		DisableFacebook,
		DisableTwitter,
		DisableLinkedIn,
		DisableSearch,
		DisableIndexingByEvents,
		DisableIndexingByReconciliation,
		DisableConvertToDiscussion,
		DisableSocialBar,
		DisablePublicDiscussion,
		DisablePrivateDiscussion,
		DisableStatusUpdate,
		DisableDirectMessage,

		/// <summary>
		/// Disable Outlook reading pane integration
		/// </summary>
		DisableReadingPaneIntegration,

		/// <summary>
		/// Specifies server URL
		/// </summary>
		ServerUrl,

		/// <summary>
		/// Specifies whether to support SSO
		/// </summary>
		UseSSO,

		ServerInstanceIcon,
		DisableExcept100Continue,

		/// <summary>
		/// Disable auto update
		/// </summary>
		DisableAutoUpdate,

		EnableAutomationKeyboardShortcuts,
		DisableScriptErrorsSuppressed,
		DisableLoadingCircle,
		DisableUserDocumentContainer,
		DisableDocumentRating,
		DisableAttachmentsComponent,
		DisableStreamsComponent,
		DisableContextMenu,
		DisableWord2003Buttons,
		/// <summary>
		/// Treats every failing HTTP status as an authorization failure.
		/// </summary>
		TreatAllStatusCodesAsUnauthorized,
		JiveRibbonGroupPosEnd,
		DisableIndexingOnlineExchange,
		DisableHangDetection,
		JiveFeaturesHidden,
		DisableDiagnosticsTool,
		DisableNotifyToExternalCheckbox,
		DisableNoCache,
		/// <summary>
		/// Number of seconds to wait after authorizing.
		/// </summary>
		SleepSecondsAfterAuthorize,
		DisableWindowsAuthenticationCheck
	}
}
