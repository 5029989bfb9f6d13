using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Extensions
{
    /// <summary>The ArgChecker checks written as extension methods on the argument.</summary>
    public static class ArgCheckerExtensions
    {
        public static void AssertArgNotNull(this object arg, string argName)
        {
            ArgChecker.AssertArgNotNull(arg, argName);
        }

        public static void AssertArgNotNullOrEmpty(this string arg, string argName)
        {
            ArgChecker.AssertArgNotNullOrEmpty(arg, argName);
        }
    }
}
