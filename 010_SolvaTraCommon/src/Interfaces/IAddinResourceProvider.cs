namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Branding of the Office add-in, loaded by type name from the global configuration
    /// (AddinResourcesTypeFullName): names and images of the add-in, and the resource overrides.
    /// </summary>
    public interface IAddinResourceProvider
    {
        void InitializeOfficeAddin(IOfficeAddIn addin);
        SolvaTra.Resources.GalriTo GetResourceProvider();
    }
}
