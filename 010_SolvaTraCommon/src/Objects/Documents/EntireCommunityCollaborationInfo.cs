/*
 * Collaboration settings for content open to the whole community: the visibility code is always
 * 'open', there is no viewer list, and an editor list is optional. CollaborationCode maps a stored
 * 'restricted' to 'private' and reports 'restricted' whenever editors are present.
 * FilterCurrentUser builds a new instance that keeps the stored code and drops the provider's own
 * account from the editors.
 */
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;
using System.Linq;

namespace SolvaTra.Common.Objects.Documents
{
    public sealed class EntireCommunityCollaborationInfo : IJiveCollaborationInfo
    {
        private readonly string _collaborationCode;
        private readonly JivePerson[] _editors;

        /// <summary>
        /// With the defaults, the code is 'private' and there are no editors.
        /// </summary>
        public EntireCommunityCollaborationInfo(string collaborationCode = "private", JivePerson[] editors = null)
        {
            _collaborationCode = collaborationCode;
            _editors = editors;
        }

        public override string ToString()
        {
            return "Anyone";
        }

        public bool IsExternalVisible
        {
            get { return false; }
        }

        public string VisibilityCode
        {
            get { return "open"; }
        }

        public string CollaborationCode
        { 
            get
            {
                // Worked cases: stored 'open' with editors [a] gives 'restricted'; stored
                // 'restricted' with no editors gives 'private'; stored 'open' with no editors
                // stays 'open'.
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
            // User names are compared with the account name case-insensitively, so 'JDoe' is
            // removed when the account is 'jdoe'. The stored code is passed on, not the effective
            // one.
            return new EntireCommunityCollaborationInfo(_collaborationCode, _editors.AsSafe().Where(user => !string.Equals(user.UserName, provider.AccountName, System.StringComparison.OrdinalIgnoreCase)).ToArray());
        }

        public bool IsUserContainer
        {
            get { return true; }
        }
    }
}
