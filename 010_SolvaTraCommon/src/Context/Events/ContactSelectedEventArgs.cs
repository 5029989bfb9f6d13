/*
 * Cancelable event arguments for a contact selected in an explorer window, identified by the
 * SenderExplorerId pointer. ContactName and ContactEmail are read through Contact and are null
 * when no contact is set. IsCurrentOperation lets a handler check whether this selection's Guid is
 * still the one the context holds for that explorer. Callers can use that to drop results that
 * arrive for an older selection.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaTra.Common.Context.Events
{
    public sealed class ContactSelectedEventArgs : SolvaTraCancelableContextEventArgs
    {
        public string ContactName
        {
            get
            {
                return (this.Contact == null) ? null : this.Contact.DisplayName;
            }
        }

        public string ContactEmail
        {
            get
            {
                return (this.Contact == null) ? null : this.Contact.Email;
            }
        }

        public Contact Contact { get; set; }

        public List<Contact> AdditionalContacts { get; set; }

        public bool FeedsRequired { get; set; }

        public bool ForceReselect { get; set; }


        /// <summary>
        /// Use this constructor to pass the IntPtr of the explorer sending this notification
        /// </summary>
        /// <param name="senderExplorerId">IntPtr for the explorer sending this notification</param>
        /// <param name="guid">GUID identifying this operation</param>
        public ContactSelectedEventArgs(IntPtr senderExplorerId, Guid guid) : base(guid)
        {
            // Contact, AdditionalContacts and the flags stay at their defaults, so ContactName and
            // ContactEmail return null.
            this.SenderExplorerId = senderExplorerId;
        }

        /// <summary>
        /// Uses the base parameterless constructor, so the Guid comes from the base class rather
        /// than from the caller.
        /// </summary>
        public ContactSelectedEventArgs(string contactName, string contactEmail, List<Contact> additionalContacts, bool feedsRequired, IntPtr senderExplorerId, bool forceReselect = false)
        {
            this.SenderExplorerId = senderExplorerId;
            this.AdditionalContacts = additionalContacts;
            // Contact takes the email first and the name second, the reverse of this constructor's
            // parameter order.
            this.Contact = new Contact(contactEmail, contactName);
            this.FeedsRequired = feedsRequired;
            this.ForceReselect = forceReselect;
        }

        public ContactSelectedEventArgs(string contactName, string contactEmail, List<Contact> additionalContacts, bool feedsRequired, IntPtr senderExplorerId, Guid guid, bool forceReselect = false)
            : base(guid)
        {
            this.Contact = new Contact(contactEmail, contactName);
            this.AdditionalContacts = additionalContacts;
            this.SenderExplorerId = senderExplorerId;
            this.FeedsRequired = feedsRequired;
            this.ForceReselect = forceReselect;
        }

        public bool IsCurrentOperation()
        {
            // True only while the context's contact-change guid for SenderExplorerId equals this
            // Guid.
            return SolvaTraContext.Context.GetContactChangeGuid(SenderExplorerId) == this.Guid;
        }

        protected override string GetArgsString()
        {
            // The recipient count is 0 when AdditionalContacts is null.
            return string.Format("Contact: {0} Recepients: {1}", Contact, AdditionalContacts == null ? 0 : AdditionalContacts.Count);
        }
    }
}
