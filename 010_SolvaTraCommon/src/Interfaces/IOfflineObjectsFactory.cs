/*
 * Factory that builds a folder, file metadata or workspace object from a service provider, with
 * one method for each object type.
 */
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    public interface IOfflineObjectsFactory
    {
        SolvaTraFolder CreateFolder(ISolvaTraServiceProvider provider);
        SolvaTraFileMetadata CreateFileMetadata(ISolvaTraServiceProvider provider);
        SolvaTraWorkspace CreateWorkspace(ISolvaTraServiceProvider provider);
    }
    
}
