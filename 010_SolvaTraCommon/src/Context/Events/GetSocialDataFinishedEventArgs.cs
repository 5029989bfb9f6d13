/*
 * Unlike most of these argument types, OriginalGuid can be set after construction.
 * IsCurrentOperation compares it, not the base Guid, with the context's guid for SenderExplorerId.
 */
using System;

namespace SolvaTra.Common.Context.Events
{
    public sealed class GetSocialDataFinishedEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// Original request's GUID
        /// </summary>
        public Guid OriginalGuid
        {
            get;
            set;
        }

        public bool IsCurrentOperation()
        {
            return SolvaTraContext.Context.GetContactChangeGuid(this.SenderExplorerId) == this.OriginalGuid; 
        }

        protected override string GetArgsString()
        {
            return "OrgGuid: " + this.OriginalGuid;
        }
    }
}
