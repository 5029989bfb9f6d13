using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The offline objects factory of providers that keep their folders, files and workspaces as
    /// the plain objects: the offline cache rebuilds them with the provider and nothing else.
    /// </summary>
    public sealed class PlainOfflineObjectsFactory : IOfflineObjectsFactory
    {
        public static readonly PlainOfflineObjectsFactory Instance = new PlainOfflineObjectsFactory();

        public SolvaTraFolder CreateFolder(ISolvaTraServiceProvider provider) { return new SolvaTraFolder(provider); }
        public SolvaTraFileMetadata CreateFileMetadata(ISolvaTraServiceProvider provider) { return new SolvaTraFileMetadata(provider); }
        public SolvaTraWorkspace CreateWorkspace(ISolvaTraServiceProvider provider) { return new SolvaTraWorkspace(provider); }
    }
}
