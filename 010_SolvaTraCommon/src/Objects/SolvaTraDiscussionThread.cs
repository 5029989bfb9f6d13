using System;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Util;

namespace SolvaTra.Common.Objects
{
    /// <summary>Represents a Discussion Thread; a set of messages grouped together</summary>
    [Serializable]
    public class SolvaTraDiscussionThread : SolvaTraPostItem
    {
        /// <summary>
        /// Cached root message; RootMessageId always clears it, even when the same id is set again.
        /// </summary>
        private SolvaTraDiscussionMessage _rootMessage;
        private string _rootMessageId;

        /// <summary>Construct a new SolvaTraDiscussionThread</summary>
        public SolvaTraDiscussionThread()
        {
        }

        /// <summary>Construct a new SolvaTraDiscussionThread</summary>
        /// <param name="provider">The SolvaTra service Provider</param>
        public SolvaTraDiscussionThread(ISolvaTraServiceProvider provider)
        {
            // Without a provider, RootMessage and Folder reads that need the service would throw.
            Provider = provider;
        }
        /// <value>The SolvaTra discussion provider</value>
        [System.Xml.Serialization.XmlIgnore()]
        public ISolvaTraDiscussionProvider DiscussionProvider { get { return Provider.GetDiscussionProvider(); } }

        /// <value>The SolvaTra service provider</value>
        [System.Xml.Serialization.XmlIgnore()]
        public ISolvaTraServiceProvider Provider { get; set; }

		/// <value>The Folder that the message is stored in</value>
        [System.Xml.Serialization.XmlIgnore()]

        public override SolvaTraFolder Folder
        {
            // Property accessor
            get {
                // Not cached: each read with a folder id calls the provider again.
                if (string.IsNullOrEmpty(FolderId)) { return null; }
                return Provider.GetFolderMetadata(FolderId);
            }
            // Property accessor
            set
            {
                // Null is ignored, so FolderId keeps its previous value.
                if (value != null)
                {
                    FolderId = value.UniqueId;
                }
            }
        }

        // FolderId Field
        private string _folderId;
        /// <value>Id of the Folder that the message is stored in</value>
        public string FolderId { get { return _folderId; } set { _folderId = value; } }

        /// <value>Id of the root DiscussionMessage</value>
        public string RootMessageId {
            // Property accessor
            get
            {
                return _rootMessageId;
            }
            // Property accessor
            set
            {
                _rootMessageId = value;
                // Cleared unconditionally, so setting any id, even the current one, causes a
                // reload on next read.
                _rootMessage = null;
            }
        }

        /// <value>Root DiscussionMessage</value>
        [System.Xml.Serialization.XmlIgnore()]
        public virtual SolvaTraDiscussionMessage RootMessage
        {
            // Property accessor
            get
            {
                if (_rootMessage == null)
                {
                    // Empty or all-zero id means the thread has no root message yet; null is
                    // returned without a provider call.
                    if (string.IsNullOrEmpty(_rootMessageId) || _rootMessageId == "{00000000-0000-0000-0000-000000000000}")
                    {
                        return null;
                    }
                    _rootMessage = DiscussionProvider.GetDiscussionMessage(_rootMessageId);
                }
                return _rootMessage;
            }
            // Property accessor
            set
            {
                // A null value clears the cache but leaves RootMessageId, so RootMessage fetches
                // it again from the service.
                if (value != null)
                {
                    _rootMessageId = value.Id;
                }
                _rootMessage = value;
            }
        }
    }
}
