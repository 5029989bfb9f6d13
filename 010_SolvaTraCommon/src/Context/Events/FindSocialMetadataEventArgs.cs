/*
 * Pairs a sender Contact with the operation Guid, which is passed to the base class. GetArgsString
 * relies on the contact's string form.
 */
using SolvaTra.Common.Objects;
using System;

namespace SolvaTra.Common.Context.Events
{
    public sealed class FindSocialMetadataEventArgs : SolvaTraContextEventArgs
    {
        public FindSocialMetadataEventArgs(Contact sender, Guid operationGuid)
            : base(operationGuid)
        {
            this.Sender = sender;
        }

        public Contact Sender
        {
            get;
            private set;
        }

        protected override string GetArgsString()
        {
            return "Sender: " + Sender;
        }
    }
}
