namespace IxriVia.Resources
{
    /// <summary>
    /// Resource keys of the messages the save command shows when the host's save fails.
    /// </summary>
    internal static class Constant
    {
        public const string Network_error_message_format = "IxriViaModule_AdxKeyboardShortcutAction_ErrorWhileSaveOperation";
        public const string Common_error_message_format = "IxriViaModule_AdxKeyboardShortcutAction_ErrorWhileSaveOperation";
    }
}
