using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// The metadata of one online file, bound to the provider that owns it.
    /// </summary>
    public class SolvaTraFileMetadata : ISolvaTraNodeObject
    {
        // Collaborators as last taken by UpdateMetadata; GetCollaboratorsChangeList compares with them.
        private List<SolvaTraCollaborator> knownCollaborators = new List<SolvaTraCollaborator>();

        public SolvaTraFileMetadata()
        {
            this.Attributes = new Hashtable();
            this.Collaborators = new List<SolvaTraCollaborator>();
            this.Authors = new List<SolvaTraContact>();
        }

        public SolvaTraFileMetadata(ISolvaTraServiceProvider provider)
            : this()
        {
            this.Provider = provider;
        }

        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string UpdateToken { get; set; }
        public string Uri { get; set; }
        // The Google Docs provider (014) names the address Url; the cache and the other providers Uri.
        public string Url { get { return this.Uri; } set { this.Uri = value; } }
        public string AlternateUrl { get; set; }

        /// <summary>
        /// The path of the local copy kept by the offline cache.
        /// </summary>
        public string OfflineUri { get; set; }
        public string Path { get; set; }
        public OfficeFileType FileType { get; set; }
        public DateTime UpdatedTime { get; set; }
        public DateTime LastModified { get; set; }
        public bool IsConverted { get; set; }
        public Hashtable Attributes { get; set; }
        public SolvaTraFolder Parent { get; set; }
        public string ParentId { get; set; }
        public List<SolvaTraContact> Authors { get; set; }
        public List<SolvaTraCollaborator> Collaborators { get; set; }
        public object syncRoot { get; set; }
        public string relativePath { get; set; }

        public ISolvaTraServiceProvider Provider { get; private set; }

        public ISolvaTraServiceProvider ServiceProvider
        {
            get { return this.Provider; }
        }

        /// <summary>
        /// The file id made unique across providers (the key of the offline cache).
        /// </summary>
        public string UniqueIdWithProviderId
        {
            get { return this.Provider == null ? this.UniqueId : this.Provider.UniqueId + "_" + this.UniqueId; }
        }

        /// <summary>
        /// The file name extension (with the dot), from the name or else the local copy.
        /// </summary>
        public string Extension
        {
            get
            {
                string ext = System.IO.Path.GetExtension(this.Name ?? string.Empty);
                return string.IsNullOrEmpty(ext) && this.OfflineUri != null ? System.IO.Path.GetExtension(this.OfflineUri) : ext;
            }
        }

        public object getAttribute(object key)
        {
            return this.Attributes == null ? null : this.Attributes[key];
        }

        public void SetProvider(ISolvaTraServiceProvider provider)
        {
            this.Provider = provider;
        }

        /// <summary>
        /// Binds the metadata to the provider and takes its collaborators as the known ones.
        /// </summary>
        public void UpdateMetadata(ISolvaTraServiceProvider provider)
        {
            this.Provider = provider;
            this.knownCollaborators = new List<SolvaTraCollaborator>(this.Collaborators ?? new List<SolvaTraCollaborator>());
        }

        /// <summary>
        /// The collaborators added, changed or removed since UpdateMetadata, each with its Status.
        /// </summary>
        public List<SolvaTraCollaborator> GetCollaboratorsChangeList()
        {
            var changes = new List<SolvaTraCollaborator>();
            var current = this.Collaborators ?? new List<SolvaTraCollaborator>();
            foreach (var collaborator in current)
            {
                var old = this.knownCollaborators.FirstOrDefault(c => c.IsSameContact(collaborator));
                if (old == null)
                {
                    collaborator.Status = DataStatusChange.Added;
                    changes.Add(collaborator);
                }
                else if (old.Permissions != collaborator.Permissions)
                {
                    collaborator.Status = DataStatusChange.Modified;
                    changes.Add(collaborator);
                }
            }

            foreach (var old in this.knownCollaborators)
            {
                if (!current.Any(c => c.IsSameContact(old)))
                {
                    old.Status = DataStatusChange.Deleted;
                    changes.Add(old);
                }
            }

            return changes;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.UniqueId);
        }
    }
}
