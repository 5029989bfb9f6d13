using System.Windows.Forms;
using SolvaTra.Common.Config;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// The product's message boxes: the text is formatted with the arguments and shown under the
    /// product name; a null text (a resource that is missing) is shown as it is.
    /// </summary>
    public static class MessageBoxHandler
    {
        public static void ShowError(string message, params object[] args)
        {
            Show(message, args, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>An error with the given buttons; returns the button the user chose.</summary>
        public static DialogResult ShowError(MessageBoxButtons buttons, string message, params object[] args)
        {
            return Show(message, args, buttons, MessageBoxIcon.Error);
        }

        public static void ShowWarn(string message, params object[] args)
        {
            Show(message, args, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string message, params object[] args)
        {
            Show(message, args, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A Yes/No question; returns the button the user chose.
        /// </summary>
        public static DialogResult ShowQuestion(string message, params object[] args)
        {
            return Show(message, args, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        private static DialogResult Show(string message, object[] args, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string text = message != null && args != null && args.Length > 0 ? string.Format(message, args) : message;
            return MessageBox.Show(text, ConfigManager.GlobalConfiguration.ProductDisplayName, buttons, icon);
        }
    }
}
