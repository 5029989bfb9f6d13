using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// A user whose identity and contact fields are set only through the constructor.
	/// </summary>
	public class JivePerson : JiveObjectBase
	{
		public string EmailAddress { get; private set; }
		public string ProviderId { get; private set; }
		public string ProfileUrl { get; private set; }
		public string UserName { get; private set; }
		public int AvatarId { get; private set; }
		public Uri AvatarUrl { get; private set; }

		public JivePerson(string providerId, JiveObjectId id, string displayName, string emailAddress, bool isExternal, string profileUrl,
			string userName, int avatarId, Uri avatarUrl)
		{
			AvatarUrl = avatarUrl;
			AvatarId = avatarId;
			UserName = userName;
			ProfileUrl = profileUrl;
			IsExternal = isExternal;
			EmailAddress = emailAddress;
			Name = displayName;
			ProviderId = providerId;
			Id = id;
			// Type is always set to User here, overriding the base default.
			Type = JiveObjectType.User;
		}

		/// <summary>
		/// Leaves out Name, Id and IsExternal, which the base ToString includes.
		/// </summary>
		public override string ToString()
		{
			return string.Format("UserName: {0}, ProviderId: {1}, EmailAddress: {2}, ProfileUrl: {3}, AvatarId: {4}, AvatarUrl: {5}",
				UserName, ProviderId, EmailAddress, ProfileUrl, AvatarId, AvatarUrl);
		}
	}
}
