/*
 * Collaboration info for hidden content. Both codes are 'private', there are no viewer or editor
 * lists, it is not externally visible, and it counts as a user container. It holds no state, so
 * FilterCurrentUser hands back the same instance.
 */
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects.Documents
{
    public sealed class HiddenCollaborationInfo : IJiveCollaborationInfo
    {
        public override string ToString()
        {
            return "Hidden";
        }

        public bool IsExternalVisible
        {
            get { return false; }
        }

        public string VisibilityCode
        {
            get { return "private"; }
        }

        public string CollaborationCode
        {
            get { return "private"; }
        }

        public JivePerson[] Viewers
        {
            get { return null; }
        }

        public JivePerson[] Editors
        {
            get { return null; }
        }

        public IJiveCollaborationInfo FilterCurrentUser(IJiveServiceProvider provider)
        {
            return this;
        }

        public bool IsUserContainer
        {
            get { return true; }
        }
    }
}
