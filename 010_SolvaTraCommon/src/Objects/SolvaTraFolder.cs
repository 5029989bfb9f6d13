using System.Collections;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A folder of a provider, with its sub folders and files as far as they were loaded.
    /// </summary>
    public class SolvaTraFolder : ISolvaTraNodeObject
    {
        public SolvaTraFolder(ISolvaTraServiceProvider provider)
        {
            this.ServiceProvider = provider;
            this.Folders = new List<SolvaTraFolder>();
            this.Files = new List<SolvaTraFileMetadata>();
            this.Attributes = new Hashtable();
        }

        public SolvaTraFolder(string uniqueId, ISolvaTraServiceProvider provider)
            : this(provider)
        {
            this.UniqueId = uniqueId;
        }

        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string WorkspaceId { get; set; }
        public bool IsRoot { get; set; }
        public string Path { get; set; }
        public string Uri { get; set; }
        public string WorkspaceUri { get; set; }
        // The Google Docs provider (014) names the unique id and the name differently in its parts.
        public string SolvaTraId { get { return this.UniqueId; } set { this.UniqueId = value; } }
        public string ServerUniqueId { get { return this.UniqueId; } set { this.UniqueId = value; } }
        public string DirName { get; set; }
        public string FolderName { get { return this.Name; } set { this.Name = value; } }
        public bool isFolderConstructed;
        public object syncRoot { get; set; }
        public string relativePath { get; set; }
        public List<SolvaTraFolder> Folders { get; set; }
        public List<SolvaTraFileMetadata> Files { get; set; }
        public Hashtable Attributes { get; set; }
        public ISolvaTraServiceProvider ServiceProvider { get; private set; }

        public object getAttribute(object key)
        {
            return this.Attributes == null ? null : this.Attributes[key];
        }

        /// <summary>
        /// Folders are the same when they have the same id in the same provider.
        /// </summary>
        public bool Equals(SolvaTraFolder other)
        {
            return other != null && other.UniqueId == this.UniqueId && other.ServiceProvider == this.ServiceProvider;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SolvaTraFolder);
        }

        public override int GetHashCode()
        {
            return this.UniqueId == null ? 0 : this.UniqueId.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
