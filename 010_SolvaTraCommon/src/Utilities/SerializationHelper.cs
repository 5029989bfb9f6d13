/*
 * Converts objects to byte arrays with BinaryFormatter and back. Both directions first pass the
 * mode through CheckMode, so Binary is the only mode that reaches the formatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// How SerializationHelper writes objects.
    /// </summary>
    public enum SerializeMode
    {
        Binary
    }

    /// <summary>
    /// Turns [Serializable] objects into bytes for storage (such as database blobs) and back.
    /// </summary>
    public static class SerializationHelper
    {
        public static byte[] Serialize(SerializeMode mode, object value)
        {
            // Checked before any stream is made, so an unsupported mode throws
            // NotSupportedException without touching value.
            CheckMode(mode);
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static T Deserialize<T>(SerializeMode mode, byte[] data)
        {
            CheckMode(mode);
            using (var stream = new MemoryStream(data))
            {
                // The cast to T throws InvalidCastException when the bytes hold an object of
                // another type.
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        private static void CheckMode(SerializeMode mode)
        {
            if (mode != SerializeMode.Binary)
            {
                throw new NotSupportedException("Unsupported serialize mode " + mode);
            }
        }
    }
}
