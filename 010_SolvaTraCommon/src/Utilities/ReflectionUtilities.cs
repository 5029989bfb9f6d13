using System.Reflection;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Reads members of objects known only at run time (COM objects of the host included).
    /// </summary>
    public static class ReflectionUtilities
    {
        public static object GetPropertyValue(object target, string propertyName)
        {
            ArgChecker.AssertArgNotNull(target, "target");
            return target.GetType().InvokeMember(propertyName, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, target, null);
        }
    }
}
