using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// One stored version of a file: its id, who made it and when.
    /// </summary>
    public class SolvaTraVersionInfo
    {
        public SolvaTraVersionInfo(string versionUniqueId, SolvaTraContact author, DateTime modificationDate)
        {
            VersionUniqueId = versionUniqueId;
            Author = author;
            ModificationDate = modificationDate;
        }

        public string VersionUniqueId { get; private set; }
        public SolvaTraContact Author { get; private set; }
        public DateTime ModificationDate { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", VersionUniqueId, Author, ModificationDate);
        }
    }
}
