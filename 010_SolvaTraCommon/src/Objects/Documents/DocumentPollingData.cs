/*
 * Keeps four separate change times for a document (version, metadata, comments and online
 * collaborators), so each kind of change can be tracked on its own.
 */
using System;

namespace SolvaTra.Common.Objects.Documents
{
    public class DocumentPollingData
    {
        public DateTime LastVersionChanged { get; set; }
        public DateTime LastMetadataChanged { get; set; }
        public DateTime LastCommentsChanged { get; set; }
        public DateTime LastOnlineCollaboratorsChanged { get; set; }
        
    }
}
