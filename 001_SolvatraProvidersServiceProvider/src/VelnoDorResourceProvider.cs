/*
 * Looks up a key in the VelnoDor global resources first and falls back to the base GalriTo lookup
 * only when that returns null.
 */
using System.Resources;
using SolvaTra.Resources;

namespace Solvatra.Providers.ServiceProviders.VelnoDor {
    public class VelnoDorResourceProvider : GalriTo {
        public override object GetObject(string resourceKey) {
            var obj = Resources.CDGlobalResources.ResourceManager.GetObject(resourceKey);
            if (obj != null) {
                return obj;
            }

            return base.GetObject(resourceKey);
        }
    }
}
