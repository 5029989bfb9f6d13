namespace SolvaTra.Common.Telemetry
{
    /// <summary>
    /// Data collection action enums
    /// </summary>
    public enum TelemetryActionEnum
    {
        /// <summary>
        /// Account added
        /// </summary>
        AccountAdded,
        
        /// <summary>
        /// Application ran
        /// </summary>
        Run,
        
        /// <summary>
        /// File action (Open / Save)
        /// </summary>
        FileAction,

        /// <summary>
        /// File opened online
        /// </summary>
        OpenOnline,
        
        /// <summary>
        /// Email sent
        /// </summary>
        SendEmail,
        
        /// <summary>
        /// Document link copied
        /// </summary>
        CopyDocumentUrl,

        /// <summary>
        /// Dashboard invocation from the Ribbon
        /// </summary>
        OpenDashboard,

        /// <summary>
        /// Merge wizard invoked
        /// </summary>
        Merge,

        /// <summary>
        /// Merge wizard was cancelled from its first window
        /// </summary>
        IgnoreMerge,

        /// <summary>
        /// Merge wizard ran for online files preview
        /// </summary>
        PreviewMerge,

        /// <summary>
        /// Web search invoked
        /// </summary>
        SearchWeb,

        /// <summary>
        /// Image search invoked
        /// </summary>
        SearchImage,
        
        /// <summary>
        /// Clip inserted
        /// </summary>
        InsertWebClip,
        
        /// <summary>
        /// Image inserted
        /// </summary>
        InsertImage,

        /// <summary>
        /// New version selected to be installed
        /// </summary>
        UserClickedUpdate,
        
        /// <summary>
        /// Add collaborators
        /// </summary>
        AddCollaborators,
       
        /// <summary>
        /// User picked the 'Override with online' option
        /// </summary>
        MergeOverrideWithOnline,
		OverwriteOffline,
		UpdateClickCheckNow,
		SearchOpened,
		SearchOpenedFromShortcut,
		SearchPasted,
		SearchPastedFromShortcut,
    }
}
