using SolvaTra.Common.Context;

namespace SolvaTra.AddinCommon.Context.Events
{
    /// <summary>
    /// Arguments related to a NewMail event
    /// </summary>
    public class NewMailEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// Gets the list of entry ids associated with the new mail
        /// </summary>
        public string[] EntryIds { get; private set; }

        /// <summary>
        /// Gets or sets the corresponding pst for NewMail events for non-current users
        /// </summary>
        public string PstScope { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NewMailEventArgs(string[] entryIds)
        {
            // The array is stored by reference, not copied, so later changes by the caller show
            // here. It is not checked for null.
            EntryIds = entryIds;
        }
    }
}
