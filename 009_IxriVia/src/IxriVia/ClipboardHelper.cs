/*
 * Takes a copy of the clipboard's data before the add-in pastes through it, and writes that copy
 * back afterwards, or clears the clipboard if no copy was kept.
 */
using System.Windows.Forms;

namespace IxriVia
{
    /// <summary>
    /// Keeps the user's clipboard while the add-in pastes through it (search results), and puts
    /// it back afterwards.
    /// </summary>
    internal static class ClipboardHelper
    {
        private static IDataObject backup;

        public static void BackupClipboard()
        {
            IDataObject current = Clipboard.GetDataObject();
            backup = null;
            if (current == null)
                return;
            var copy = new DataObject();
            // Only the native formats are listed, without conversions, and formats whose data
            // comes back null are skipped.
            foreach (string format in current.GetFormats(false))
            {
                object data = current.GetData(format, false);
                if (data != null)
                    copy.SetData(format, false, data);
            }
            backup = copy;
        }

        public static void RestoreClipBoard()
        {
            if (backup == null)
            {
                // Nothing was kept, either because the clipboard was empty or because no backup
                // was taken, so the pasted content is cleared.
                Clipboard.Clear();
                return;
            }
            // Passing true keeps the data on the clipboard after the process exits.
            Clipboard.SetDataObject(backup, true);
            backup = null;
        }
    }
}
