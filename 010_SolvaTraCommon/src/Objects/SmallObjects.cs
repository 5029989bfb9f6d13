using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A tag of a Jive document.
    /// </summary>
    [Serializable]
    public class JiveTag
    {
        public JiveTag(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// A tag shown in a side-bar tags section.
    /// </summary>
    public class SolvaTraTag
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// A task of a tasks provider, in a folder.
    /// </summary>
    public class SolvaTraTask
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsCompleted { get; set; }
        public SolvaTraFolder Folder { get; set; }

        public override string ToString()
        {
            return this.Title;
        }
    }

    /// <summary>
    /// Where a Jive activity stream comes from.
    /// </summary>
    public enum StreamSource
    {
        Inbox,
        Actions,
        Custom,
        Connections
    }

    /// <summary>
    /// How a social connection with a contact was found.
    /// </summary>
    public enum SocialConnectionSource
    {
        Unknown,
        Email,
        Search,
        Cache
    }

    /// <summary>
    /// A person as a social provider finds him by e-mail: address and display name.
    /// </summary>
    [Serializable]
    public class Contact
    {
        public Contact(string email, string displayName)
        {
            this.Email = email;
            this.DisplayName = displayName;
        }

        public string Email { get; private set; }
        public string DisplayName { get; private set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.DisplayName) ? this.Email : string.Format("{0} <{1}>", this.DisplayName, this.Email);
        }
    }
}
