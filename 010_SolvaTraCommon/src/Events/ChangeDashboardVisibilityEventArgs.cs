/*
 * Carries a request to show or hide the dashboard for a document state, which handlers can veto
 * through the inherited Cancel flag.
 */
using SolvaTra.Common.Core;

namespace SolvaTra.Common.Events
{
    public class ChangeDashboardVisibilityEventArgs : DocumentStateCancelEventArgs
    {
        public bool Show { get; private set; }

        public bool Automatic { get; private set; }

        public ChangeDashboardVisibilityEventArgs(DocumentState state, bool show, bool automatic)
            : base(state)
        {
            Show = show;
            Automatic = automatic;
        }
    }
}
