/*
 * Owns the image cache directory, which is either the one given or "ImageCache" under
 * CommonUtils.BigAppDataPath. It hands out DiskImageCache instances bound to that directory and
 * deletes files that have not been accessed for more than five days, checking once an hour on a
 * timer. It also chooses the download function DiskImageCache uses: the connected provider serving
 * the URI, or plain asynchronous HTTP. Dispose stops only the cleanup timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Cache
{
    public class DiskImageCacheManager : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Age is measured from last access time, which DiskImageCache refreshes on every cache
        /// hit.
        /// </summary>
        private static readonly TimeSpan _oldFilesThreshold = TimeSpan.FromDays(5);
        private readonly string _cacheDirectory;
        private readonly Timer _oldFilesDeletionTimer;
        private static readonly TimeSpan _checkOldFilesInterval = TimeSpan.FromHours(1);

        public DiskImageCacheManager(string cacheDirectory = null)
        {
            this._cacheDirectory = String.IsNullOrEmpty(cacheDirectory) ? Path.Combine(CommonUtils.BigAppDataPath, "ImageCache") : cacheDirectory;

            // The first check runs one interval after construction and then every interval, on a
            // thread-pool thread.
            this._oldFilesDeletionTimer = new Timer(this.DeleteOldFiles, null, _checkOldFilesInterval, _checkOldFilesInterval);
        }

        /// <summary>
        /// Each call creates a separate cache with its own callback table and operation handle.
        /// Duplicate downloads are therefore merged only within one instance, and disposing one
        /// instance cancels only its own downloads.
        /// </summary>
        public DiskImageCache GetCache()
        {
            return new DiskImageCache(this._cacheDirectory);
        }

        /// <summary>
        /// A missing directory, or a file that cannot be deleted, still marks the ODC successful;
        /// per-file failures are logged and skipped. Only a failure outside the per-file loop, such
        /// as listing the directory, leaves the ODC unsuccessful.
        /// </summary>
        public void DeleteOldFiles()
        {

            using (var odc = new ODC("DeleteOldImageCache"))
            {
                try
                {
                    if (Directory.Exists(this._cacheDirectory))
                    {
                        var cacheFolderInfo = new DirectoryInfo(this._cacheDirectory);

                        _log.Debug("Deleting old files from cache");

                        // The query is lazy, so each file's age is checked against the current
                        // time while the loop runs.
                        var oldFiles = cacheFolderInfo.GetFiles().Where(f => DateTime.UtcNow - f.LastAccessTime > _oldFilesThreshold);

                        int deletedFiles = 0;

                        foreach (var f in oldFiles)
                        {
                            try
                            {
                                f.Delete();

                                deletedFiles += 1;
                            }
                            catch (Exception ex)
                            {
                                _log.WarnFormatEx("Failed to delete old file {0}", ex, f.Name);
                            }
                        }

                        if (deletedFiles > 0)
                        {
                            _log.InfoFormat("Deleted {0} old files in image cache directory", deletedFiles);
                        }
                        else
                        {
                            _log.DebugFormat("No old files found in cache.");
                        }
                    }

                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Failed to delete old files in cache directory {0}", ex, this._cacheDirectory);
                }
            }
        }

        /// <summary>
        /// Falls back to AsyncHttpRequest when no provider matches the URI or the matching provider
        /// is not connected.
        /// </summary>
        internal static DownloadFileAsync GetDownloadFileDelegate(Uri uri)
        {
            var service = SolvaTraContext.Context.ProvidersManager.GetProviderByUri(uri);

            if (service == null || (service.ConnectionState != ConnectionState.Connected))
            {
                return AsyncHttpRequest.DownloadFileAsync;
            }

            //Using aysnc download method per service instance
            return service.DownloadFileAsync;
        }

        /// <summary>
        /// Adapts the Timer callback signature to the public method.
        /// </summary>
        private void DeleteOldFiles(object state)
        {
            this.DeleteOldFiles();
        }

        public void Dispose()
        {
            this._oldFilesDeletionTimer.Dispose();
        }
    }
}
