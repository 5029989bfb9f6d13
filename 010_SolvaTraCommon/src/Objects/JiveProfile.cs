using SolvaTra.Common.Utilities;
using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Wraps a profile's JSON data and its provider id; each property looks up its key in that data
	/// on every read, and nothing is cached.
	/// </summary>
	public sealed class JiveProfile
	{
		private readonly string _providerId;
		private readonly JsonObject _data;

		public JiveProfile(string providerId, JsonObject data)
		{
			// Both arguments are checked before either field is assigned.
			ArgChecker.AssertArgNotNull(providerId, "providerId");
			ArgChecker.AssertArgNotNull(data, "data");

			_providerId = providerId;
			_data = data;
		}

		public string ProviderId
		{
			get
			{
				return _providerId;
			}
		}

		public long ProfileId
		{
			get
			{
				return _data.TryGetLong("id");
			}
		}

		public DateTime StatusTime
		{
			get
			{
				// The stored value is a Unix timestamp in milliseconds and is converted to a
				// DateTime on each read.
				return CommonUtils.FromUnixTimestampMilliSeconds(_data.TryGetLong("current_user_status_creation_date"));
			}
		}

		public string StatusText
		{
			get
			{
				return _data.TryGetString("current_user_status_line");
			}
		}

		public string StatusUrl
		{
			get
			{
				return _data.TryGetString("current_user_status_url");
			}
		}

		public string Location
		{
			get
			{
				return _data.TryGetString("location");
			}
		}

		public string Title
		{
			get
			{
				return _data.TryGetString("title");
			}
		}

		public string DisplayName
		{
			get
			{
				return _data.TryGetString("displayName");
			}
		}

		public string EmailAddress
		{
			get
			{
				return _data.TryGetString("emailAddress");
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _data.TryGetString("primary_phone_number");
			}
		}

		public string ProfileUrl
		{
			get
			{
				return _data.TryGetString("profile_url");
			}
		}

		public long ProfileImageId
		{
			get
			{
				// Passes 0 as an explicit default, like StatusLevelPoints; ProfileId and
				// StatusTime call TryGetLong without one.
				return _data.TryGetLong("user_profile_image_id", 0L);
			}
		}

		public string Department
		{
			get
			{
				return _data.TryGetString("department", true);
			}
		}

		public long StatusLevelPoints
		{
			get
			{
				return _data.TryGetLong("status_points", 0L);
			}
		}

		public string StatusLevelName
		{
			get
			{
				return _data.TryGetString("status_level_name", true);
			}
		}
	}
}
