/*
 * Models sharing with a named set of people. Visibility is always "restricted", while
 * collaboration is "private" with no editors and "restricted" otherwise, and the object always
 * reports a user container. It is visible externally when any viewer is external.
 * FilterCurrentUser returns a new instance with the provider's account removed from both lists,
 * matching user names case-insensitively.
 */
using System.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Documents
{
	public sealed class SpecificPeopleCollaborationInfo : IJiveCollaborationInfo
	{
		private readonly JivePerson[] _editors;
		private readonly JivePerson[] _viewers;

		/// <summary>
		/// Viewers become a copy of the editors array, so every editor is also a viewer. A null
		/// editors array makes ToArray throw ArgumentNullException.
		/// </summary>
		public SpecificPeopleCollaborationInfo(JivePerson[] editors)
			: this(editors, editors.ToArray())
		{
		}

		public SpecificPeopleCollaborationInfo(JivePerson[] editors, JivePerson[] viewers)
		{
			_editors = editors;
			_viewers = viewers;
		}

		public override string ToString()
		{
			// Only the editors appear in this string; the viewers are left out.
			return string.Format("Specific people {0}", _editors.JoinArray());
		}

		#region IJiveCollaborationInfo Members

		public bool IsExternalVisible
		{
			get { return _viewers.AsSafe().Any(person => person.IsExternal); }
		}

		public string VisibilityCode
		{
			get { return "restricted"; }
		}

		public string CollaborationCode
		{
			get { return _editors.IsNullOrEmpty() ? "private" : "restricted"; }
		}

		public JivePerson[] Viewers
		{
			get { return _viewers; }
		}

		public JivePerson[] Editors
		{
			get { return _editors; }
		}

		public IJiveCollaborationInfo FilterCurrentUser(IJiveServiceProvider provider)
		{
			// The original lists are left untouched. Removing the only editor turns
			// CollaborationCode on the new instance from "restricted" into "private".
			return new SpecificPeopleCollaborationInfo(_editors.AsSafe().Where(user => !string.Equals(user.UserName,provider.AccountName,System.StringComparison.OrdinalIgnoreCase)).ToArray(),
													   _viewers.AsSafe().Where(user => !string.Equals(user.UserName,provider.AccountName,System.StringComparison.OrdinalIgnoreCase)).ToArray());
		}

		public bool IsUserContainer
		{
			get { return true; }
		}
		#endregion
	}
}
