using DevExpress.XtraEditors;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Controls
{
    /// <summary>
    /// The comment entry box under a comments list; it adds comments to CurrentFile.
    /// </summary>
    public abstract class AbstractAddCommentControl : XtraUserControl
    {
        public SolvaTraFileMetadata CurrentFile { get; set; }

        /// <summary>Puts the input focus in the box.</summary>
        public virtual void Activate() { Focus(); }
    }
}
