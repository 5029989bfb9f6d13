/*
 * Holds the people reported online as viewers and as editors, together with the time that list was
 * generated. All three are set in the constructor and are read-only from outside.
 */
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Objects.Documents
{
	public class OnlineCollaborators
	{
		public OnlineCollaborators(JivePerson[] onlineViewers, JivePerson[] onlineEditors, System.DateTime generateTime)
		{
			OnlineViewers = onlineViewers;
			OnlineEditors = onlineEditors;
			GenerateTime = generateTime;
		}

		public JivePerson[] OnlineViewers { get; private set; }

		public JivePerson[] OnlineEditors { get; private set; }

		public System.DateTime GenerateTime { get; private set; }
	}
}
