/*
 * Shows a modal list of files, one row control per file, with a snooze choice that postpones the
 * form. RefreshFiles is the entry point: it drops files that have a DocumentState, rebuilds the
 * rows only when the set differs from the rows shown, then opens the dialog if hidden, or closes
 * it when no files remain. AddFiles sizes the form itself, up to five rows tall, while the form is
 * moved off screen. The button maps the chosen snooze text back to a TimeSpan and passes it to
 * SolvaTraCachingManager before closing.
 */
namespace SolvaTra.Common.Offline
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using jua0CwIIDDO9gALiS9;
    using SolvaTra.Common.Config;
    using SolvaTra.Common.Core;
    using SolvaTra.Common.Log;
    using SolvaTra.Common.Objects;
    using SolvaTra.Resources;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class MergeOfflineFilesForm : XtraForm
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MergeOfflineFilesForm()
        {
            // Each snooze text is a looked-up prefix plus a resource string. MergeFileButton_Click
            // compares the selected item against these same fields, so the combo items must be
            // added from them.
            thirtySecondsText = iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56794) + GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56804));
            tenMinutesText = iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56866) + GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56876));
            oneHourText = iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56938) + GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(56946));
            fourHoursText = iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57002) + GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57010));
            // InitializeComponent must run first, because LocalizeTexts and the combo fill below
            // both use controls it creates.
            this.InitializeComponent();
            this.LocalizeTexts();
            this.mergeControls = new List<MergeOfflineFileUserControl>();
            // The 30-second entry is added only when the setting parses as true. A missing or
            // unparsable value leaves it out.
            string setting = ConfigManager.GetSetting(ConfigManager.SettingName.IsShow30SecondsInConflictResolutionForm);
            bool result = false;
            if (bool.TryParse(setting, out result) && result)
            {
                this.snoozeComboBox.Items.Add(thirtySecondsText);
            }
            this.snoozeComboBox.Items.Add(tenMinutesText);
            this.snoozeComboBox.Items.Add(oneHourText);
            this.snoozeComboBox.Items.Add(fourHoursText);
            // Index 0 is the first item added: 30 seconds when that entry is enabled, otherwise
            // ten minutes. With the DropDownList style, the selection stays set for the click
            // handler.
            this.snoozeComboBox.SelectedIndex = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LocalizeTexts()
        {
            this.mergeFileButton.Text = GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57068));
            this.changeFormLabel.Text = GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57158));
            this.Text = GalriTo.Instance.GetStringResource(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57252));
        }

        /// <summary>
        /// Rebuilds all rows from the given files and computes the form size from them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFiles(List<SolvaTraFileMetadata> files)
        {
            // The position is saved and the form is parked at -1000,-1000 so that resizing is not
            // seen. The position is restored at the end, also when there are no files.
            int left = base.Left;
            int top = base.Top;
            base.Left = -1000;
            base.Top = -1000;
            // The size is set here, row by row; Mono does not dock the panels of an auto-sized
            // form, which left the rows hidden in a 1-pixel panel.
            base.AutoSize = false;
            // With null or empty files the sizing block below is skipped, so the form stays 1 by 1
            // pixel.
            base.Height = base.Width = 1;
            // Old rows leave both the panel and the list before the rebuild, so repeated calls do
            // not stack rows.
            foreach (MergeOfflineFileUserControl merge in this.mergeControls)
            {
                this.filesPanel.Controls.Remove(merge);
            }
            this.mergeControls.Clear();
            SolvaTraFileMetadata fileMetadata = null;
            MergeOfflineFileUserControl item = null;
            int maxControlHeight = 0;
            int maxFormWidth = 0;
            if ((files != null) && (files.Count > 0))
            {
                foreach (SolvaTraFileMetadata offlineFile in files)
                {
                    fileMetadata = null;
                    try
                    {
                        // A failing metadata lookup is logged, and the row is still built with
                        // null metadata, so every input file gets a row.
                        fileMetadata = offlineFile.Provider.GetFileMetadata(offlineFile.UniqueId);
                    }
                    catch (Exception exception)
                    {
                        LoggerManager.Logger.Error(iUtxubGWnhkQ6hbSYr.XYxHlIRcE(57362), new object[] { exception, offlineFile.UniqueId });
                    }
                    item = new MergeOfflineFileUserControl(fileMetadata, offlineFile) {
                        Left = 0,
                        Top = 0,
                        Visible = true,
                        BackColor = Color.White,
                        BorderStyle = BorderStyle.None,
                        Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left
                    };
                    MergeOfflineFileUserControl control = item;
                    // Rows are stacked using the height of the row just built. For example, the
                    // third row of height 40 gets Count 2 × 40, so its top is 80.
                    maxControlHeight = control.Height;
                    control.Top = this.mergeControls.Count * maxControlHeight;
                    if (control.Width > maxFormWidth)
                    {
                        maxFormWidth = control.Width;
                    }
                    this.mergeControls.Add(control);
                    this.filesPanel.Controls.Add(control);
                }
                // The border and title-bar sizes are the gap between the outer size and the client
                // size. They are added back so the client area holds the rows and the bottom
                // panel.
                int borderWidth = base.Width - base.ClientSize.Width;
                int borderHeight = base.Height - base.ClientSize.Height;
                int visibleCount = this.mergeControls.Count;
                // The height is capped at five rows. Eight rows of height 40 give 200 plus borders
                // plus the bottom panel, and filesPanel scrolls the rest.
                if (visibleCount > 5)
                {
                    visibleCount = 5;
                }
                base.Height = (visibleCount * maxControlHeight) + borderHeight + this.bottomPanel.Height;
                // Every row is widened to the widest one so that they line up.
                foreach (MergeOfflineFileUserControl userControl in this.mergeControls)
                {
                    userControl.Width = maxFormWidth;
                }
                int scrollBarWidth = 0;
                // 20 pixels are reserved when the capped height makes filesPanel show its vertical
                // scroll bar. With a widest row of 300, a border of 16 and a scroll bar, the width
                // is 300 + 20 + 16 + 5 = 341.
                if (this.filesPanel.VerticalScroll.Visible)
                {
                    scrollBarWidth = 20;
                }
                base.Width = (maxFormWidth + scrollBarWidth) + borderWidth + 5;
            }
            base.Left = left;
            base.Top = top;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshFiles(List<SolvaTraFileMetadata> files)
        {
            // The filter returns an empty list, not null, for null input, so HasFilesChanged below
            // always gets a list.
            files = FilterFilesWithoutDocumentState(files);
            bool flag = this.HasFilesChanged(files);
            if ((files != null) && (files.Count > 0))
            {
                if (flag)
                {
                    this.AddFiles(files);
                }
                if (!base.Visible)
                {
                    // ShowDialog blocks the caller until the form closes. If the form is already
                    // visible, only the rows are refreshed.
                    base.ShowDialog();
                }
            }
            else if (base.Visible)
            {
                // With no files left, the form is closed only if it is showing. If it is hidden,
                // nothing happens.
                base.Close();
            }
        }

        /// <summary>
        /// Keeps only the files for which DocumentState.GetByMetadata returns null. The order of
        /// the input is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SolvaTraFileMetadata> FilterFilesWithoutDocumentState(List<SolvaTraFileMetadata> flaggedFiles)
        {
            List<SolvaTraFileMetadata> list = new List<SolvaTraFileMetadata>();
            if (flaggedFiles == null)
            {
                return list;
            }
            foreach (SolvaTraFileMetadata metadata in flaggedFiles)
            {
                if (DocumentState.GetByMetadata(metadata) == null)
                {
                    list.Add(metadata);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true when the counts differ, or when any file has no row with both the same
        /// UniqueId and the same provider UniqueId. Order is ignored, so shown A,B against new B,A
        /// gives false and no rebuild.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasFilesChanged(List<SolvaTraFileMetadata> files)
        {
            if (files.Count != this.mergeControls.Count)
            {
                return true;
            }
            foreach (SolvaTraFileMetadata metadata in files)
            {
                bool flag = true;
                foreach (MergeOfflineFileUserControl control in this.mergeControls)
                {
                    if ((metadata.UniqueId == control.OfflineFile.UniqueId) && (metadata.Provider.UniqueId == control.OfflineFile.Provider.UniqueId))
                    {
                        flag = false;
                    }
                }
                if (flag)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MergeFileButton_Click(object obj, EventArgs args)
        {
            // A text that matches none of the four fields leaves a zero TimeSpan.
            object selectedItem = this.snoozeComboBox.SelectedItem;
            string str = selectedItem.ToString();
            TimeSpan timeToPostpone = new TimeSpan();
            if (str == thirtySecondsText)
            {
                timeToPostpone = new TimeSpan(0, 0, 30);
            }
            if (str == tenMinutesText)
            {
                timeToPostpone = new TimeSpan(0, 10, 0);
            }
            if (str == oneHourText)
            {
                timeToPostpone = new TimeSpan(1, 0, 0);
            }
            if (str == fourHoursText)
            {
                timeToPostpone = new TimeSpan(4, 0, 0);
            }
            // The postpone is requested before Close. Close then returns from ShowDialog in
            // RefreshFiles.
            SolvaTraCachingManager.Instance.PostponeMergeForm(timeToPostpone);
            base.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// bottomPanel docks at the bottom and filesPanel fills the rest, with AutoScroll for rows
        /// beyond the height that AddFiles sets. AutoSize set here is turned off by AddFiles before
        /// sizing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.bottomPanel = new Panel();
            this.mergeFileButton = new Button();
            this.snoozeComboBox = new ComboBox();
            this.changeFormLabel = new LabelControl();
            this.filesPanel = new Panel();
            this.bottomPanel.SuspendLayout();
            base.SuspendLayout();
            this.bottomPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.bottomPanel.BackColor = Color.FromArgb(0xeb, 0xed, 0xf1);
            this.bottomPanel.Controls.Add(this.mergeFileButton);
            this.bottomPanel.Controls.Add(this.snoozeComboBox);
            this.bottomPanel.Controls.Add(this.changeFormLabel);
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.Location = new Point(0, 0x86);
            this.bottomPanel.Name = "panel1";
            this.bottomPanel.Size = new Size(0x154, 0x22);
            this.bottomPanel.TabIndex = 0x17;
            this.mergeFileButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mergeFileButton.Location = new Point(0x10b, 7);
            this.mergeFileButton.Name = "mergeFileButton";
            this.mergeFileButton.Size = new Size(0x3d, 0x16);
            this.mergeFileButton.TabIndex = 0x18;
            this.mergeFileButton.Text = "Merge";
            this.mergeFileButton.UseVisualStyleBackColor = true;
            this.mergeFileButton.Click += new EventHandler(this.MergeFileButton_Click);
            this.snoozeComboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.snoozeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.snoozeComboBox.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0xb1);
            this.snoozeComboBox.FormattingEnabled = true;
            this.snoozeComboBox.Location = new Point(0x90, 7);
            this.snoozeComboBox.Name = "snoozeComboBox";
            this.snoozeComboBox.Size = new Size(0x70, 0x16);
            this.snoozeComboBox.TabIndex = 0x17;
            this.changeFormLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.changeFormLabel.Appearance.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.changeFormLabel.Appearance.Options.UseFont = true;
            this.changeFormLabel.Location = new Point(0x44, 11);
            this.changeFormLabel.Name = "changeFormLabel";
            this.changeFormLabel.Size = new Size(0x42, 14);
            this.changeFormLabel.TabIndex = 0x16;
            this.changeFormLabel.Text = "Change form in";
            this.filesPanel.AutoScroll = true;
            this.filesPanel.AutoScrollMargin = new Size(20, 0);
            this.filesPanel.BackColor = Color.White;
            this.filesPanel.Dock = DockStyle.Fill;
            this.filesPanel.Location = new Point(0, 0);
            this.filesPanel.Name = "panel2";
            this.filesPanel.Size = new Size(0x154, 0x86);
            this.filesPanel.TabIndex = 0x18;
            base.Appearance.BackColor = Color.Gainsboro;
            base.Appearance.Options.UseBackColor = true;
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoSize = true;
            base.ClientSize = new Size(0x154, 0xa8);
            base.ControlBox = false;
            base.Controls.Add(this.filesPanel);
            base.Controls.Add(this.bottomPanel);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "MergeOfflineFilesForm";
            base.ShowIcon = false;
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Offline File Conflict";
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// The rows currently in filesPanel, in the order they were added. HasFilesChanged compares
        /// against this list.
        /// </summary>
        private readonly List<MergeOfflineFileUserControl> mergeControls;
        /// <summary>
        /// Set once in the constructor and used as both display text and match key for the snooze
        /// choice.
        /// </summary>
        private string thirtySecondsText;
        private string tenMinutesText;
        private string oneHourText;
        private string fourHoursText;
        private IContainer components;
        private Panel bottomPanel;
        private LabelControl changeFormLabel;
        private Panel filesPanel;
        private ComboBox snoozeComboBox;
        private Button mergeFileButton;
    }
}
