/*
 * Serves resources from the CD global table first, then from the base provider.
 */
namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    public class CDResourceProvider : SolvaTra.Resources.GalriTo
    {
        public override object GetObject(string resourceKey)
        {
            var o =Resources.CDGlobalResources.ResourceManager.GetObject(resourceKey);
            // A null lookup means the key is absent here, so the base provider is asked.
            return o ?? base.GetObject(resourceKey);
        }
    }
}
