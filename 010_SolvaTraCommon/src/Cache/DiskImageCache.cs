/*
 * Maps an absolute image URI to a fixed file name inside a cache directory. If that file exists,
 * its path is returned. Otherwise the image is downloaded asynchronously to a temporary file and
 * then moved into place. Concurrent requests for the same target path are merged: the first caller
 * starts the download, and later callers only add their callback to a dictionary keyed by cached
 * path. DownloadFinished empties that entry under the same lock and invokes each callback once.
 * One operation handle is passed to every download, and Dispose cancels it. A cache hit refreshes
 * the file's last access time, which DiskImageCacheManager compares when expiring files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.OsUtilities;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Cache
{
    public sealed class DiskImageCache : IDisposable
    {
        private readonly OperationHandle _operationHandle;
        private readonly string _cacheDirectory;
        /// <summary>
        /// Pending callbacks per cached file path. A key is present exactly while a download for
        /// that path is in flight, and the dictionary is locked on itself both when callbacks are
        /// registered and when they are drained.
        /// </summary>
        private readonly Dictionary<string, List<DownloadFileAsyncCallback>> _imageDownloadCallbacks = new Dictionary<string, List<DownloadFileAsyncCallback>>();

        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A failure to create the directory is only logged, so the instance is still built and
        /// later downloads simply fail to move into it.
        /// </summary>
        internal DiskImageCache(string cacheDirectory)
        {
            this._cacheDirectory = cacheDirectory;
            this._operationHandle = new OperationHandle();

            try
            {
                if (!Directory.Exists(this._cacheDirectory))
                {
                    Directory.CreateDirectory(this._cacheDirectory);
                    _log.InfoFormat("Created image cache directory {0}", this._cacheDirectory);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed creating cache directory {0}", ex, this._cacheDirectory);
            }
        }

        /// <summary>
        /// A string that does not parse as an absolute URI yields null, the same result as a cache
        /// miss.
        /// </summary>
        public string GetImageFromCache(string imageUri)
        {
            Uri actualUri;

            if (Uri.TryCreate(imageUri, UriKind.Absolute, out actualUri))
            {
                return GetImageFromCache(actualUri);
            }

            return null;
        }

        public string GetImageFromCache(Uri imageUri)
        {
            if (imageUri == null)
            {
                return null;
            }
            
            // Null comes back when the absolute URI contains no '/', and that case is treated as a
            // miss.
            var cachedFile = this.GetLocalfileName(imageUri);

            if (cachedFile != null && File.Exists(cachedFile))
            {
                // update last access time
                var info = new FileInfo(cachedFile);
                // Stamping the access time on every hit keeps frequently used images from being
                // deleted by the periodic cleanup, which removes files whose last access is older
                // than its threshold.
                info.LastAccessTime = DateTime.UtcNow;

                return cachedFile;
            }

            return null;
        }

        /// <summary>
        /// Unlike the Uri overload, an unparsable string is reported synchronously on the calling
        /// thread, through the callback, as an ArgumentException with the canceled flag false.
        /// </summary>
        public void DownloadImageToCacheAsync(string imageUri, DownloadFileAsyncCallback cachedFileCallback)
        {
            Uri actualUri;

            if (Uri.TryCreate(imageUri, UriKind.Absolute, out actualUri))
            {
                this.DownloadImageToCacheAsync(actualUri, cachedFileCallback);
                return;
            }

            cachedFileCallback(null, new ArgumentException("Not valid image uri: " + imageUri), false);
        }

        public void DownloadImageToCacheAsync(Uri imageUri, DownloadFileAsyncCallback cachedFileCallback)
        {
            ArgChecker.AssertArgNotNull(imageUri, "imageUri");
            ArgChecker.AssertArgNotNull(cachedFileCallback, "cachedFileCallback");

            var cachedPath = this.GetLocalfileName(imageUri);

            // if image is already cached, just invoke callback
            if (File.Exists(cachedPath))
            {
                // A hit is still reported on a worker thread, so callers get the same threading
                // for cached and downloaded images.
                CommonUtils.QueueUserWorkItemSafe(_log, () => cachedFileCallback(cachedPath, null, false));
                return;
            }

            var isFirstAccurance = true;

            // Checking for a key and registering the callback must be one atomic step, so that
            // exactly one caller per path starts a download and every other caller waits for that
            // download's result.
            lock (this._imageDownloadCallbacks)
            {
                // if another thread is also requesting this image
                // register the callback for when the download completes
                if (this._imageDownloadCallbacks.ContainsKey(cachedPath))
                {
                    isFirstAccurance = false;
                    this._imageDownloadCallbacks[cachedPath].Add(cachedFileCallback);
                }
                else
                {
                    this._imageDownloadCallbacks[cachedPath] = new List<DownloadFileAsyncCallback>() { cachedFileCallback };
                }
            }

            if (isFirstAccurance)
            {
                // The image is downloaded to a temp path and moved afterwards, so a partially
                // written file never appears under the cached name, where GetImageFromCache would
                // return it.
                var tempPath = TempFileHandler.GetTempFilePath();

                var downloadFile = DiskImageCacheManager.GetDownloadFileDelegate(imageUri);
                // Completion goes to DownloadFinished with both paths. OnValidateCallback is
                // handed to the downloader so it can check the response.
                downloadFile(imageUri, tempPath, this._operationHandle, ex => this.DownloadFinished(tempPath, cachedPath, ex), OnValidateCallback);
            }
        }

        /// <summary>
        /// Callbacks that run after this receive true as their canceled flag.
        /// </summary>
        public void Dispose()
        {
            this._operationHandle.Cancel();
        }

        /// <summary>
        /// Accepts only responses whose Content-Type starts with "image", ignoring case. A missing
        /// content type is rejected.
        /// </summary>
        static bool OnValidateCallback(WebResponse webResponse)
        {
            return webResponse.ContentType != null && webResponse.ContentType.StartsWith("image", StringComparison.InvariantCultureIgnoreCase);
        }

        private void DownloadFinished(string tempPath, string cachedPath, Exception exception)
        {
            var hasCachedFile = false;

            if (File.Exists(tempPath) && exception == null)
            {
                // another thread simulatinosly downloaded this image
                if (!File.Exists(cachedPath))
                {
                    try
                    {
                        File.Move(tempPath, cachedPath);
                    }
                    catch (Exception ex)
                    {
                        // log exception but do not pass it forward, since the image has been downloaded successfully.
                        // failing to move it would cause it to be downloaded next time too.
                        _log.Warn("Failed to move downloaded image from temp to cache location", ex);
                    }
                }

                // Rechecking instead of trusting the move means success depends only on the file
                // being present at the cached path.
                hasCachedFile = File.Exists(cachedPath);
            }

            var info = hasCachedFile ? cachedPath : null;
            // Exactly one of info and ex2 is non-null. If the download reported no exception but
            // no file ended up cached (for example, the move failed), a generic exception is
            // supplied.
            var ex2 = !hasCachedFile ? (exception ?? new Exception("Failed to download image, unknown error")) : null;

            List<DownloadFileAsyncCallback> callbacks;

            lock (this._imageDownloadCallbacks)
            {
                // The key is always present here, because only the first requester starts a
                // download and only this method removes the key. Removing it under the lock lets a
                // later request for the same path start a fresh download.
                callbacks = this._imageDownloadCallbacks[cachedPath];

                this._imageDownloadCallbacks.Remove(cachedPath);
            }

            // Callbacks run outside the lock, so one can request the same image again without
            // blocking. Each callback has its own try block, so one that throws does not stop the
            // others.
            foreach (DownloadFileAsyncCallback callback in callbacks)
            {
                try
                {
                    callback(info, ex2, this._operationHandle.IsCanceled);
                }
                catch (Exception ex)
                {
                    _log.Warn("Exception in image download callback", ex);
                }
            }
        }

        private string GetLocalfileName(Uri imageUri)
        {
            var sb = new StringBuilder();

            // <hashCode>_<name>.<extension>
            var str = imageUri.AbsoluteUri;

            int index = str.LastIndexOf('/');

            if (index == -1)
            {
                return null;
            }

            var prefix = str.Substring(0, index);

            sb.Append(prefix.GetHashCode().ToString());
            sb.Append('_');

            var suffix = str.Substring(index + 1);

            var index2 = suffix.IndexOf('?');

            if (index2 == -1)
            {
                // With no query, the extension is everything from the first '.' of the segment,
                // and ".png" is the default. For example, "a.b.jpg" becomes name "a" plus
                // extension ".b.jpg".
                string ext = ".png";
                // ensure png as default type
                var index3 = suffix.IndexOf('.'); //some urls dont use ".png" but use ".Png"
                if (index3 > -1)
                {
                    ext = suffix.Substring(index3);
                    suffix = suffix.Substring(0, index3);
                }

                sb.Append(suffix);
                sb.Append(ext);
            }
            else
            {
                var index3 = suffix.IndexOf('.');

                // ensure png as default type
                if (index3 == -1 || index3 > index2)
                {
                    sb.Append(suffix);
                    sb.Append(".png");
                }
                else if (index2 > index3)
                {
                    // Name, then the query, then the extension, so the file still ends in the
                    // URI's extension.
                    sb.Append(suffix, 0, index3);
                    sb.Append(suffix, index2, suffix.Length - index2);
                    sb.Append(suffix, index3, index2 - index3);
                }
            }

            var arg = DiskImageCache.GetValidFileName(sb.ToString());

            // Longer names keep their first 24 characters, followed by the hash of the rest and
            // then the full name's extension. For example, a 40-character "…photo.jpg" becomes 24
            // characters plus hash digits plus ".jpg". The result can still exceed 25 characters.
            if (arg.Length > 25)
            {
                arg = arg.Substring(0, 24) + arg.Substring(24).GetHashCode() + Path.GetExtension(arg);
            }

            return Path.Combine(this._cacheDirectory, arg);
        }

        /// <summary>
        /// Replaces each character from Path.GetInvalidFileNameChars with '_', such as the '?'
        /// carried in from a query string.
        /// </summary>
        private static string GetValidFileName(string source)
        {   
            var result = source;
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
            {
                result = result.Replace(invalidChar, '_');
            }

            return result;
        }
    }
}
