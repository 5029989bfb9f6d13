namespace SolvaTra.Common.Enums
{
    /// <summary>
    /// Names of the properties kept in a document's side metadata file.
    /// </summary>
    public enum SolvaTraProperties
    {
        SyncInProgress,
        DocumentProvider,
        DocumentId,
        DocumentUpdateToken,
        DocumentProviderData,
        MergeOptions,
        DocumentLastModified,
        DocumentParentId,
        /// <summary>Prefix of the properties that keep the file's attributes, one each.</summary>
        DocumentAttribute
    }

    /// <summary>
    /// How a document's changes are to be merged with the server copy.
    /// </summary>
    public enum MergeOptionType
    {
        None
    }
}
