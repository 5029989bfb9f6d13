using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.SolvaTraCache
{
    /// <summary>
    /// The process's key/value store of serializable objects. Persistent entries are also written
    /// to a file of their own in the application data folder ("Cache"), so a later run finds them.
    /// </summary>
    public class Cache
    {
        private static readonly Cache _instance = new Cache(Path.Combine(CommonUtilities.AppDataPath, "Cache"));

        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();
        private readonly string _folder;

        private Cache(string folder)
        {
            _folder = folder;
        }

        public static Cache CacheFactory()
        {
            return _instance;
        }

        /// <summary>
        /// True when a value of the given type is stored under the key.
        /// </summary>
        public bool Contains(string key, Type type)
        {
            return type.IsInstanceOfType(Get(key));
        }

        /// <summary>
        /// The value stored under the key (read from its file on first use), or null.
        /// </summary>
        public object Get(string key)
        {
            lock (_entries)
            {
                object value;
                if (!_entries.TryGetValue(key, out value) && File.Exists(FileOf(key)))
                {
                    using (FileStream stream = File.OpenRead(FileOf(key)))
                    {
                        value = new BinaryFormatter().Deserialize(stream);
                    }
                    _entries[key] = value;
                }

                return value;
            }
        }

        public void Remove(string key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
                File.Delete(FileOf(key));
            }
        }

        /// <summary>
        /// Stores the value under the key, replacing what was there; a persistent value is written
        /// to its file as well.
        /// </summary>
        public void Add(string key, object value, Type type, bool persistent)
        {
            if (!type.IsInstanceOfType(value))
            {
                throw new ArgumentException(string.Format("The value stored under '{0}' is not a {1}", key, type), "value");
            }

            lock (_entries)
            {
                _entries[key] = value;
                if (persistent)
                {
                    Directory.CreateDirectory(_folder);
                    using (FileStream stream = File.Create(FileOf(key)))
                    {
                        new BinaryFormatter().Serialize(stream, value);
                    }
                }
            }
        }

        private string FileOf(string key)
        {
            return Path.Combine(_folder, CommonUtilities.MD5Hash(key) + ".bin");
        }
    }
}
