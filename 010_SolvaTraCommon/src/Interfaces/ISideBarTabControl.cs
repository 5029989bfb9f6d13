/*
 * A side-bar tab with a name, icon and UserControl, loaded for one file through Initialize with
 * that file's metadata.
 */
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    public interface ISideBarTabControl
    {
        string TabName { get; }
        Image TabIcon { get; }
        UserControl Control { get; }
        void Initialize(SolvaTraFileMetadata fileMetadata);
    }
}
