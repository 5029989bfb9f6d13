namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// What the merge handler of a document can do with a newer server version.
    /// </summary>
    public class MergeCapabilities
    {
        public bool CanAutoMerge { get; set; }
        public bool CanManualMerge { get; set; }
        public bool CanPreviewMerge { get; set; }
        public bool CanReplaceContent { get; set; }
        public bool NeedBaseLineFile { get; set; }
        public bool ShowManualMerge { get; set; }
        public bool ShowPreviewMerge { get; set; }
    }
}
