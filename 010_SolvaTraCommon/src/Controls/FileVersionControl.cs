/*
 * Shows one file version as an icon plus a link whose text combines the version id with how long
 * ago it was modified, and runs the supplied click action for that metadata and version when
 * either is clicked. Version data is captured once in the constructor; a 60-second repeating timer
 * then rebuilds the label text so the relative time stays current, and the timer is stopped and
 * released when the control is disposed. Setting IsOpenableVersion to false greys the link and
 * makes both clicks do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Properties;
using SolvaTra.Common.Utilities;
using SolvaTra.Resources;
using Timer = System.Timers.Timer;

namespace SolvaTra.Common.Controls
{
    public class FileVersionControl : UserControl
    {
        private readonly Action<SolvaTraFileMetadata, SolvaTraVersionInfo> m_clickAction;
        private readonly SolvaTraVersionInfo m_versionInfo;
        private readonly SolvaTraFileMetadata m_metadata;
        private readonly DateTime m_modificationDate;
        private readonly string m_versionNumber;
        private bool m_isOpenableVersion;
        private Timer m_timer;

        private IContainer components = null;
        private PictureBox m_iconPictureBox;
        private LinkLabel m_linkLabel;

        /// <summary>
        /// Only the false branch changes the visuals; setting true afterwards makes clicks run the
        /// action again, but the link stays disabled and the icon keeps the default cursor.
        /// </summary>
        public bool IsOpenableVersion
        {
            set
            {
                m_isOpenableVersion = value;
                if (!value)
                {
                    m_linkLabel.Enabled = false;
                    m_linkLabel.DisabledLinkColor = Color.DimGray;
                    m_iconPictureBox.Cursor = Cursors.Default;
                }
            }

            get
            {
                return m_isOpenableVersion;
            }
        }

        private void SetupTextAndTimer()
        {
            m_linkLabel.Text = GetFormattedLabelText();
            m_timer = new Timer(60000);//60s
            m_timer.AutoReset = true;
            m_timer.Elapsed += OnTimerElapsed;
            m_timer.Start();            
            // Hooking Disposed ties the timer's lifetime to the control's.
            Disposed += WhenDisposed;
        }

        public FileVersionControl(SolvaTraVersionInfo versionInfo, SolvaTraFileMetadata metadata, Action<SolvaTraFileMetadata, SolvaTraVersionInfo> clickAction)
        {
            m_isOpenableVersion = true;

            InitializeComponent();

            m_versionInfo = versionInfo;
            m_metadata = metadata;
            m_clickAction = clickAction;

            // metadata is dereferenced before any check, so it must not be null; versionInfo may
            // be null, in which case no timer starts, the label keeps its designer text and clicks
            // pass null as the version.
            m_iconPictureBox.Image = metadata.Provider.IconsManager.GetImage(metadata);

            if (versionInfo != null)
            {
                    // Falls back to UserName when Name is null or empty, e.g. Name "" and UserName
                    // "user1" gives the tooltip "user1".
                    string author = string.IsNullOrEmpty(versionInfo.Author.Name) ? versionInfo.Author.UserName : versionInfo.Author.Name;
                    m_modificationDate = versionInfo.ModificationDate;
                    m_versionNumber = versionInfo.VersionUniqueId;

                    SetupTextAndTimer();

                    //ToolTip
                    var toolTip = new ToolTip();
                    toolTip.SetToolTip(m_linkLabel, author);
            }
        }

        private string GetFormattedLabelText()
        {
            return string.Format(GalriTo.Instance.GetStringResource(ResourcesConstants.SolvaTraVersionTabPage_FileVersionControl_linkLabel_TextFomatSuffixed), m_versionNumber, CommonUtilities.ToFriendlyTimeSpanFromNow(m_modificationDate, false));
        }

        private void MIconPictureBox_Click(object sender, EventArgs e)
        {
            if (IsOpenableVersion)
            {
                m_clickAction(m_metadata, m_versionInfo);
            }
        }

        private void MLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (IsOpenableVersion)
            {
                m_clickAction(m_metadata, m_versionInfo);
            }
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the new text is applied through
            // CommonUtilities.InvokeAction with the label as target, and only when it differs;
            // exceptions from a tick arriving around disposal are logged instead of escaping the
            // timer thread.
            try
            {
                if (!m_linkLabel.IsDisposed)
                {
                    string newText = GetFormattedLabelText();
                    if (m_linkLabel.Text != newText)
                    {
                        CommonUtilities.InvokeAction(m_linkLabel, () => m_linkLabel.Text = newText);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.Logger.Error(ResourcesConstants.SolvaTraVersionTabPage_FileVersionControl_linkLabel_Timer_exception, ex);
            }
        }

        private void WhenDisposed(object sender, EventArgs e)
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Dispose();
                // Nulling the field makes a second Disposed notification a no-op.
                m_timer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_iconPictureBox = new PictureBox();
            m_linkLabel = new LinkLabel();
            ((ISupportInitialize)m_iconPictureBox).BeginInit();
            SuspendLayout();
            // 
            // m_iconPictureBox
            // 
            m_iconPictureBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_iconPictureBox.Cursor = Cursors.Hand;
            m_iconPictureBox.Image = Properties.Resources.track_changes_16x16;
            m_iconPictureBox.InitialImage = null;
            m_iconPictureBox.Location = new Point(1, 2);
            m_iconPictureBox.Margin = new Padding(0);
            m_iconPictureBox.Name = "m_iconPictureBox";
            m_iconPictureBox.Size = new Size(16, 18);
            m_iconPictureBox.TabIndex = 3;
            m_iconPictureBox.TabStop = false;
            m_iconPictureBox.Click += new EventHandler(MIconPictureBox_Click);
            // 
            // m_linkLabel
            // 
            m_linkLabel.ActiveLinkColor = Color.FromArgb(61, 176, 244);
            m_linkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_linkLabel.AutoSize = true;
            m_linkLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            m_linkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            m_linkLabel.LinkColor = Color.FromArgb(53, 84, 145);
            m_linkLabel.Location = new Point(21, 4);
            m_linkLabel.Name = "m_linkLabel";
            m_linkLabel.Size = new Size(135, 14);
            m_linkLabel.TabIndex = 4;
            m_linkLabel.TabStop = true;
            m_linkLabel.Text = "linkLabel";
            m_linkLabel.VisitedLinkColor = Color.FromArgb(53, 84, 145);
            m_linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(MLinkLabel_LinkClicked);
            // 
            // FileVersionControl
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.Transparent;
            Controls.Add(m_linkLabel);
            Controls.Add(m_iconPictureBox);
            DoubleBuffered = true;
            Font = new Font("Tahoma", 11.25F);
            Name = "FileVersionControl";
            Size = new Size(250, 22);
            ((ISupportInitialize)m_iconPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
