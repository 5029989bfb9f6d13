/*
 * Treats two streams as equal only if they share an Id and have the same UnreadCount, so a change
 * in unread count registers as a difference.
 */
using System.Collections.Generic;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects
{
	public sealed class UserStreamCountEqualityComparer : IEqualityComparer<UserStream>
	{
		public bool Equals(UserStream x, UserStream y)
		{
			// Two nulls, or the same instance, are equal; one null on its own is not.
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			// UserStream.Equals compares Id only, so the unread count has to be checked here as
			// well.
			return x.Equals(y) && x.UnreadCount == y.UnreadCount;
		}

		public int GetHashCode(UserStream obj)
		{
			ArgChecker.AssertArgNotNull(obj, "obj");
			// The hash comes from Id alone, so streams that compare equal, which must share an Id,
			// always produce the same hash.
			return obj.GetHashCode();
		}
	}
}
