using System;

namespace SolvaTra.Common.FolderSync.Entries
{
    /// <summary>
    /// Where an entry of a synced folder stands against its cloud copy.
    /// </summary>
    public enum SyncStatus
    {
        None,
        Synced,
        Pending
    }

    /// <summary>
    /// One entry of a synced folder: its local key and path and the id of its cloud copy.
    /// Entries are equal when all of these are; the hash comes from the key alone.
    /// </summary>
    public abstract class FolderSyncEntry : IEquatable<FolderSyncEntry>, ICloneable
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string CloudId { get; set; }
        public string RelativePath { get; set; }
        public string CloudParentId { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public DateTime LocalCreationTime { get; set; }

        public bool Equals(FolderSyncEntry other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return ReferenceEquals(this, other)
                || (GetType() == other.GetType() && Key == other.Key && Name == other.Name && CloudId == other.CloudId
                    && RelativePath == other.RelativePath && CloudParentId == other.CloudParentId
                    && SyncStatus == other.SyncStatus && LocalCreationTime == other.LocalCreationTime);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FolderSyncEntry);
        }

        public override int GetHashCode()
        {
            return Key == null ? 0 : Key.GetHashCode();
        }

        public abstract object Clone();

        public override string ToString()
        {
            return string.Format("{0} ({1}, cloud {2})", RelativePath ?? Name, Key, CloudId);
        }
    }
}
