/*
 * Holds settings reported by a server: version data, login type, limits, mail addresses, paths and
 * feature flags. The main constructor assigns every field; a longer overload delegates to it and
 * then adds the image-in-comment flag.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Server information retrieved from a Jive instance.
	/// </summary>
	public class ServerInfo
	{
		/// <summary>
		/// Leaves every property at its default: null strings and versions, false flags and zero
		/// limits.
		/// </summary>
		public ServerInfo()
		{
		}

		public ServerInfo(string baseUrl, string loginType, string instanceName, Version serviceVersion, string emailServerAddress,
			BrandingData brandingData, string notificationEmailPrefix, bool disableSsoKeepAlive, string reportIssueMailAddress,
			bool disableCCInReportIssue, string helpUrl, int maxTagLength, long maxFileSize, string serverUniqueId, bool forceSecure,
			int postAttachmentLimit, bool questionByDefault, bool disableUserContainerDiscussions, bool disableUserContainerDocuments, string extendedApisPath, string coreApiPath, Version extendedApisVersion, Version coreApiVersion)
		{
			// Each string argument goes through TrimIfNotNull; versions, numbers, flags and
			// BrandingData are stored unchanged.
			this.BaseUrl = baseUrl.TrimIfNotNull();
			this.LoginType = loginType.TrimIfNotNull();
			this.InstanceName = instanceName.TrimIfNotNull();
			this.ServiceVersion = serviceVersion;
			this.EmailServerAddress = emailServerAddress.TrimIfNotNull();
			BrandingData = brandingData;
			this.NotificationEmailPrefix = notificationEmailPrefix.TrimIfNotNull();
			DisableSsoKeepAlive = disableSsoKeepAlive;
			ReportIssueMailAddress = reportIssueMailAddress.TrimIfNotNull();
			DisableCCInReportIssue = disableCCInReportIssue;
			HelpUrl = helpUrl.TrimIfNotNull();
			MaxTagLength = maxTagLength;
			MaxFileSize = maxFileSize;
			ServerUniqueId = serverUniqueId.TrimIfNotNull();
			ForceSecure = forceSecure;
			PostAttachmentLimit = postAttachmentLimit;
			QuestionByDefault = questionByDefault;
			DisableUserContainerDiscussions = disableUserContainerDiscussions;
			DisableUserContainerDocuments = disableUserContainerDocuments;
			ExtendedApisPath = extendedApisPath.TrimIfNotNull();
			CoreApiPath = coreApiPath.TrimIfNotNull();
			ExtendedApisVersion = extendedApisVersion;
			CoreApiVersion = coreApiVersion;
		}

		/// <summary>
		/// Calls the 23-argument constructor first, so all shared fields are set before
		/// CanInsertImageInComment.
		/// </summary>
		public ServerInfo(string baseUrl, string loginType, string instanceName, Version serviceVersion, string emailServerAddress,
			BrandingData brandingData, string notificationEmailPrefix, bool disableSsoKeepAlive, string reportIssueMailAddress,
			bool disableCCInReportIssue, string helpUrl, int maxTagLength, long maxFileSize, string serverUniqueId, bool forceSecure,
			int postAttachmentLimit, bool questionByDefault, bool disableUserContainerDiscussions, bool disableUserContainerDocuments, string extendedApisPath, string coreApiPath, Version extendedApisVersion, Version coreApiVersion,
			bool canInsertImageInComment)
			: this( baseUrl, loginType, instanceName, serviceVersion, emailServerAddress,
			brandingData, notificationEmailPrefix, disableSsoKeepAlive, reportIssueMailAddress,
			disableCCInReportIssue, helpUrl, maxTagLength, maxFileSize, serverUniqueId, forceSecure,
			postAttachmentLimit, questionByDefault, disableUserContainerDiscussions, disableUserContainerDocuments, extendedApisPath, coreApiPath, extendedApisVersion, coreApiVersion  )
		{
			// Objects built with the shorter constructor keep this flag at false.
			this.CanInsertImageInComment = canInsertImageInComment;
		}

		/// <summary>
		/// The only property with a public setter, so ForceSecure can change after construction
		/// while the other values stay fixed.
		/// </summary>
		public bool ForceSecure { get; set; }

		public string LoginType { get; private set; }

		public string InstanceName { get; private set; }

		/// <summary>
		/// Virtual, so a subclass can report a different service version.
		/// </summary>
		public virtual Version ServiceVersion { get; private set; }

		public long MaxFileSize { get; private set; }

		public string HelpUrl { get; private set; }

		public int MaxTagLength { get; private set; }

		public string EmailServerAddress { get; private set; }

		public string NotificationEmailPrefix { get; private set; }

		public BrandingData BrandingData { get; private set; }

		public string BaseUrl { get; private set; }

		public bool DisableSsoKeepAlive { get; private set; }

		public string ReportIssueMailAddress { get; private set; }

		public bool DisableCCInReportIssue { get; private set; }

		public Version ExtendedApisVersion { get; private set; }

		public Version CoreApiVersion { get; private set; }

		public string ExtendedApisPath { get; private set; }

		public string CoreApiPath { get; private set; }

		public string ServerUniqueId { get; private set; }

		public int PostAttachmentLimit { get; private set; }

		public bool QuestionByDefault { get; private set; }

		public bool DisableUserContainerDiscussions { get; private set; }

		public bool DisableUserContainerDocuments { get; private set; }

		public bool CanInsertImageInComment { get; private set; }

		/// <summary>
		/// Shows the name, version, login type, secure flag and unique id; other fields are left
		/// out.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Name: {0}, Ver: {1}, LoginType: {2}, ForceSecure: {3}, Id: {4}", InstanceName, ServiceVersion, LoginType,
				this.ForceSecure, ServerUniqueId);
		}
	}
}
