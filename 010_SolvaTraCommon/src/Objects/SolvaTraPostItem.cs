using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A post (discussion thread or message): its folder, author, parent and the images and
    /// attachments it carries. Subclasses load the linked objects lazily from their provider.
    /// </summary>
    [Serializable]
    public class SolvaTraPostItem
    {
        public string Id { get; set; }

        [XmlIgnore]
        public virtual SolvaTraFolder Folder { get; set; }

        [XmlIgnore]
        public virtual SolvaTraContact CreatingUser { get; set; }

        [XmlIgnore]
        public virtual SolvaTraPostItem Parent { get; set; }

        [XmlIgnore]
        public virtual IDictionary<string, byte[]> Images { get; set; }

        [XmlIgnore]
        public virtual IDictionary<string, byte[]> Attachments { get; set; }

        public override string ToString()
        {
            return Id;
        }
    }
}
