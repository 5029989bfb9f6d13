namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Marks every object the add-in shows or hands between providers (files, folders,
    /// workspaces, contacts, providers, search results).
    /// </summary>
    public interface ISolvaTraObject
    {
    }
}
