/*
 * Describes a social connection found for a contact, stored as separate email and name strings,
 * with settable fields for provider, id, source and handling state.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using System;

namespace SolvaTra.Common.Context.Events
{
    public class SocialConnectionFoundEventArgs : SolvaTraContextEventArgs
    {
        public SocialConnectionFoundEventArgs() : base() { }
        public SocialConnectionFoundEventArgs(Guid guid) : base(guid) { }
        public string ProviderName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactName { get; set; }
        public Contact Sender { 
            get
            {
                // Builds a new Contact on each read, so changes made to the returned object don't
                // reach ContactEmail or ContactName.
                return new Contact(this.ContactEmail, this.ContactName);
            }
            set
            {
                if (value != null)
                {
                    this.ContactEmail = value.Email;
                    this.ContactName = value.DisplayName;
                }
                else
                {
                    // Assigning null clears both strings instead of failing.
                    this.ContactName = null;
                    this.ContactEmail = null;
                }
            }
        }
        public string SocialId { get; set; }
        public bool Handled { get; set; }
        public SocialConnectionSource ConnectionSource { get; set; }
        public Guid OSID { get; set; }

        protected override string GetArgsString()
        {
            return string.Format("Provider: {0}, Connection: {1}", this.ProviderName, this.ConnectionSource);
        }
    }
}
