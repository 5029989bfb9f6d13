/*
 * Tags an assembly with a provider name that is given to the constructor.
 */
using System;

namespace SolvaTra.Common.Attributes
{
    /// <summary>
    /// Only one instance may be applied per assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class ServiceProviderAssemblyAttribute : Attribute
    {
        public String ProviderName { get; set; }

        public ServiceProviderAssemblyAttribute(String name)
        {
            ProviderName = name;
        }
    }
}
