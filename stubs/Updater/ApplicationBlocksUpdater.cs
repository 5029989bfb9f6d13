// Stand-in for Microsoft.ApplicationBlocks.Updater (the update task and the activation step that
// installs it), with the members 015 (FenteRel, NewMsiCmdLineProcessor) and DotUpdater.Updater use.
using System;

namespace Microsoft.ApplicationBlocks.Updater
{
    /// <summary>The step that installs a downloaded update.</summary>
    public interface IActivationProcessor
    {
        void Init(UpdaterTask task);

        void PrepareExecution();

        void Execute();

        void OnError();
    }

    /// <summary>One update offered by the feed: its version, its files and the folder they are downloaded to.</summary>
    public class UpdaterTask
    {
        public string Version { get; set; }

        public string[] Files { get; set; }

        public string DownloadFilesBase { get; set; }

        public bool Downloaded { get; set; }

        /// <summary>Where the file is downloaded from, and its MD5 (hex) when the feed gives one.</summary>
        internal Uri FileUrl { get; set; }

        internal string FileMd5 { get; set; }

        public override string ToString()
        {
            return "UpdaterTask " + Version + " [" + string.Join(", ", Files ?? new string[0]) + "] from " + FileUrl;
        }
    }

    [Serializable]
    public class ApplicationUpdaterException : Exception
    {
        public ApplicationUpdaterException(string message) : base(message)
        {
        }
    }
}
