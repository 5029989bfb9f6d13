using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Simple representation of a Jive Stream object from the
	/// activitystreams endpoint.
	/// </summary>
	public sealed class UserStream
	{
		/// <summary>
		/// Simple representation of a Jive Stream object from the
		/// activitystreams endpoint.
		/// </summary>
		/// <param name="id">The ID of the stream.</param>
		/// <param name="source">The source/type of action creating this stream.</param>
		/// <param name="name">The name of the stream.</param>
		public UserStream(long id, StreamSource source, string name, int unreadCount = 0)
			: this (id, source, name, DateTime.MaxValue, DateTime.MaxValue, unreadCount)
		{
		}

		/// <summary>
		/// Simple representation of a Jive Stream object from the
		/// activitystreams endpoint.
		/// </summary>
		/// <param name="id">The ID of the stream.</param>
		/// <param name="source">The source/type of action creating this stream.</param>
		/// <param name="name">The name of the stream.</param>
		/// <param name="previousUpdates">The timestamp that determines used
		/// when querying previous updates via the /api/activity/user/stream/streamId REST API.</param>
		/// <param name="newUpdates">The timestamp that determines used when querying
		/// updates since this object was created via the /api/activity/user/stream/streamId REST API.</param>
		/// <param name="unreadCount">The count of unread activities on this stream. Can be zero or negative to indicate
		/// no unread activities..</param>
		public UserStream(long id, StreamSource source, string name, DateTime previousUpdates, DateTime newUpdates, int unreadCount = 0)
		{
			// A null or empty name is rejected.
			ArgChecker.AssertArgNotNullOrEmpty(name, "name");

			Id = id;
			Source = source;
			Name = name;
			PreviousUpdates = previousUpdates;
			NewUpdates = newUpdates;
			UnreadCount = unreadCount;
		}

		public long Id { get; private set; }
		public StreamSource Source { get; private set; }
		public string Name { get; private set; }
		public DateTime PreviousUpdates { get; private set; }
		public DateTime NewUpdates { get; private set; }

		/// <summary>
		/// Settable so the unread count can be refreshed on an existing stream.
		/// </summary>
		public int UnreadCount { get; set; }

		private bool Equals(UserStream other)
		{
			return Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return obj is UserStream && Equals((UserStream) obj);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			// Only the inbox shows its unread count, e.g. "Inbox (3)".
			if (Source == StreamSource.Inbox)
				return string.Format("{0} ({1})", Name, UnreadCount);

			return Name;
		}
	}
}
