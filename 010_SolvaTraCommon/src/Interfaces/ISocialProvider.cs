/*
 * A social network account contract. Searches, profile and feed lookups, and ping all deliver
 * their results to callbacks instead of returning them.
 */
using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Common.Interfaces
{
	public interface ISocialProvider
	{
		AccountSettings Account { get; }
		/// <summary>
		/// These TimeSpan limits are set per provider, one for contacts and one for feeds.
		/// </summary>
		TimeSpan MaxContactCacheTime { get; }
		TimeSpan MaxFeedCacheTime { get; }

		string ProviderName { get; }
		ConnectionState ConnectionState { get; }

		/// <summary>
		/// Paired with GetFeeds below.
		/// </summary>
		bool SupportFeeds { get; }

		void SearchSocialProfile(Contact sender, string companyName, Action<SocialProfileId, SocialProfile> callback);

		void Ping(Action<ConnectionState> callback);

		void SearchSocialContact(string query, IOperationHandle operation, Action<SocialProfile[]> callback);

		void GetProfile(SocialProfileId profileId, Action<SocialProfile> callback);

		void GetFeeds(SocialProfileId profileId, Action<SocialFeedsCollection> callback);
	}
}
