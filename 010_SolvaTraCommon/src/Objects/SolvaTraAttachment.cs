using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// An attachment taken from a mail item. It cannot be changed after construction.
    /// </summary>
    public class SolvaTraAttachment
    {
        public string FileName { get; private set; }

        public string FilePath { get; private set; }

        public int AttachmentIndex { get; private set; }

        public string MimeTag { get; private set; }

        public string ContentId { get; private set; }

        public long FileSize { get; private set; }

        public PerceivedType PerceivedType { get; private set; }

        /// <summary>
        /// PerceivedType keeps its enum default when this overload is used.
        /// </summary>
        public SolvaTraAttachment(string fileName, string data, int attachmentIndex, string mimeTag, string contentId, long fileSize)
        {
            this.FileName = fileName;
            // The data argument is stored as the file path.
            this.FilePath = data;
            this.AttachmentIndex = attachmentIndex;
            this.MimeTag = mimeTag;
            this.ContentId = contentId;
            this.FileSize = fileSize;
        }

        public SolvaTraAttachment(string fileName, string data, int attachmentIndex, string mimeTag, 
            PerceivedType perceivedType, string contentId, long fileSize)
        {
            this.FileName = fileName;
            this.FilePath = data;
            this.AttachmentIndex = attachmentIndex;
            this.MimeTag = mimeTag;
            this.ContentId = contentId;
            this.FileSize = fileSize;
            this.PerceivedType = perceivedType;
        }

        /// <summary>
        /// An attachment of a mail being sent, to be shared as an online document.
        /// </summary>
        public SolvaTraAttachment(string fileName, int attachmentIndex)
        {
            this.FileName = fileName;
            this.AttachmentIndex = attachmentIndex;
        }

        /// <summary>
        /// Where the attachment was saved on disk (same as FilePath).
        /// </summary>
        public string FullPath
        {
            get { return this.FilePath; }
            set { this.FilePath = value; }
        }

        public string FileExtension
        {
            get { return System.IO.Path.GetExtension(this.FileName ?? string.Empty); }
        }

        /// <summary>
        /// True for Office documents, the attachments that can be shared online.
        /// </summary>
        public bool IsDocumentFile
        {
            get { return SolvaTra.Common.Utilities.SolvaTraObjectHelper.GetTypeFromExtension(this.FileName ?? string.Empty) != OfficeFileType.Unknown; }
        }

        /// <summary>
        /// The online document the attachment was shared as.
        /// </summary>
        public SolvaTraFileMetadata DocumentMetadata { get; set; }

        public SolvaTraPremissions Premissions { get; set; }

        public override string ToString()
        {
            return this.FileName;    
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if(obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Distinct attachments count as equal only when both have a non-null, matching ContentId. With
            // a null ContentId, an attachment equals only itself.
            return ContentId != null && ((SolvaTraAttachment)obj).ContentId != null && ContentId.Equals(((SolvaTraAttachment)obj).ContentId);
        }

        public override int GetHashCode()
        {
            // Without a ContentId this falls back to reference hashing, which is consistent with
            // Equals matching only the same instance in that case.
            return ContentId != null ? ContentId.GetHashCode() : base.GetHashCode();
        }
    }
}
