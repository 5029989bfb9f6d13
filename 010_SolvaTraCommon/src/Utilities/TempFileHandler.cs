using System;
using System.IO;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Temporary file paths under %TEMP%\SolvaTra. An instance owns one temporary file (and the
    /// folder made for it) and deletes them when disposed.
    /// </summary>
    public sealed class TempFileHandler : IDisposable
    {
        private readonly string _ownFolder;

        private TempFileHandler(string filePath, string ownFolder)
        {
            FilePath = filePath;
            _ownFolder = ownFolder;
        }

        public string FilePath { get; private set; }

        private static string TempRoot
        {
            get
            {
                string root = Path.Combine(Path.GetTempPath(), "SolvaTra");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>
        /// A file with exactly this name, in a new folder of its own.
        /// </summary>
        public static TempFileHandler GetByFileName(string fileName)
        {
            string folder = CreateOwnFolder();
            return new TempFileHandler(Path.Combine(folder, Path.GetFileName(fileName)), folder);
        }

        /// <summary>
        /// A file with a new unique name and this extension.
        /// </summary>
        public static TempFileHandler GetByExtension(string extension)
        {
            return new TempFileHandler(GetTempFilePath(extension), null);
        }

        /// <summary>
        /// A new unique path (nothing is created there) with the given extension; with inOwnFolder
        /// the file gets a new folder of its own.
        /// </summary>
        public static string GetTempFilePath(string extension = "", bool inOwnFolder = false)
        {
            string folder = inOwnFolder ? CreateOwnFolder() : TempRoot;
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            return Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// A path with the same file name as basePath, in a new folder of its own.
        /// </summary>
        public static string GetTempFilePathByBase(string basePath)
        {
            return Path.Combine(CreateOwnFolder(), Path.GetFileName(basePath));
        }

        public void Dispose()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }

                if (_ownFolder != null && Directory.Exists(_ownFolder))
                {
                    Directory.Delete(_ownFolder, true);
                }
            }
            catch (IOException)
            {
                // A file still open elsewhere stays behind in the temp folder.
            }
            catch (UnauthorizedAccessException)
            {
                // Same: left for the system's temp clean-up.
            }
        }

        private static string CreateOwnFolder()
        {
            string folder = Path.Combine(TempRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Hands out temporary files that delete themselves when disposed.
    /// </summary>
    public static class TempFileHandlerFactory
    {
        public static TempFileHandler GetTempFileHandler(string extension)
        {
            return TempFileHandler.GetByExtension(extension);
        }
    }
}
