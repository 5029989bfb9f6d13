namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Access level on a shared item.
    /// </summary>
    public enum SolvaTraPremissions
    {
        Owner,
        Read,
        Write
    }
}
