/*
 * Collaboration info for content kept inside a given JiveContainer. External visibility comes from
 * the container, the visibility code is always 'private', and it is not a user container. The
 * collaboration code follows the same rule as EntireCommunityCollaborationInfo: a stored
 * 'restricted' becomes 'private', and any editors force 'restricted'. FilterCurrentUser returns a
 * copy for the same container, without the current account among the editors.
 */
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;
using System.Linq;

namespace SolvaTra.Common.Objects.Documents
{
    public sealed class InPlaceCollaborationInfo : IJiveCollaborationInfo
    {
        private readonly JiveContainer _container;
        private readonly string _collaborationCode;
        private readonly JivePerson[] _editors;

        /// <summary>
        /// The default collaboration code here is 'open', unlike the 'private' default of
        /// EntireCommunityCollaborationInfo. The container is not checked for null.
        /// </summary>
        public InPlaceCollaborationInfo(JiveContainer container, string collaborationCode = "open", JivePerson[] editors = null)
        {
            _container = container;
            _collaborationCode = collaborationCode;
            _editors = editors;
        }

        public JiveContainer Container
        {
            get { return _container; }
        }

        public override string ToString()
        {
            return string.Format("In place {0}", _container);
        }

        public bool IsExternalVisible
        {
            // Reads the container directly, so this needs a non-null container.
            get { return _container.IsExternal; }
        }

        public string VisibilityCode
        {
            get
            { 
                return "private";
            }
        }

        public string CollaborationCode 
        {
            get 
            {
                // For example, stored 'restricted' with null editors gives 'private', and any
                // non-empty editor list gives 'restricted' whatever the stored code.
                var effectiveCode = _collaborationCode;
                if (effectiveCode == "restricted")
                {
                    effectiveCode = "private";
                }

                return _editors.IsNullOrEmpty() ? effectiveCode : "restricted";
            }
        }

        public JivePerson[] Viewers
        {
            get { return null; }
        }

        public JivePerson[] Editors
        {
            get { return _editors; }
        }

        public IJiveCollaborationInfo FilterCurrentUser(IJiveServiceProvider provider)
        {
            // Keeps the original stored code and container and compares names case-insensitively,
            // so filtering changes only the editor list.
            return new InPlaceCollaborationInfo(_container, _collaborationCode, _editors.AsSafe().Where(user => !string.Equals(user.UserName, provider.AccountName, System.StringComparison.OrdinalIgnoreCase)).ToArray());
        }

        public bool IsUserContainer
        {
            get { return false; }
        }
    }
}
