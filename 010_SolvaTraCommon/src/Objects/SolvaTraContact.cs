/*
 * Models the people a provider knows and what they do on files: contacts with their e-mail
 * addresses and groups, collaborators that pair a contact with a permission, and comments written
 * by a contact. A collaborator carries a Status that starts as unchanged. Its identity test
 * compares contacts by id, or else by first e-mail address, so two collaborator objects fetched
 * separately can be matched to the same person.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A person known to a provider (contact, author, editor, subscriber).
    /// </summary>
    [Serializable]
    public class SolvaTraContact : ISolvaTraObject
    {
        public SolvaTraContact()
        {
            // Both lists start empty, so ToString and IsSameContact can read Emails.Count without
            // a null check as long as no caller sets the lists to null.
            this.Emails = new List<SolvaTraEmail>();
            this.GroupMembership = new List<SolvaTraContactsGroup>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Url { get; set; }
        public DateTime Updated { get; set; }
        public bool Deleted { get; set; }
        public List<SolvaTraEmail> Emails { get; set; }
        public List<SolvaTraContactsGroup> GroupMembership { get; set; }
        public virtual Image Avatar { get; set; }

        public override string ToString()
        {
            // Example: no name and the addresses a@x and b@x give a@x. No name and no addresses
            // give the Name as it is, null or empty.
            return string.IsNullOrEmpty(this.Name) && this.Emails.Count > 0 ? this.Emails[0].Address : this.Name;
        }
    }

    /// <summary>
    /// One e-mail address of a contact.
    /// </summary>
    [Serializable]
    public class SolvaTraEmail
    {
        public SolvaTraEmail()
        {
        }

        public SolvaTraEmail(string address, SolvaTraEmailTypes type)
        {
            this.Address = address;
            this.SolvaTraEmailType = type;
        }

        public string Address { get; set; }
        public SolvaTraEmailTypes SolvaTraEmailType { get; set; }

        public override string ToString()
        {
            return this.Address;
        }
    }

    /// <summary>
    /// A contacts group with its members.
    /// </summary>
    [Serializable]
    public class SolvaTraContactsGroup
    {
        public SolvaTraContactsGroup()
        {
            // The parameterised constructor chains here, so every group starts with an empty
            // member list.
            this.Memebers = new List<SolvaTraContact>();
        }

        public SolvaTraContactsGroup(string title, DateTime updated, string id, bool deleted)
            : this()
        {
            this.Title = title;
            this.Updated = updated;
            this.Id = id;
            this.Deleted = deleted;
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public DateTime Updated { get; set; }
        public bool Deleted { get; set; }
        public List<SolvaTraContact> Memebers { get; set; }

        public override string ToString()
        {
            return this.Title;
        }
    }

    /// <summary>
    /// A contact with its permission on a file; Status tells how it changed.
    /// </summary>
    public class SolvaTraCollaborator : ISolvaTraObject
    {
        public SolvaTraCollaborator(SolvaTraContact contact, SolvaTraPremissions permissions)
        {
            this.Contact = contact;
            this.Permissions = permissions;
            // A new collaborator counts as unchanged until a comparison sets Added, Modified or
            // Deleted.
            this.Status = DataStatusChange.NoChange;
        }

        public SolvaTraContact Contact { get; set; }
        public SolvaTraPremissions Permissions { get; set; }
        public DataStatusChange Status { get; set; }

        /// <summary>
        /// True when both stand for the same person (same id, else same first e-mail address).
        /// </summary>
        public bool IsSameContact(SolvaTraCollaborator other)
        {
            if (other == null || other.Contact == null || this.Contact == null)
            {
                return false;
            }

            // An id on either side decides on its own. For example, the ids "7" and null compare
            // unequal even when the addresses match. Addresses are used only when both ids are
            // null or empty.
            if (!string.IsNullOrEmpty(this.Contact.Id) || !string.IsNullOrEmpty(other.Contact.Id))
            {
                return this.Contact.Id == other.Contact.Id;
            }

            // Only the first address of each contact counts, compared ignoring case. A contact
            // without addresses never matches here.
            return this.Contact.Emails.Count > 0 && other.Contact.Emails.Count > 0
                && string.Equals(this.Contact.Emails[0].Address, other.Contact.Emails[0].Address, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // Uses the contact's own ToString, so it shows the name, or the first address when the
            // name is empty.
            return string.Format("{0} ({1})", this.Contact, this.Permissions);
        }
    }

    /// <summary>
    /// A comment on a file and the user who wrote it.
    /// </summary>
    public class SolvaTraComment : ISolvaTraObject
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
        public SolvaTraContact User { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
