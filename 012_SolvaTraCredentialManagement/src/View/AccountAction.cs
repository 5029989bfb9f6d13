namespace SolvaTra.CredentialManagement.View
{
    /// <summary>
    /// Action to perform on account.
    /// </summary>
    internal enum AccountAction
    {
        /// <summary>
        /// Set the account as default
        /// </summary>
        SetAsDefault,

        /// <summary>
        /// Edit the account
        /// </summary>
        Edit,

        /// <summary>
        /// Enable the account
        /// </summary>
        Enable,

        /// <summary>
        /// Disable the account
        /// </summary>
        Disable,

        /// <summary>
        /// Remove the account
        /// </summary>
        Remove,

        /// <summary>
        /// Take the tour
        /// </summary>
        TakeTheTour,

        /// <summary>
        /// The export tasks
        /// </summary>
        ExportTasks,

        /// <summary>
        /// Logout of the account
        /// </summary>
        Logout
    }
}
