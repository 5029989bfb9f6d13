/*
 * Carries the arguments of a folder delete change. Beyond the inherited folder change data, it
 * adds only a settable Force flag.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using SolvaTra.Common.FolderSync.Changes.Abstract;

#endregion

namespace SolvaTra.Common.FolderSync.Changes
{
    public class DeleteFolderChangeArgs : FolderChangeArgs, IDeleteChangeArgs, IForceChangeArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeleteFolderChangeArgs()
        {
        }

        #region Implementation of IForceChangeArgs
        /// <summary>
        /// Auto-property that stays false until set; NoInlining keeps the JIT from inlining either
        /// accessor.
        /// </summary>
        public bool Force { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
    }
}
