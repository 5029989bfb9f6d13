/*
 * A snapshot of one document update: its id, file name, version and binary ids, current
 * collaborators, three last-change times and who last modified it. The constructor sets every
 * value. Afterwards only VersionNumber, CurrentCollaborators and WasUploadedByEapi have public
 * setters; the rest are read-only or privately set. Only the collaborators argument is checked for
 * null.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Documents
{
    public sealed class DocumentUpdateData
    {
        private readonly int _documentId;
        private readonly string _fileName;
        private int _versionNumber;
        private readonly int _binaryId;
        /// <summary>
        /// Not readonly, because CurrentCollaborators can replace the array after construction.
        /// </summary>
        private long[] _collaborators;
        /// <summary>
        /// Each of the three timestamps is nullable, so a kind of change can have no time at all.
        /// </summary>
        private readonly DateTime? _lastDocumentUpdate;
        private readonly DateTime? _lastCommentsUpdate;
        private readonly DateTime? _lastInlineCommentsUpdate;

        public DocumentUpdateData(int documentId, string fileName, int versionNumber, int binaryId, long[] collaborators,
            DateTime? lastDocumentUpdate, DateTime? lastCommentsUpdate, DateTime? lastInlineCommentsUpdate, bool wasUploadedInEapis, 
            int lastModifiedByUserId, string lastModifiedByUserDisplayName)
        {
            // Only collaborators is checked; a null fileName or null timestamps are accepted.
            ArgChecker.AssertArgNotNull(collaborators, "collaborators");
            
            _documentId = documentId;
            _fileName = fileName;
            _versionNumber = versionNumber;
            // The caller's array reference is stored, so later changes to that array show through
            // CurrentCollaborators.
            _collaborators = collaborators;
            _lastDocumentUpdate = lastDocumentUpdate;
            _lastCommentsUpdate = lastCommentsUpdate;
            _lastInlineCommentsUpdate = lastInlineCommentsUpdate;
            this._binaryId = binaryId;
            this.WasUploadedByEapi = wasUploadedInEapis;
            this.LastModifiedByUserId = lastModifiedByUserId;
            this.LastModifiedByUserDisplayName = lastModifiedByUserDisplayName;
        }

        public int LastModifiedByUserId { get; private set; }

        public string LastModifiedByUserDisplayName { get; private set; }

        public int DocumentId
        {
            get { return _documentId; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public int VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }

        public int BinaryId
        {
            get { return _binaryId; }
        }

        public bool WasUploadedByEapi { get; set; }

        public long[] CurrentCollaborators
        {
            get { return _collaborators; }
            set { _collaborators = value; }
        }

        public DateTime? LastDocumentUpdate
        {
            get { return _lastDocumentUpdate; }
        }

        public DateTime? LastCommentsUpdate
        {
            get { return _lastCommentsUpdate; }
        }

        public DateTime? LastInlineCommentsUpdate
        {
            get { return _lastInlineCommentsUpdate; }
        }

        public override string ToString()
        {
            // Placeholders follow the argument order except the file name, which is passed last as
            // {7} but shown second. {2} is the binary id, printed in parentheses after the
            // version, e.g. 'Version: 3(1042)'.
            return string.Format("Id: {0}, Name: {7},  Version: {1}({2}), Collaborators: {3}, DocUpdate: {4}, CommentsUpdate: {5}, InlineCommentsUpdate: {6}",
                _documentId, 
                _versionNumber,
                _binaryId,
                _collaborators,
                _lastDocumentUpdate,
                _lastCommentsUpdate,
                _lastInlineCommentsUpdate,
                _fileName);
        }
    }
}
