using System;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Util;

namespace SolvaTra.Common.Objects
{
    /// <summary>Represents a message within a Discussion Thread.</summary>
    /// <remarks>
    /// A reply within a Discussion board. Each reply can have a parent 
    /// within the Thread.
    /// </remarks>
    [Serializable]
    public class SolvaTraDiscussionMessage : SolvaTraPostItem
    {
        /// <summary>
        /// Cached thread; dropped by ThreadId when the id no longer matches, and fetched again by
        /// Thread on next read.
        /// </summary>
        private SolvaTraDiscussionThread _thread;
        private string _threadId;
        private SolvaTraPostItem _parentMessage;
        private string _parentMessageId;
        /// <summary>
        /// Null means not yet loaded, so the next read of Images asks the discussion provider; an
        /// empty dictionary is kept and not fetched again.
        /// </summary>
        private IDictionary<string, byte[]> _images;
        private IDictionary<string, byte[]> _attachments;
        private SolvaTraContact _creatingUser;

        /// <summary>Construct a new SolvaTraDiscussionMessage</summary>
        public SolvaTraDiscussionMessage()
        {
        }

        /// <summary>Construct a new SolvaTraDiscussionMessage</summary>
        /// <param name="provider">The SolvaTra service Provider</param>
        public SolvaTraDiscussionMessage(ISolvaTraServiceProvider provider)
        {
            // Provider stays null with the parameterless constructor, so lazy loads of Folder,
            // Parent, Thread, Images or Attachments would then throw.
            Provider = provider;
        }
        /// <value>The SolvaTra service provider</value>
        [System.Xml.Serialization.XmlIgnore()]
        public ISolvaTraServiceProvider Provider { get; set; }

        /// <value>The SolvaTra discussion provider</value>
        [System.Xml.Serialization.XmlIgnore()]
        protected ISolvaTraDiscussionProvider DiscussionProvider { get { return Provider.GetDiscussionProvider(); } }

		/// <value>The Folder that the message is stored in</value>
        [System.Xml.Serialization.XmlIgnore()]

        public override SolvaTraFolder Folder
        {
            // Property accessor
            get {
                // No folder id means no folder, without calling the provider; every other read
                // goes to the provider and is not cached.
                if (string.IsNullOrEmpty(FolderId)) { return null; }
                return Provider.GetFolderMetadata(FolderId);
            }
            // Property accessor
            set
            {
                // Assigning null leaves FolderId unchanged, so the folder link cannot be cleared
                // through this property.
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

        /// <value>User who created the message</value>
        [System.Xml.Serialization.XmlIgnore()]

        public override SolvaTraContact CreatingUser
        {
            // Property accessor
            get
            {
                return _creatingUser;
            }
            // Property accessor
            set
            {
                _creatingUser = value;
                // A null user clears the object but keeps CreatingUserId, so the id still survives
                // serialization.
                if (value != null)
                {
                    CreatingUserId = value.Id;
                }
            }
        }

        // CreatingUserId Field
        private string _creatingUserId;
        /// <value>Id of the user who created the message</value>
        public string CreatingUserId { get { return _creatingUserId; } set { _creatingUserId = value; } }

        /// <value>Id of the message that this message is a reply to.</value>
        public string ParentMessageId
        {
            // Property accessor
            get
            {
                return _parentMessageId;
            }
            // Property accessor
            set
            {
                // An empty id drops the cached parent even if it was null already; a different id
                // drops it so Parent reloads from the new id.
                if (value == "" || (_parentMessage != null && _parentMessage.Id != value))
                {
                    _parentMessage = null;
                }
                _parentMessageId = value;
            }
        }

        /// <value>Message that this message is a reply to.</value>
        [System.Xml.Serialization.XmlIgnore()]
        public override SolvaTraPostItem Parent
        {
            // Property accessor
            get
            {
                if (_parentMessage == null)
                {
                    // An empty id or the all-zero Guid text both mean "no parent" and return null
                    // without asking the provider; a null result from the provider is not cached
                    // and will be requested again.
                    if (string.IsNullOrEmpty(_parentMessageId) || _parentMessageId == "{00000000-0000-0000-0000-000000000000}")
                    {
                        return null;
                    }
                    _parentMessage = DiscussionProvider.GetDiscussionMessage(_parentMessageId);
                }
                return _parentMessage;
            }
            // Property accessor
            set
            {
                // A null parent clears the cached object but keeps the old id, so the next read of
                // Parent fetches it again.
                if (value != null)
                {
                    _parentMessageId = value.Id;
                }
                _parentMessage = value;
            }
        }

        /// <value>Id of the associated Discussion Thread</value>
        public string ThreadId
        {
            // Property accessor
            get
            {
                return _threadId;
            }
            // Property accessor
            set
            {
                // Setting the same id keeps the cached thread; only a different id forces a
                // reload.
                if (_thread != null && _thread.Id != value)
                {
                    _thread = null;
                }
                _threadId = value;
            }
        }

        /// <value>Associated Discussion Thread</value>
        [System.Xml.Serialization.XmlIgnore()]
        public SolvaTraDiscussionThread Thread
        {
            // Property accessor
            get
            {
                if (_thread == null)
                {
                    // Same rule as Parent: empty or all-zero id yields null with no provider call.
                    if (string.IsNullOrEmpty(_threadId) || _threadId == "{00000000-0000-0000-0000-000000000000}")
                    {
                        return null;
                    }
                    _thread = DiscussionProvider.GetDiscussionThread(_threadId);
                }
                return _thread;
            }
            // Property accessor
            set
            {
                // A null thread keeps ThreadId, so Thread reloads from that id on the next read.
                if (value != null)
                {
                    _threadId = value.Id;
                }
                _thread = value;
            }
        }

        /// <value>Dictionary with Image names and content</value>
        [System.Xml.Serialization.XmlIgnore()]
        public override IDictionary<string, byte[]> Images {
            // Property accessor
            get
            {
                if (_images == null)
                {
                    // Fetched by this message's Id; the result is kept until replaced through the
                    // setter.
                    _images = DiscussionProvider.GetDiscussionMessageImages(Id);
                }
                return _images;
            }
            // Property accessor
            set
            {
                _images = value;
            }
        }

		/// <value>Dictionary with Attachment names and content</value>
        [System.Xml.Serialization.XmlIgnore()]
        public override IDictionary<string, byte[]> Attachments {
            // Property accessor
            get
            {
                if (_attachments == null)
                {
                    // Loaded once per instance like Images; assign null to force a fresh fetch.
                    _attachments = DiscussionProvider.GetDiscussionMessageAttachments(Id);
                }
                return _attachments;
            }
            // Property accessor
            set
            {
                _attachments = value;
            }
        }
    }
}
