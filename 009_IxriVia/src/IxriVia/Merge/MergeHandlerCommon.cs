using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Offline;

namespace IxriVia.Merge
{
    /// <summary>What the document merge handlers share.</summary>
    internal static class MergeHandlerCommon
    {
        /// <summary>The local baseline copy the offline cache keeps for the version (empty when there is none).</summary>
        public static string GetBaseLineFile(BaseLineVersionInfo versionInfo)
        {
            return versionInfo.CurrentMetaData == null ? string.Empty : SolvaTraCachingManager.Instance.GetBaselinePath(versionInfo.CurrentMetaData);
        }
    }
}
