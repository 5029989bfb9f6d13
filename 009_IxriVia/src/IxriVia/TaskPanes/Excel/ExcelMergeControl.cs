/*
 * A user control that shows the conflicts of a MergeSession and lets the user resolve them, either
 * for all conflicts at once with three quick-action check buttons or one conflict at a time with
 * radio buttons. SetModel subscribes to the session's ViewChanged event, and RefreshView rebuilds
 * the display from the session's ViewMode and Conflicts. Each radio button and group box carries
 * its conflict in Tag, so the static handlers can call SetOption or SelectTargetSafely without
 * touching the control's state. The quick buttons queue SwitchView, and the Update button calls
 * CloseCallback. SetModel must run before any button is clicked, because every instance handler
 * dereferences session.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using StringResources;
using MergeCore;
using SelectionOptions;
using System.Runtime.CompilerServices;

namespace IxriVia.TaskPanes.Excel
{
    /// <summary>
    /// A control allowing the user to resolve any conflicts found during a merge of a checked
    /// out workbook.
    ///
    /// <para>It lists the options for resolving each conflict, and at the top offers a quick
    /// way to automatically resolve everything.
    /// </para>
    /// </summary>
    public class ExcelMergeControl : UserControl
    {
        /// <summary>
        /// Null until SetModel is called.
        /// </summary>
        private MergeSession session;
        private System.ComponentModel.IContainer components;
        private XtraScrollableControl conflictsPanel;
        private CheckButton firstOptionButton;
        private CheckButton secondOptionButton;
        private CheckButton manualButton;
        private PanelControl headerPanel;

        /// <summary>
        /// Creates the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExcelMergeControl()
        {
            InitializeComponent();

            // The tags are the session's view modes, which RefreshView switches on and
            // QuickActionClicked passes to SwitchView.
            firstOptionButton.Tag = MergeSession.ShowLocal;
            secondOptionButton.Tag = MergeSession.ShowRemote;
            manualButton.Tag = MergeSession.ShowOriginal;
        }

        /// <summary>
        /// Hooks this control up to the given data source.
        /// </summary>
        /// <param name="e">The data to hook up to.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetModel(MergeSession e)
        {
            // Detaches the previous session so its later events no longer rebuild this control.
            if (session != null)
                session.ViewChanged -= RefreshView;
            session = e;
            session.ViewChanged += RefreshView;
            // Builds the view at once rather than waiting for the session's next event.
            RefreshView();
        }

        /// <summary>
        /// Updates the control to reflect the data source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RefreshView()
        {
            // need this since the data source runs on a thread and doesn't raise the event on UI thread
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the raising thread waits until the rebuild on the UI
                // thread has finished.
                Invoke(new MethodInvoker(RefreshView));
                return;
            }

            // disable updates
            SuspendLayout();

            // Any other mode leaves the quick buttons as they are.
            switch (session.ViewMode)
            {
                case MergeSession.ShowLocal:
                    firstOptionButton.Checked = true;
                    break;
                case MergeSession.ShowRemote:
                    secondOptionButton.Checked = true;
                    break;
                case MergeSession.ShowOriginal:
                    manualButton.Checked = true;
                    break;
            }

            // The controls are copied out before Clear so that they are not disposed while the
            // collection is being enumerated. Only GroupControl instances are disposed.
            List<Control> oldBoxes = new List<Control>();
            foreach (Control oldControl in conflictsPanel.Controls)
                oldBoxes.Add(oldControl);
            conflictsPanel.Controls.Clear();
            foreach (Control oldControl in oldBoxes)
                if (oldControl is GroupControl)
                    oldControl.Dispose();
            // Only this mode fills the panel; in every other mode it stays empty after the Clear
            // above.
            if (session.ViewMode == MergeSession.ShowOriginal)
            {
                Font smallTextFont = new Font(ResourceStrings.Get(146612), 9);
                Font headingFont = new Font(ResourceStrings.Get(146628), 10, FontStyle.Bold);

                // top is the Bottom of the previous group box, and each box is placed 5 px below
                // it. For example, a first box at 5 with height 60 ends at 65, so the next box
                // starts at 70.
                int top = 0;
                foreach (OptionBase group in session.Conflicts)
                {
                    GroupControl groupBox = new GroupControl();
                    groupBox.Text = group.Name;
                    groupBox.Top = top + 5;
                    groupBox.Left = 5;
                    // Leaves a 5 px margin on each side of the scrollable panel.
                    groupBox.Width = conflictsPanel.Width - 10;
                    groupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    groupBox.AutoSize = true;
                    groupBox.AppearanceCaption.Font = headingFont;
                    groupBox.Tag = group;
                    groupBox.Click += GroupBoxClicked;

                    PanelControl panel = new PanelControl();
                    panel.Dock = DockStyle.Top;
                    panel.BorderStyle = BorderStyles.NoBorder;
                    panel.AutoSize = true;
                    groupBox.Controls.Add(panel);

                    foreach (KeyValuePair<int, string> option in group.Options)
                    {
                        RadioButton rb = new RadioButton();
                        rb.Text = option.Value;
                        // ImageIndex carries the option key. OptionCheckedChanged reads it back
                        // and compares it with CurrentOption.
                        rb.ImageIndex = option.Key;
                        rb.Tag = group;
                        rb.Checked = option.Key == group.CurrentOption;
                        rb.Padding = new Padding(5, 0, 5, 0);
                        rb.Dock = DockStyle.Top;
                        rb.Font = smallTextFont;
                        rb.AutoSize = true;
                        rb.CheckedChanged += OptionCheckedChanged;

                        panel.Controls.Add(rb);
                        // With Dock Top, controls nearer the front dock later, so bringing each
                        // new button to the front stacks the options top to bottom in enumeration
                        // order.
                        rb.BringToFront();
                    }

                    conflictsPanel.Controls.Add(groupBox);
                    groupBox.BringToFront();

                    // The last button added sits at index 0 and lowest in the panel, so its Bottom
                    // plus 5 gives the box height. Every conflict must have at least one option
                    // for this index to exist.
                    groupBox.Height = panel.Controls[0].Bottom + 5;
                    top = groupBox.Bottom;
                }
            }

            ResumeLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GroupBoxClicked(object e, EventArgs g)
        {
            // Clicks from anything other than a GroupControl tagged with an OptionBase are
            // ignored.
            GroupControl groupBox = e as GroupControl;
            if (groupBox != null)
            {
                OptionBase group = groupBox.Tag as OptionBase;
                if (group != null)
                {
                    group.SelectTargetSafely();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OptionCheckedChanged(object e, EventArgs g)
        {
            RadioButton selectedButton = (RadioButton)e;
            // CheckedChanged fires for the button losing its check as well, so only the newly
            // checked button acts.
            if (selectedButton.Checked)
            {
                OptionBase group = (OptionBase)selectedButton.Tag;
                // The group may apply a different option than the one requested, so the loop below
                // checks the button whose key matches CurrentOption. Setting Checked re-enters
                // this handler with that key.
                group.SetOption(selectedButton.ImageIndex, false);

                // check the radio button of the option that was actually applied
                foreach (object rb in selectedButton.Parent.Controls)
                {
                    RadioButton radioButton = rb as RadioButton;
                    if (radioButton != null && radioButton.ImageIndex == group.CurrentOption)
                    {
                        radioButton.Checked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// User clicked Update
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateButtonClicked(object e, EventArgs g)
        {
            // The Update button is the only caller.
            session.CloseCallback();
        }

        /// <summary>
        /// User clicked one of our quick action buttons
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QuickActionClicked(object e, EventArgs g)
        {
            CheckButton checkedButton = (CheckButton)e;
            // The view is switched only when the button reads unchecked at this point. All three
            // buttons are then cleared, and RefreshView checks the one that matches the session's
            // mode when it runs.
            if (!checkedButton.Checked)
            {
                // during MouseCapture calling back to Office could deadlock if this button handler finishes first
                BeginInvoke(new MethodInvoker(delegate
                {
                    // The cast relies on the int view-mode tags set in the constructor.
                    session.SwitchView((int)checkedButton.Tag);
                }));
            }

            firstOptionButton.Checked = false;
            secondOptionButton.Checked = false;
            manualButton.Checked = false;
        }

        private SimpleButton updateButton;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The header strip sits at the top and the quick buttons share a row at y
        /// 29. The conflicts panel starts at y 58 and is anchored on all sides, so it grows with
        /// the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.conflictsPanel = new DevExpress.XtraEditors.XtraScrollableControl();
            this.updateButton = new DevExpress.XtraEditors.SimpleButton();
            this.firstOptionButton = new DevExpress.XtraEditors.CheckButton();
            this.secondOptionButton = new DevExpress.XtraEditors.CheckButton();
            this.manualButton = new DevExpress.XtraEditors.CheckButton();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // conflictsPanel
            // 
            this.conflictsPanel.AllowDrop = true;
            this.conflictsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.conflictsPanel.Location = new System.Drawing.Point(0, 58);
            this.conflictsPanel.Name = ResourceStrings.Get(146644);
            this.conflictsPanel.Size = new System.Drawing.Size(378, 382);
            this.conflictsPanel.TabIndex = 0;
            // 
            // updateButton
            // 
            this.updateButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.updateButton.Location = new System.Drawing.Point(3, 446);
            this.updateButton.Name = ResourceStrings.Get(146680);
            this.updateButton.Size = new System.Drawing.Size(372, 23);
            this.updateButton.TabIndex = 1;
            this.updateButton.Text = ResourceStrings.Get(146708);
            this.updateButton.Click += UpdateButtonClicked;
            // 
            // firstOptionButton
            // 
            this.firstOptionButton.AllowFocus = false;
            this.firstOptionButton.Location = new System.Drawing.Point(3, 29);
            this.firstOptionButton.Name = ResourceStrings.Get(146724);
            this.firstOptionButton.Size = new System.Drawing.Size(90, 23);
            this.firstOptionButton.TabIndex = 0;
            this.firstOptionButton.Text = ResourceStrings.Get(146772);
            this.firstOptionButton.Click += QuickActionClicked;
            // 
            // secondOptionButton
            // 
            this.secondOptionButton.AllowFocus = false;
            this.secondOptionButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.secondOptionButton.Location = new System.Drawing.Point(99, 29);
            this.secondOptionButton.Name = ResourceStrings.Get(146780);
            this.secondOptionButton.Size = new System.Drawing.Size(180, 23);
            this.secondOptionButton.TabIndex = 2;
            this.secondOptionButton.Text = ResourceStrings.Get(146834);
            this.secondOptionButton.Click += QuickActionClicked;
            // 
            // manualButton
            // 
            this.manualButton.AllowFocus = false;
            this.manualButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.manualButton.Location = new System.Drawing.Point(285, 29);
            this.manualButton.Name = ResourceStrings.Get(146848);
            this.manualButton.Size = new System.Drawing.Size(90, 23);
            this.manualButton.TabIndex = 3;
            this.manualButton.Text = ResourceStrings.Get(146904);
            this.manualButton.Click += QuickActionClicked;
            // 
            // headerPanel
            // 
            this.headerPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.headerPanel.Appearance.BackColor = System.Drawing.Color.Lime;
            this.headerPanel.Appearance.BackColor2 = System.Drawing.Color.Green;
            this.headerPanel.Appearance.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Location = new System.Drawing.Point(3, 3);
            this.headerPanel.LookAndFeel.UseDefaultLookAndFeel = false;
            this.headerPanel.LookAndFeel.UseWindowsXPTheme = true;
            this.headerPanel.Name = ResourceStrings.Get(146920);
            this.headerPanel.Size = new System.Drawing.Size(372, 20);
            this.headerPanel.TabIndex = 4;
            // 
            // ExcelMergeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.firstOptionButton);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.secondOptionButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.manualButton);
            this.Controls.Add(this.conflictsPanel);
            this.Name = ResourceStrings.Get(146950);
            this.Size = new System.Drawing.Size(378, 472);
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
