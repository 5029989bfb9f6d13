using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common
{
    /// <summary>
    /// Class can help you to release COM resource automatically by "using(){}" statement
    /// It can wrapper all object instance with IUnknown interface, such as COM interface, ADO and UIComponent CRL instance.
    /// It change "object obj = null; try{ // use the object } finally { (Marshal.ReleaseComObject(obj) or similar....) }",
    /// to "using { object obj = releaser.Create(null); // use the object }"
    /// </summary>
    /// <typeparam name="T">The COM type</typeparam>
    public sealed class ComReleaser<T> : IDisposable
        where T : class
    {
        /// <summary>
        /// Wraps null, so HasComObject is false and Dispose does nothing; sharing this one static
        /// instance is therefore harmless.
        /// </summary>
        public static readonly ComReleaser<T> Empty = new ComReleaser<T>(null);

        private T _object;

        public ComReleaser(T obj)
        {
            _object = obj;
        }

        /// <summary>
        /// Whether it has an COM object or not
        /// </summary>
        public bool HasComObject => _object != null;

        /// <summary>The COM object </summary>
        public T ComObject => _object;

        /// <summary>
        /// Unwrap the com object from ComReleaser
        /// After called this method, the ComReleaser won't release the object when being disposed!
        /// </summary>
        public T UnwrapComObject()
        {
            var obj = _object;
            // Cleared before returning so a later Dispose skips the release; the caller now owns
            // this reference.
            _object = null;
            return obj;
        }

        /// <summary>Release the object is it is not null by Marshal.ReleaseComObject</summary>
        public void Dispose()
        {
            if (_object != null)
            {
                // Decrements the count only once, so references taken elsewhere keep the object
                // alive.
                ComReleaser.Release(_object, false);
                // Cleared so a second Dispose does not release again.
                _object = null;
            }
        }
    }


    /// <summary>
    /// Class can help you to release COM resource automatically by "using(){}" statement
    /// </summary>
    public static class ComReleaser
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Release the COM object just like Marshal.ReleaseComObject or Marshal.FinalReleaseComObject
        /// </summary>
        /// <param name="obj">Release the COM object</param>
        /// <param name="fullRelease">Whether release ignoring the reference count, 
        /// default false, only release the COM type by decrement reference count</param>
        public static void Release(object obj, bool fullRelease = false)
        {
            if (obj != null)
            {
                try
                {
                    if (fullRelease)
                    {
                        Marshal.FinalReleaseComObject(obj);
                    }
                    else
                    {
                        Marshal.ReleaseComObject(obj);
                    }
                }
                catch (Exception exception)
                {
                    // Failures, such as passing an object that is not a COM wrapper, are logged
                    // and swallowed so a Dispose at the end of a using block never throws.
                    _log.Warn(string.Format("Exception in COM release [Type: {0}]", obj.GetType()), exception);
                }
            }
        }


        /// <summary>
        /// Increase reference count of the COM object
        /// </summary>
        public static void Increment(object obj)
        {
            if (obj != null)
            {
                // This adds a native reference. Mapping it back gives the same runtime wrapper and
                // raises that wrapper's count by one. Marshal.Release then drops the native
                // reference. The net effect is that one more ReleaseComObject is needed before the
                // object is freed.
                var punknown = Marshal.GetIUnknownForObject(obj);
                if (punknown != IntPtr.Zero)
                {
                    Marshal.GetObjectForIUnknown(punknown);
                    Marshal.Release(punknown);
                }
            }
        }

        /// <summary>
        /// Wrapper the obj to ComReleaser
        /// </summary>
        /// <typeparam name="T">The type of the wrapped object</typeparam>
        /// <param name="obj">The COM object or C# managed class that has unmanaged resources referenced</param>
        public static ComReleaser<T> Create<T>(T obj) where T : class
        {
            return new ComReleaser<T>(obj);
        }
    }
}
