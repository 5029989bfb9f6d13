namespace SolvaTra.Resources
{
    /// <summary>
    /// Keys of GlobalResources strings (and argument names) used by the collaborator list; read
    /// through GalriTo.Instance.GetStringResource.
    /// </summary>
    public static class SolvaTraResourceNames
    {
        public const string SyncIdentityParametersMailValidation = "SyncIdentityParametersMailValidation";
        public const string ArgCheckerNameProviders = "providers";
        public const string ArgChecekrNameCurrentProvider = "currentProvider";
        public const string FileLockingStatusUpdating = "FileLockingStatusUpdating";
        public const string SharePointMetadataRetrieveFailedError = "SharePointMetadataRetrieveFailedError";
    }
}
