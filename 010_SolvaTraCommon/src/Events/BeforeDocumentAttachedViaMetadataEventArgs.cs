using SolvaTra.Common.Core;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Events
{
    /// <summary>
    /// Event args used with the event that is fired before a document is attached via metadata
    /// </summary>
    public class BeforeDocumentAttachedViaMetadataEventArgs : DocumentStateCancelEventArgs
    {
        /// <summary>
        /// The base class checks only the state, so this file is stored as given and may be null.
        /// </summary>
        public SolvaTraFileMetadata File { get; private set; }

        public BeforeDocumentAttachedViaMetadataEventArgs(
            DocumentState state,
            SolvaTraFileMetadata file)
            : base(state)
        {
            // Handlers can read this file's metadata before setting Cancel to block the attach.
            File = file;
        }
    }
}
