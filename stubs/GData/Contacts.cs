// Stands in for the Google Contacts client (Google.GData.Contacts, Google.Contacts) and the GData
// extension elements it uses (Google.GData.Extensions): contacts and groups are entries of the
// local store (LocalStore.cs) under the contacts and groups feed addresses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    public class EMail
    {
        public string Address { get; set; }
        public string Rel { get; set; }
        public bool Home { get { return Rel != null && Rel.EndsWith("#home"); } }
        public bool Work { get { return Rel != null && Rel.EndsWith("#work"); } }
    }

    public class GroupMembership
    {
        public string HRef { get; set; }
    }
}

namespace Google.GData.Contacts
{
    using Google.GData.Extensions;

    public class ContactsService : Service
    {
        /// <summary>
        /// The application name is fixed here; the library's ContactsService takes it as a
        /// constructor argument.
        /// </summary>
        public ContactsService() : base("cp", "SolvaTra") { }
        internal override AtomEntry CreateEntry() { return new ContactEntry(); }
    }

    /// <summary>An entry with the contact parts (e-mail addresses, group memberships, deleted mark).</summary>
    public class ContactEntry : AtomEntry
    {
        public ContactEntry()
        {
            Emails = new List<EMail>();
            GroupMembership = new List<GroupMembership>();
        }

        public List<EMail> Emails { get; private set; }
        public List<GroupMembership> GroupMembership { get; private set; }
        public bool Deleted { get; set; }

        internal override void Read(XElement x)
        {
            base.Read(x);
            Emails.AddRange(x.Elements("email").Select(e => new EMail { Address = (string)e.Attribute("address"), Rel = (string)e.Attribute("rel") }));
            GroupMembership.AddRange(x.Elements("groupMembershipInfo").Select(g => new GroupMembership { HRef = (string)g.Attribute("href") }));
            Deleted = x.Element("deleted") != null;
        }

        internal override XElement Write()
        {
            XElement x = base.Write();
            x.Add(Emails.Select(e => new XElement("email", new XAttribute("address", e.Address ?? ""), e.Rel == null ? null : new XAttribute("rel", e.Rel))));
            x.Add(GroupMembership.Select(g => new XElement("groupMembershipInfo", new XAttribute("href", g.HRef ?? ""))));
            if (Deleted) x.Add(new XElement("deleted"));
            return x;
        }
    }

    public class ContactsQuery : FeedQuery
    {
        public ContactsQuery(string baseUri) : base(baseUri) { }

        public static string CreateContactsUri(string userEmail)
        {
            return "https://www.google.com/m8/feeds/contacts/" + userEmail + "/full";
        }

        public string Group { get; set; }
        public DateTime StartDate { get; set; }
        public bool ShowDeleted { get; set; }

        public override Uri Uri
        {
            get
            {
                var p = new List<string>();
                if (Group != null) p.Add("group=" + Uri.EscapeDataString(Group));
                if (StartDate != DateTime.MinValue) p.Add("updated-min=" + Uri.EscapeDataString(StartDate.ToUniversalTime().ToString("o")));
                if (ShowDeleted) p.Add("showdeleted=true");
                return p.Count == 0 ? base.Uri : new Uri(base.Uri.OriginalString + "?" + string.Join("&", p));
            }
            set { base.Uri = value; }
        }
    }

    public class GroupsQuery : ContactsQuery
    {
        public GroupsQuery(string baseUri) : base(baseUri) { }

        public static string CreateGroupsUri(string userEmail)
        {
            return "https://www.google.com/m8/feeds/groups/" + userEmail + "/full";
        }
    }
}

namespace Google.Contacts
{
    using Google.GData.Contacts;
    using Google.GData.Extensions;

    public class Contact : Entry
    {
        private ContactEntry ContactEntry { get { return (ContactEntry)AtomEntry; } }
        public List<EMail> Emails { get { return ContactEntry.Emails; } }
        public List<GroupMembership> GroupMembership { get { return ContactEntry.GroupMembership; } }
        public override bool Deleted { get { return ContactEntry.Deleted; } }
    }

    public class Group : Entry
    {
        /// <summary>
        /// Groups are read as ContactEntry here, so a group carries contact fields; the library
        /// reads them as GroupEntry.
        /// </summary>
        public override bool Deleted { get { return ((ContactEntry)AtomEntry).Deleted; } }
    }

    public class ContactsRequest : FeedRequest<ContactsService>
    {
        public ContactsRequest(RequestSettings settings) : base(settings) { }

        public Feed<Contact> GetContacts()
        {
            return Get<Contact>(new ContactsQuery(ContactsQuery.CreateContactsUri("default")));
        }

        public Feed<Group> GetGroups()
        {
            return Get<Group>(new GroupsQuery(GroupsQuery.CreateGroupsUri("default")));
        }
    }
}

namespace Google.GData.Extensions
{
    using System.Xml;
    using System.Xml.Linq;
    using Google.GData.Client;

    /// <summary>An extension element given as an XML node.</summary>
    public class XmlExtension : IExtensionElementFactory
    {
        public XmlExtension(XmlNode node) { Node = node; }

        internal XmlExtension(XElement element)
        {
            var doc = new XmlDocument();
            Node = doc.ReadNode(element.CreateReader());
        }

        public XmlNode Node { get; private set; }

        public XElement ToXElement() { return XElement.Parse(Node.OuterXml); }
    }
}
