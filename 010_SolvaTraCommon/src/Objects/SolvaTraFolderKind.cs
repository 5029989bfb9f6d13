namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Names of the entries a provider keeps in SolvaTraFolder.Attributes.
    /// </summary>
    public static class SolvaTraFolderAttributeNames
    {
        public const string Kind = "Kind";
    }

    /// <summary>
    /// The kind of a folder, kept under SolvaTraFolderAttributeNames.Kind.
    /// </summary>
    public enum SolvaTraFolderKind
    {
        INBOX
    }
}
