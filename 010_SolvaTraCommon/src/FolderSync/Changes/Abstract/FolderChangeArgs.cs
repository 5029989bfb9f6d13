using System;
using SolvaTra.Common.FolderSync.Entries;

namespace SolvaTra.Common.FolderSync.Changes.Abstract
{
    /// <summary>
    /// The base of the arguments of a change made to a synced folder.
    /// </summary>
    public abstract class FolderChangeArgs : EventArgs
    {
    }

    /// <summary>
    /// Marks the deletion of a folder.
    /// </summary>
    public interface IDeleteChangeArgs
    {
    }

    /// <summary>
    /// A change that may be forced over a conflicting cloud state.
    /// </summary>
    public interface IForceChangeArgs
    {
        bool Force { get; set; }
    }

    /// <summary>
    /// A move of a folder under a new parent.
    /// </summary>
    public interface IMoveChangeArgs
    {
        FolderEntry NewParent { get; set; }
    }

    /// <summary>
    /// A rename of a folder.
    /// </summary>
    public interface IRenameChangeArgs
    {
        string NewName { get; set; }
    }
}
