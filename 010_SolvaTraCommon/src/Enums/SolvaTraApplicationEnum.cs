namespace SolvaTra.Common.Enums
{
    /// <summary>
    /// Values are implicit, so default(SolvaTraApplicationEnum) is Word, not Unknown.
    /// </summary>
    public enum SolvaTraApplicationEnum
    {
        Word,
        PowerPoint,
        Excel,
        Outlook,
        FolderSync,
        Unknown,
        None = Unknown
    }
}
