using System.Collections.Generic;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Treats two objects as equal when their Ids are equal, so duplicates from different searches
	/// collapse.
	/// </summary>
	public sealed class JiveObjectBaseEqualityComparer : IEqualityComparer<JiveObjectBase>
	{
		public bool Equals(JiveObjectBase x, JiveObjectBase y)
		{
			return x.Id.Equals(y.Id);
		}

		public int GetHashCode(JiveObjectBase obj)
		{
			return obj.Id.GetHashCode();
		}
	}
}
