namespace LicensingHelperNew.Xk06h1bUUBn38rh1uK
{
    /// <summary>
    /// The obfuscator's start-up hook, called from generated constructors. This build carries no
    /// obfuscation runtime, so there is nothing for it to set up.
    /// </summary>
    internal static class Yc4pDp7iqpv9erGuVS
    {
        internal static void VIXrEXmzjxwJm()
        {
        }
    }
}
