using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.UI.Comments
{
    /// <summary>The comments pane of a file (IProviderUIManager's GetCommentsControl).</summary>
    public abstract class AbstractCommentsControl : UserControl
    {
        public SolvaTraFileMetadata CurrentFile { get; set; }
    }

    /// <summary>
    /// Lists a file's comments, newest first, each as "author (date): text"; clicking a comment's
    /// author raises OnAuthorClicked. A bottom panel (the entry box) sits under the list.
    /// </summary>
    public class CommentsControl : AbstractCommentsControl
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public event Action<Control, SolvaTraComment, MouseEventArgs> OnAuthorClicked;

        public CommentsControl()
        {
            Controls.Add(list);
            list.MouseClick += (s, e) =>
            {
                int index = list.IndexFromPoint(e.Location);
                var comment = index < 0 ? null : list.Items[index] as SolvaTraComment;
                if (comment != null && comment.User != null && OnAuthorClicked != null)
                    OnAuthorClicked(list, comment, e);
            };
        }

        /// <summary>The comments shown, in the list's order.</summary>
        public SolvaTraComment[] Comments
        {
            get { return list.Items.Cast<SolvaTraComment>().ToArray(); }
        }

        public void SetComments(SolvaTraComment[] comments)
        {
            list.BeginUpdate();
            list.Items.Clear();
            if (comments != null)
                list.Items.AddRange(comments.OrderByDescending(c => c.Date).Cast<object>().ToArray());
            list.EndUpdate();
        }

        public void SetBottomPanel(Control bottomPanel)
        {
            bottomPanel.Dock = DockStyle.Bottom;
            Controls.Add(bottomPanel);
        }
    }

    /// <summary>
    /// Polls the comments of the control's file and reports them when they change.
    /// </summary>
    public class CommentsMonitor
    {
        public static TimeSpan Interval = TimeSpan.FromSeconds(30);
        private readonly CommentsControl control;
        private System.Threading.Timer timer;

        public event Action<SolvaTraComment[]> OnUpdateAvailable;

        public CommentsMonitor(CommentsControl control)
        {
            this.control = control;
        }

        /// <summary>Polls until the control is disposed.</summary>
        public void Start()
        {
            timer = new System.Threading.Timer(Check, null, Interval, Interval);
            control.Disposed += (s, e) => timer.Dispose();
        }

        private void Check(object state)
        {
            try
            {
                var file = control.CurrentFile;
                var comments = file.Provider.GetComments(file);
                var known = control.Comments;
                if (OnUpdateAvailable != null && (comments.Length != known.Length || comments.Any(c => known.All(k => k.Id != c.Id))))
                    OnUpdateAvailable(comments);
            }
            catch (Exception ex)
            {
                SolvaTra.Common.Log.LoggerManager.Logger.Warn("Could not check the comments: {0}", ex.Message);
            }
        }
    }
}
