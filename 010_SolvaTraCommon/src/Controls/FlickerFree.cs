using System.Windows.Forms;

namespace SolvaTra.Common.Controls
{
    /// <summary>ListView drawn double-buffered, so filling and sorting the file list does not flicker.</summary>
    public class FlickerFreeListView : ListView
    {
        public FlickerFreeListView()
        {
            this.DoubleBuffered = true;
        }
    }

    /// <summary>TreeView drawn double-buffered, so loading and expanding folders does not flicker.</summary>
    public class FlickerFreeTreeView : TreeView
    {
        public FlickerFreeTreeView()
        {
            this.DoubleBuffered = true;
        }
    }
}
