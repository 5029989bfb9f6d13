namespace SolvaTra.Common.Interfaces
{
    // Communication tool object that includes an ID that points to the ID in the backend
    public interface ISolvaTraNodeObject : ISolvaTraObject
    {
        /// <summary>
        /// The ID of this object on the backend of its own ServiceProvider; it is only meaningful
        /// together with that provider.
        /// </summary>
        string UniqueId { get; }
        ISolvaTraServiceProvider ServiceProvider { get; }
    }
}
