/*
 * Tests two WinForms pieces. FileVersionControl shows a version's link and icon and calls back to
 * open that version. The edit text boxes are shown in popups and apply or cancel their text. The
 * version test builds metadata on a Fake provider that answers every member with a
 * SolvaTraGoogleIconsManager, and clicks the icon and link through the protected OnClick and
 * OnLinkClicked methods via reflection. The popup test uses RunLater's timer to act from inside
 * the blocking ShowInPopup loop.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IconsManager;
using SolvaTra.Common.Controls;
using SolvaTra.Common.Controls.PopupControl;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using Xunit;

namespace SolvaTra.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void FileVersionControl_ShowsVersionAndOpensItUntilMadeUnopenable()
        {
            var icons = new SolvaTraGoogleIconsManager();
            // Any call the metadata makes on the provider, whatever the member, gets the icons
            // manager back.
            var metadata = new SolvaTraFileMetadata(Fake.Of<ISolvaTraServiceProvider>(m => icons)) { FileType = OfficeFileType.Excel2007 };
            // Created five minutes ago, so the link reads "Version 3, 5 minutes ago".
            var version = new SolvaTraVersionInfo("3", new SolvaTraContact { UserName = "jdoe" }, DateTime.Now.AddMinutes(-5));
            int opened = 0;
            using (var form = new Form())
            {
                // A call with the expected metadata and version adds 1 and any other call adds
                // 100, so a final count of 2 means exactly two matching calls and no other.
                var control = new FileVersionControl(version, metadata, (m, v) => opened += m == metadata && v == version ? 1 : 100);
                form.Controls.Add(control);
                form.Show();
                // DoEvents lets the shown form create and lay out its children before they are
                // queried.
                Application.DoEvents();
                var link = control.Controls.OfType<LinkLabel>().Single();
                var icon = control.Controls.OfType<PictureBox>().Single();
                // Both methods are protected, so reflection raises the Click and LinkClicked
                // events the way user input would.
                MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo onLinkClicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);

                Assert.Equal("Version 3, 5 minutes ago", link.Text);
                // The icon's Tag names the image chosen for an Excel 2007 file.
                Assert.Equal("UnconvertedXLS.jpg", icon.Image.Tag);
                onClick.Invoke(icon, new object[] { EventArgs.Empty });
                onLinkClicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // After this the icon click no longer opens the version and the link is disabled,
                // which is why the count stays at 2.
                control.IsOpenableVersion = false;
                onClick.Invoke(icon, new object[] { EventArgs.Empty });
                Assert.Equal(2, opened);
                Assert.False(link.Enabled);
            }
        }

        [Fact]
        public void EditTextBoxes_InPopup_ApplyOrCancelAndClose()
        {
            using (var form = new Form())
            {
                form.Show();
                var single = new EditTextBox { EditedText = "Old title" };
                var multi = new EditMultilineTextBox { EditedText = "Old\r\ndescription" };
                string applied = null;
                single.ApplyText += text => applied = text;
                multi.ApplyText += text => applied = "multi: " + text;

                // Blocking: returns when Apply closed the popup, then the editor is disposed.
                RunLater(() => { single.EditedText = "New title"; Click(single, "Apply"); });
                // ShowInPopup does not return until the popup closes; the RunLater tick fires
                // inside its message loop and clicks Apply.
                PopupHandler.ShowInPopup(single, form, new Point(10, 10));
                Assert.Equal("New title", applied);
                Assert.True(single.IsDisposed);

                // Not blocking: No (cancel) closes it without applying.
                PopupHandler.ShowInPopupWithBug(multi, form, new Point(10, 10), ToolStripDropDownDirection.Default, false, true);
                // The non-blocking call returns at once, with the editor hosted in a
                // ToolStripDropDown as its parent.
                var popup = (ToolStripDropDown)multi.Parent;
                Assert.True(popup.Visible);
                Click(multi, "No");
                // DoEvents processes the close and dispose that No triggered.
                Application.DoEvents();
                // The value is still the earlier "New title", so No did not raise ApplyText.
                Assert.Equal("New title", applied);
                Assert.True(multi.IsDisposed && popup.IsDisposed);
            }
        }

        /// <summary>
        /// Single throws unless exactly one child button carries that text.
        /// </summary>
        private static void Click(Control editor, string text) => editor.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

        /// <summary>
        /// Runs the action once, about 100 ms later, on the UI thread, from whatever message loop
        /// is pumping at that time.
        /// </summary>
        private static void RunLater(Action action)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The timer is disposed before the action runs, so a blocking action such as a
                // popup loop cannot trigger a second tick.
                timer.Dispose();
                action();
            };
            timer.Start();
        }
    }
}
