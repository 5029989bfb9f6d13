namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// What the add-in does with a document when a newer version is on the server: merge it in
    /// (automatically or by hand), preview it, or replace the content; and its work around saves.
    /// </summary>
    public interface IMergeHandler
    {
        MergeCapabilities Capabilities { get; }
        bool AllowCoAuthoring { get; }
        string BaseLineFilePath { get; set; }
        BaseLineVersionInfo BaseLineVersionInfo { get; set; }
        void AutoMerge(string newVersionPath);
        void ManualMerge(string newVersionPath);
        string Preview(string newVersionPath);
        void ReplaceContent(string newVersionPath);
        /// <summary>true cancels the save.</summary>
        bool BeforeSave();
        void AfterSave();
        IMergeSession StartBackgroundMergeSession(string newVersionPath);
    }

    /// <summary>A merge running in the background.</summary>
    public interface IMergeSession
    {
    }
}
