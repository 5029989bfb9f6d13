/*
 * A marker attribute for classes that carries no data beyond its presence.
 */
using System;

namespace SolvaTra.Common.Attributes
{
    /// <summary>
    /// Subclasses of a marked class do not carry the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ServiceSocialProviderAttribute : System.Attribute
    {
        public ServiceSocialProviderAttribute()
        {
        }
    }
}
