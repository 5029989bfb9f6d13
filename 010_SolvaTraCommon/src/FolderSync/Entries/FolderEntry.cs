/*
 * Represents a folder in folder sync, adding only type-specific equality and cloning on top of the
 * inherited entry data.
 */
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.FolderSync.Entries
{

  public class FolderEntry: FolderSyncEntry
  {
    #region IEquatable<FolderEntry>

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(FolderEntry other)
    {
      // The class declares no fields of its own, so two folder entries are equal exactly when the
      // base entry data matches.
      return base.Equals(other);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      // Any other type becomes null here, leaving the typed overload and base to decide.
      return Equals(obj as FolderEntry);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      // Reusing the base hash keeps it consistent with the equality above.
      return base.GetHashCode();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(FolderEntry left, FolderEntry right)
    {
      // Static object.Equals treats two nulls as equal and one null as unequal, then calls the
      // overridden Equals.
      return Equals(left, right);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(FolderEntry left, FolderEntry right)
    {
      return !Equals(left, right);
    }

    #endregion IEquatable<FolderEntry>

    #region ICloneable<FolderEntry>

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override object Clone()
    {
      // Properties not listed here keep their defaults in the copy.
      var clone = new FolderEntry
                  {
                      Key = Key,
                      Name = Name,
                      CloudId = CloudId,
                      RelativePath = RelativePath,
                      CloudParentId = CloudParentId,
                      SyncStatus = SyncStatus,
                      LocalCreationTime = LocalCreationTime
                  };
      return clone;
    }
    #endregion ICloneable<FolderEntry>
  }
}
