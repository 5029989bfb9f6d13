using System;
using System.Windows.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// When in the OS context we need to pass stuff to the main thread we create one of these
    /// This argument class can carry SolvaTra event args together with the sender (from which exploerer) and a specific event guid
    /// </summary>
    [Serializable]
    public class SolvaTraContextEventArgs : EventArgs
    {
        private readonly Guid _guid;

        /// <summary>
        /// The id of the explorer sending the event
        /// </summary>
        public IntPtr SenderExplorerId { get; set; }
       
        /// <summary>
        /// Each event gets a new unique Guid unless one is passed in to link related events.
        /// </summary>
        public SolvaTraContextEventArgs()
        {
            _guid = Guid.NewGuid();
        }

        public SolvaTraContextEventArgs(Guid guid)
        {
            // Guid is a value type, so this null check never fails. Guid.Empty is accepted.
            ArgChecker.AssertArgNotNull(guid, "guid");

            _guid = guid;
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public override string ToString()
        {
            string args = GetArgsString();
            args = !string.IsNullOrEmpty(args) ? ", " + args : null;

            string explorer = SenderExplorerId != IntPtr.Zero ? ", ExplorerId: 0x" + SenderExplorerId.ToString("x") : null;
            // Only the Guid's hash code is logged, so this short id can collide between different
            // events.
            string guid = Guid != System.Guid.Empty ? ", Guid: " + Guid.GetHashCode().ToString("x") : null;

            // Example output: "SearchOutlookFeedsEventArgs, ExplorerId: 0x1a2b, Guid: 3f09c1,
            // OrgGuid: ..."
            return GetType().Name + explorer + guid + args;
        }

        protected virtual string GetArgsString()
        {
            return null;
        }
    }
}
