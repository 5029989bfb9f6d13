using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using JetBrains.Annotations;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;

namespace SolvaTra.Common
{
    /// <summary>
    /// 如果通过系统的Registry 实现字符串替换需要配置一个registry,需要依赖于系统配置。
    /// 所以我们通过重写 ResourceManager 类来封装了在程序执行过程中的字符串替换。
    /// </summary>
    public class StringOverrideResourceManager : ResourceManager
    {
        /// <summary>
        /// 从 Registry 读取的替换字符串:
        /// HKEY_LOCAL_MACHINE\SOFTWARE\ExampleVendor\{Culture}\{ResourceName}
        /// 优先匹配 [Culture] 下的 {ResourceName},如果没有找到 Culture 配置,则匹配 [TwoLetterISOLanguageName] 下的 {ResourceName}
        /// </summary>
        private static Dictionary<string, string> _overResources;

        /// <summary>
        ///  Initializes a new instance of the <see cref="ResourceManager"/> class that looks up
        ///  resources in the specified assembly based on a root name.
        /// </summary>
        /// <param name="baseName">
        /// A root name that can be used to build the resource file names.
        /// </param>
        /// <param name="assembly">
        /// The main assembly for the resources.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture to search from Registry
        /// </param>
        public StringOverrideResourceManager([NotNull] string baseName, [NotNull] Assembly assembly, CultureInfo cultureInfo)
            : base(baseName, assembly)
        {
            // The overrides are static, so the culture of the first instance that loads them
            // applies to all; later cultureInfo arguments are ignored. If loading leaves the field
            // null, the next instance reads the registry again.
            if (_overResources == null)
                InitOverrideResources(cultureInfo);
        }

        /// <summary>
        /// Retrieves the value of the specified string resource, preferring the strings configured in the Registry.
        /// </summary>
        /// <returns>
        /// The value of the specified resource localized for the specified <paramref name="culture"/>, or <c>null</c> if
        /// <paramref name="name"/> cannot be found in a resource set.
        /// </returns>
        /// <param name="culture">
        /// An object that specifies the culture for which a resource is localized. If the resource is not localized for this culture,
        /// the resource manager uses fallback rules to locate an appropriate resource. If this value is null, the <see cref="CultureInfo"/>
        /// is obtained using the current thread's <see cref="CultureInfo"/>.
        /// </param>
        /// <param name="name">
        /// The name of the resource to retrieve.
        /// </param>
        public override string GetString(string name, CultureInfo culture)
        {
            string resource;
            // A registry override wins for any culture passed in; only names without an override
            // reach the resource files.
            if (!_overResources.IsNullOrEmpty() && _overResources.TryGetValue(name, out resource))
            {
                return resource;
            }
            return base.GetString(name, culture);
        }

        /// <summary>
        /// 供客户端自定义部分字符串配置, 支持 OS 64 ,32(x86 targeted)
        /// </summary>
        private void InitOverrideResources(CultureInfo culture)
        {
            // A null culture falls back to the current UI culture at the time of the first
            // construction.
            if (culture == null)
                culture = CultureInfo.CurrentUICulture;
            const string keyPath = @"SOFTWARE\ExampleVendor\";
            // The full culture name is tried first, e.g. "zh-CN", and the two-letter name, e.g.
            // "zh", only when the first key gives no values.
            _overResources = RegistryUtils.GetAllKeyValues(RegHkey.LocalMachine, $"{keyPath}{culture.Name}", RegSam.Wow6464Key);
            if (_overResources.IsNullOrEmpty())
                _overResources = RegistryUtils.GetAllKeyValues(RegHkey.LocalMachine, $"{keyPath}{culture.TwoLetterISOLanguageName}",
                    RegSam.Wow6464Key);
        }
    }
}
