using System;
using SolvaTra.Common.Offline;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Carries the new server status when the online/offline state changes.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(ServerStatuses serverStatus)
        {
            this.ServerStatus = serverStatus;
        }

        public ServerStatuses ServerStatus { get; private set; }
    }
}
