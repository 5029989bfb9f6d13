/*
 * Carries the arguments of a folder rename change: the inherited folder change data, a Force flag
 * and the name to give the folder.
 */
using System.Runtime.CompilerServices;
using SolvaTra.Common.FolderSync.Changes.Abstract;

namespace SolvaTra.Common.FolderSync.Changes
{
    public class RenameFolderChangeArgs : FolderChangeArgs, IRenameChangeArgs, IForceChangeArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenameFolderChangeArgs()
        {
        }

        #region Implementation of IRenameChangeArgs
        public bool Force { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        /// <summary>
        /// Null until set; this class does not check the name's content, length or whether it
        /// matches the current name.
        /// </summary>
        public string NewName { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
    }
}
