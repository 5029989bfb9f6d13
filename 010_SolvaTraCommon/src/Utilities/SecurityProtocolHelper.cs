/*
 * Sets the process-wide ServicePointManager protocol set from configuration. When either
 * EnforceTLS12 or FedrampEnabled is true, the set is replaced by TLS 1.2 alone. Otherwise TLS 1.1
 * and 1.2 are added to whatever protocols are already enabled.
 */
using SolvaTra.Common.Config;
using SettingName = SolvaTra.Common.Config.ConfigManager.SettingName;
using SolvaTra.Common.Logging;
using System.Net;

namespace SolvaTra.Common.Utilities
{
    public class SecurityProtocolHelper
    {
        /// <summary>
        /// SetSecurityProtocolFlags
        /// </summary>
        public static void SetSecurityProtocolFlags(ILog log)
        {
            if (ConfigManager.IsSettingTrue(SettingName.EnforceTLS12, false) || 
                ConfigManager.IsSettingTrue(SettingName.FedrampEnabled, false))
            {
                log?.Debug("Enforcing TLS 1.2 to Security Protocol");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            else
            {
                //Keep the old settings and add TLS 1.1 and 1.2
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
        }
    }
}
