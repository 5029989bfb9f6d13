/*
 * Three empty EventArgs subclasses; they carry no data and only tell events apart.
 */
using System;

namespace SolvaTra.FileBrowser.Base
{
    public class OnAccountSelectionEventArgs : EventArgs
    {
    }

    public class OnButtonClickEventArgs : EventArgs
    {
    }

    public class OnSearchEventArgs : EventArgs
    {
    }
}
