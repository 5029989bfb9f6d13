/*
 * Decides whether two sharing settings match. They match only when both are non-null, of the same
 * runtime type, with equal collaboration and visibility codes and the same viewers and editors
 * compared by person Id. GetHashCode uses only the type and the two codes, so values that Equals
 * accepts always hash alike.
 */
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Utilities.Collections;

namespace SolvaTra.Common.Objects.Documents
{
	public sealed class JiveDocumentPermissionEqualityComparer : IEqualityComparer<IJiveCollaborationInfo>
	{
		public bool Equals(IJiveCollaborationInfo x, IJiveCollaborationInfo y)
		{
			bool isEqual = false;

			// Two nulls count as unequal, as does a null paired with a non-null value.
			if (((x != null) && (y != null)) && (x.GetType() == y.GetType()))
			{
				if ((x.CollaborationCode == y.CollaborationCode) && (x.VisibilityCode == y.VisibilityCode))
				{
					if (x.Viewers.AsSafe().Count() == y.Viewers.AsSafe().Count())
					{
						// Intersect yields distinct Ids, so a list holding the same Id twice fails
						// this check. For example, viewers [1,1] against [1,2] give counts 2 and
						// 2, but the intersection is {1}, which has count 1.
						if (x.Viewers.AsSafe().Intersect(y.Viewers.AsSafe(), new KeyEqualityComparer<JivePerson>(p=> p.Id)).Count() == x.Viewers.AsSafe().Count())
						{
							isEqual = x.Editors.AsSafe().Count() == y.Editors.AsSafe().Count() && (x.Editors.AsSafe().Intersect(y.Editors.AsSafe(), new KeyEqualityComparer<JivePerson>(p => p.Id)).Count() == x.Editors.AsSafe().Count()); 
						}
					}
				}
			}
				return isEqual;
		}

		public int GetHashCode(IJiveCollaborationInfo obj)
		{
			// Null hashes to 0. A null code hashes like an empty string, so null and "" land in
			// the same bucket.
			if (obj == null)
			{
				return 0;
			}

			unchecked
			{
				int hash = obj.GetType().GetHashCode();
				hash = (hash * 31) + (obj.CollaborationCode ?? string.Empty).GetHashCode();
				hash = (hash * 31) + (obj.VisibilityCode ?? string.Empty).GetHashCode();
				return hash;
			}
		}

	}
}
