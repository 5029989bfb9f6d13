/*
 * Guards that throw ArgumentNullException, ArgumentException or FileNotFoundException for bad
 * arguments; the empty, type and file checks run the null check first, so a null argument always
 * yields ArgumentNullException with the given name.
 */
using System;
using System.IO;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Argument checks that throw the standard argument exceptions.
    /// </summary>
    public static class ArgChecker
    {
        public static void AssertArgNotNull(object arg, string argName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(argName);
            }
        }

        public static void AssertArgNotNullOrEmpty(string arg, string argName)
        {
            AssertArgNotNull(arg, argName);
            if (arg.Length == 0)
            {
                throw new ArgumentException("Argument must not be empty", argName);
            }
        }

        public static void AssertArgNotNullOrEmpty<T>(System.Collections.Generic.IEnumerable<T> arg, string argName)
        {
            AssertArgNotNull(arg, argName);
            // Any reads at most one element, but a lazy sequence is still enumerated for it, so
            // any side effects it has run here.
            if (!System.Linq.Enumerable.Any(arg))
            {
                throw new ArgumentException("Argument must not be empty", argName);
            }
        }

        public static T AssertArgOfType<T>(object arg, string argName)
        {
            AssertArgNotNull(arg, argName);
            // A boxed value type matches T of its own type, so an int passed as object passes
            // AssertArgOfType<int>.
            if (!(arg is T))
            {
                throw new ArgumentException($"Argument must be of type {typeof(T)} but is {arg.GetType()}", argName);
            }

            return (T)arg;
        }

        public static void AssertFileExists(string fileName, string argName)
        {
            AssertArgNotNullOrEmpty(fileName, argName);
            // File.Exists returns false rather than throwing for a folder or an unreadable path,
            // so those cases also end in FileNotFoundException.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found", fileName);
            }
        }
    }
}
