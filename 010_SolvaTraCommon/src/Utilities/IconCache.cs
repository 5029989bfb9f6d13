/*
 * Caches images in memory and as PNG files in an IconCache folder under the provider's data
 * directory. Get checks the dictionary first, then searches the folder for a file whose name
 * without extension equals the id. It deletes files older than seven days and otherwise loads a
 * copy into memory. Set writes the image to disk and stores it in the dictionary. The dictionary
 * doubles as the lock object for both methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;

namespace SolvaTra.Common.Utilities
{
    public class IconCache
    {
        private readonly string directory;
        private readonly Dictionary<string, Image> labels;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IconCache(ISolvaTraServiceProvider provider)
        {
            labels = new Dictionary<string, Image>();

            directory = Path.Combine(CommonUtilities.GetProviderDataDirectory(provider), @"IconCache");

            // Creating the folder up front lets Get call Directory.GetFiles without failing on a
            // missing folder.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Image Get(string cacheId)
        {
            Image label;
            // This first lookup runs under its own lock; the lookup is repeated under the lock
            // before anything is read from disk or added.
            bool haveValue;
            lock (labels)
            {
                haveValue = labels.TryGetValue(cacheId, out label);
            }

            if (haveValue)
            {
                return label;
            }

            lock (labels)
            {
                // Another thread may have loaded the same id between the two locks, and
                // Dictionary.Add would throw on a duplicate key.
                if (labels.ContainsKey(cacheId))
                {
                    return labels[cacheId];
                }

                var files = Directory.GetFiles(directory);
                // SingleOrDefault throws if two files share the name without extension, for
                // example "a.png" and "a.jpg".
                var matching = files.SingleOrDefault(filename => Path.GetFileNameWithoutExtension(filename) == cacheId);

                if (matching == null)
                {
                    // Result not found on disk.
                    return null;
                }

                var creationTime = File.GetCreationTime(matching);

                // Age is measured from file creation time; a file created eight days ago is
                // deleted and null is returned. If the delete fails, the error is logged and the
                // stale file is still loaded below.
                if (DateTime.Now.Subtract(creationTime) > TimeSpan.FromDays(7))
                {
                    // Cache has expired.
                    try
                    {
                        File.Delete(matching);
                        return null;
                    }
                    catch (Exception exception)
                    {
                        LoggerManager.Logger.Error("Could not delete expired cached file: [{0}]. Exception: [{1}]", matching, exception);
                    }
                }

                Image value;

                using (var fileStream = new FileStream(matching, FileMode.Open))
                using (var loaded = Image.FromStream(fileStream))
                {
                    // Copying into a new Bitmap lets the stream and the decoded image be disposed,
                    // since an image from Image.FromStream needs its stream kept open.
                    value = new Bitmap(loaded);
                }

                labels.Add(cacheId, value);

                return value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(string cacheId, Image image)
        {
            var path = Path.Combine(directory, cacheId + ".png");

            using (Stream stream = new FileStream(path, FileMode.Create))
            {
                image.Save(stream, ImageFormat.Png);
            }
            
            lock (labels)
            {
                // The indexer replaces any existing entry, and the caller's image object itself is
                // stored.
                labels[cacheId] = image;
            }
        }
    }
}
