/*
 * Carries the arguments of a folder move change: the inherited folder change data, a Force flag
 * and the FolderEntry meant to become the folder's new parent.
 */
using System.Runtime.CompilerServices;
using SolvaTra.Common.FolderSync.Changes.Abstract;
using SolvaTra.Common.FolderSync.Entries;

namespace SolvaTra.Common.FolderSync.Changes
{
    public class MoveFolderChangeArgs : FolderChangeArgs, IMoveChangeArgs, IForceChangeArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MoveFolderChangeArgs()
        {
        }

        #region Implementation of IMoveChangeArgs
        public bool Force { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        /// <summary>
        /// Null until a caller sets it; nothing in this class checks the entry or ties it to Force.
        /// </summary>
        public FolderEntry NewParent { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
    }
}
