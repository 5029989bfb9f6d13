/*
 * Empty WinForms UserControl subclass that adds no members of its own.
 */
using System.Windows.Forms;

namespace SolvaTra.Common.Controls
{
    public class AbstractTopCommentPanel : UserControl
    {
    }
}
