using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs an action on a pool thread behind a small modal "please wait" window.
    /// </summary>
    public static class WaitFormHandler
    {
        /// <summary>
        /// Shows the label in a modal wait window until the action ends; returns the exception
        /// the action threw, or null.
        /// </summary>
        public static Exception RunWithWaitForm(string label, Action action)
        {
            Exception error = null;
            using (var form = new WaitForm(label))
            {
                form.Shown += (sender, args) => ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        form.BeginInvoke(new Action(form.Close));
                    }
                });
                form.ShowDialog();
            }

            return error;
        }

        private sealed class WaitForm : Form
        {
            public WaitForm(string label)
            {
                FormBorderStyle = FormBorderStyle.FixedDialog;
                ControlBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                ClientSize = new Size(320, 80);
                Text = string.Empty;
                Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom, Height = 18 });
                Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            }
        }
    }
}
